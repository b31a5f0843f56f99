/*
 * Wraps each bench operation around one database call. A parameter array is built from the model,
 * a stored procedure or query runs through DBHelper, and the procedure's return value and
 * @OutState output decide success. A positive return value means success and leads to an
 * EventLogService entry. Otherwise the RESULT code in @OutState becomes a user-facing message,
 * which is logged through ErrorLogService and handed back in errMsg. Every method catches all
 * exceptions, logs them and returns false, except CheckRepeat, which returns true; output and
 * return parameters are read by array index, so the order of each parameter array matters.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Holds no fields, so each call builds its own parameters and no state is shared between
    /// calls.
    /// </summary>
    public static class BedstandService
    {
        /// <summary>
        /// 添加台架
        /// </summary>
        public static bool AddBedstand(ref Bedstand model, out string errMsg)
        {
            // model is passed by ref and, on success, comes back with Id and Sort filled in from
            // the procedure result; errMsg stays empty unless a step fails.
            errMsg = "";
            try
            {
                SqlParameter[] sqlparams = new SqlParameter[]
                {
                    new SqlParameter("@Name",model.Name),
                    new SqlParameter("@Nickname",model.Nickname),
                    new SqlParameter("@Organization",model.Organization),                  
                    new SqlParameter("@Tag",model.Tag),
                    new SqlParameter("@Description",model.Description), 
                    new SqlParameter("@Creater",model.Creater), 
                    new SqlParameter("@CreatedDate",model.CreatedDate), 
                    new SqlParameter("@Modifier",model.Modifier), 
                    new SqlParameter("@ModifiedDate",model.ModifiedDate), 
                    new SqlParameter("@OutState",SqlDbType.Int), 
                    new SqlParameter("@return",SqlDbType.Int)
                };

                // Indexes 9 and 10 point at @OutState and @return; inserting or removing a
                // parameter above them shifts these positions and the reads below.
                sqlparams[9].Direction = ParameterDirection.Output;
                sqlparams[10].Direction = ParameterDirection.ReturnValue;

                DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_BedstandInsert", sqlparams);

                // A null or non-numeric @OutState makes int.Parse throw, which lands in the catch
                // block; a number with no matching RESULT member still casts and ends in the
                // default branch of the switch.
                RESULT result = (RESULT)(int.Parse(sqlparams[9].Value.ToString()));

                // A positive return value is taken as the new row's Id; zero or a negative number
                // means failure, and the reason is then read from result.
                int id = int.Parse(sqlparams[10].Value.ToString());

                if (id > 0)
                {
                    model.Id = id;
                    // The returned model gets Sort equal to its Id without reading the row back,
                    // so the event log records the model with both values set.
                    model.Sort = model.Id;
                    EventLog eventlog = new EventLog();
                    eventlog.TargetIds = sqlparams[10].Value.ToString();
                    eventlog.CodeTag = "AddBedstand";
                    eventlog.LogName = "添加台架";
                    EventLogService.AddEventLog<Bedstand>(eventlog, model);
                    return true;
                }
                else
                {
                    //检查错误码，设置errorMsg
                    switch (result)
                    {
                        // NOTIMPACTED means no row was inserted, UPDATEFAIL2 means setting the
                        // sort number failed, and any other code gives a generic message.
                        case RESULT.NOTIMPACTED:
                            errMsg = "添加记录失败，受影响行数为0";
                            break;
                        case RESULT.UPDATEFAIL2:
                            errMsg = "更新台架排序号失败";
                            break;
                        default:
                            errMsg = "异常错误";
                            break;
                    }
                    ErrorLog errorlog = new ErrorLog();
                    // No row was created, so the error log targets "0" rather than a real bench
                    // Id.
                    errorlog.TargetIds = "0";
                    errorlog.CodeTag = "AddBedstand";
                    errorlog.LogName = "添加台架";
                    errorlog.ErrorMsg = errMsg;
                    ErrorLogService.AddErrorLog<Bedstand>(errorlog, model);

                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception text goes straight to the caller as errMsg and into the error log;
                // the logged model may still have no Id.
                errMsg = ex.Message;
                //写错误日志-ErrorLog表
                ErrorLog errorlog = new ErrorLog();
                errorlog.TargetIds = "0";
                errorlog.CodeTag = "AddBedstand";
                errorlog.LogName = "添加台架";
                errorlog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Bedstand>(errorlog,model);
                return false;
            }
        }

        /// <summary>
        /// 修改台架（根据台架ID）
        /// </summary>
        public static bool ModifyBedstandById(ref Bedstand model, out string errMsg)
        {
            // Unlike AddBedstand, no output or return parameter is read, and success depends only
            // on the affected-row count that ExecuteNonQuery returns. Creater and CreatedDate are
            // not passed to the procedure.
            errMsg = "";
            try
            {
                SqlParameter[] sqlparams = new SqlParameter[]
                {
                    new SqlParameter("@Id",model.Id),
                    new SqlParameter("@Name",model.Name),
                    new SqlParameter("@Nickname",model.Nickname),
                    new SqlParameter("@Organization",model.Organization),                  
                    new SqlParameter("@Tag",model.Tag),
                    new SqlParameter("@Description",model.Description), 
                    new SqlParameter("@Modifier",model.Modifier), 
                    new SqlParameter("@ModifiedDate",model.ModifiedDate)
                };

                int intRes = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_BedstandByIdUpdate", sqlparams);

                // Zero affected rows is reported as the record having been deleted by another
                // user, and this path returns false without writing an error log.
                if (intRes > 0)
                {
                    //写事件日志-EventLog表
                    EventLog eventlog = new EventLog();
                    eventlog.TargetIds = model.Id.ToString();
                    eventlog.CodeTag = "ModifyBedstandById";
                    eventlog.LogName = "修改台架";
                    EventLogService.AddEventLog<Bedstand>(eventlog, model);

                    return true;
                }
                else
                {
                    errMsg = "该记录已被其他用户删除，不能修改！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                //写错误日志-ErrorLog表
                ErrorLog errorlog = new ErrorLog();
                errorlog.TargetIds = model.Id.ToString();
                errorlog.CodeTag = "ModifyBedstandById";
                errorlog.LogName = "修改台架";
                errorlog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Bedstand>(errorlog, model);
                return false;
            }
        }

        /// <summary>
        /// 删除台架（根据台架ID）
        /// </summary>
        public static bool DeleteBedstandByIds(string ids, out string errMsg)
        {
            // ids is passed to the procedure unchanged and is also used as the log target on both
            // success and exception.
            errMsg = "";
            try
            {
                SqlParameter[] sqlparams = new SqlParameter[]
                {
                    new SqlParameter("@model","Bedstand"),
                    new SqlParameter("@ids",ids),
                    new SqlParameter("@return",SqlDbType.Bit)
                };

                // The return parameter carries a status code that is read only after the call
                // completes.
                sqlparams[2].Direction = ParameterDirection.ReturnValue;

                // Two results are combined: intRes is the affected-row count, and the return
                // parameter is a separate status code.
                int intRes = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_ModelByIdsDelete", sqlparams);

                int res = (int)sqlparams[2].Value;

                // Status > 0 with rows affected is success, and status > 0 with no rows means the
                // records were already gone. Status 0 means related data blocks the delete, -1 is
                // reported as a busy network, and any other value is unknown. For example, status
                // 1 with intRes 0 gives "already deleted by another user" and returns false.
                if (res > 0)
                {
                    if (intRes > 0)
                    {
                        EventLog eventlog = new EventLog();
                        eventlog.TargetIds = ids.ToString();
                        eventlog.CodeTag = "DeleteBedstandByIds";
                        eventlog.LogName = "删除台架";
                        // No single record remains after the delete, so the event log gets null as
                        // its model and the ids string as its targets; the refusal branches below
                        // return without an error log.
                        EventLogService.AddEventLog<Bedstand>(eventlog, null);

                        return true;
                    }
                    else
                    {
                        errMsg = "该记录已被其他用户删除！";
                        return false;
                    }
                }
                else
                {
                    if (res == 0)
                    {
                        errMsg = "选中记录中有关联数据不能删除！";
                        return false;
                    }
                    else
                    {
                        if (res == -1)
                        {                           
                            errMsg = "网络繁忙，请稍后再试！";
                            return false;
                        }
                        else
                        {
                            errMsg = "未知异常！";
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                //写错误日志-ErrorLog表
                ErrorLog errorlog = new ErrorLog();
                errorlog.TargetIds = ids.ToString();
                errorlog.CodeTag = "DeleteBedstandByIds";
                errorlog.LogName = "删除台架";
                errorlog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Bedstand>(errorlog, null);
                return false;
            }
        }

        /// <summary>
        /// 检查是否重复
        /// </summary>
        public static bool CheckRepeat(Bedstand model)
        {
            // Returns true when a bench other than this one already uses model.Name.
            string strSql = "";

            try
            {
                //1-台架名称
                strSql = "select * from Bedstand where Name = @Name and Id <> @Id";

                SqlParameter[] sqlparams = new SqlParameter[]
                {
                    new SqlParameter("@Name",model.Name),
                    new SqlParameter("@Id",model.Id)                  
                };

                DataTable dtOutput = DBHelper.ExecuteGetDataTable(CommandType.Text, strSql, sqlparams);

                // Any matching row counts; the row contents are never read.
                if (dtOutput.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                //写错误日志-ErrorLog表
                ErrorLog errorlog = new ErrorLog();
                errorlog.TargetIds = model.Id.ToString();
                errorlog.CodeTag = "CheckRepeat";
                errorlog.LogName = "检查是否重复-ForBedstand";
                errorlog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Bedstand>(errorlog, model);
                // An exception returns true, so to the caller a failed lookup looks the same as a
                // duplicate name.
                return true;
            }
        }

        #region 台架排序
        /// <summary>
        /// 台架排序
        /// </summary>
        /// <param name="model">实体</param>
        /// <param name="errMsg">错误信息</param>
        public static bool SortBedstand(BedstandSort model, out string errMsg)
        {
            // Moves one bench in the order. IsReverse is passed through as is, and success is a
            // positive return value that is only tested, never used as an Id.
            errMsg = "";
            try
            {
                SqlParameter[] sqlparams = new SqlParameter[]
                {
                    new SqlParameter("@BedstandId",model.BedstandId), 
                    new SqlParameter("@IsReverse",model.IsReverse), 
                    new SqlParameter("@OutState",SqlDbType.Int), 
                    new SqlParameter("@return",SqlDbType.Int)
                };

                // Same layout as the insert: [2] is @OutState and [3] is @return, so reordering
                // the array changes what is read.
                sqlparams[2].Direction = ParameterDirection.Output;
                sqlparams[3].Direction = ParameterDirection.ReturnValue;

                DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_BedstandSort", sqlparams);

                // As in AddBedstand, a null or non-numeric @OutState throws here and is handled by
                // the catch block.
                RESULT result = (RESULT)(int.Parse(sqlparams[2].Value.ToString()));

                int id = int.Parse(sqlparams[3].Value.ToString());

                if (id > 0)
                {
                    //写入事件日志-EventLog表
                    EventLog eventlog = new EventLog();
                    eventlog.TargetIds = model.BedstandId.ToString();
                    eventlog.CodeTag = "SortBedstand";
                    eventlog.LogName = "台架排序";
                    EventLogService.AddEventLog<BedstandSort>(eventlog, model);
                    return true;
                }
                else
                {
                    //检查错误码，设置errorMsg
                    switch (result)
                    {
                        // UPDATEFAIL is reported for the chosen bench's sort number and
                        // UPDATEFAIL2 for the other bench whose number also changes; any other
                        // code gives the generic message.
                        case RESULT.UPDATEFAIL:
                            errMsg = "更新台架排序号失败";
                            break;
                        case RESULT.UPDATEFAIL2:
                            errMsg = "更新另一个台架排序号失败";
                            break;
                        default:
                            errMsg = "异常错误";
                            break;
                    }
                    //写入错误日志-ErrorLog表
                    ErrorLog errorlog = new ErrorLog();
                    // Unlike the add, retire and restore paths, both the event log and the error
                    // log here target the bench being sorted.
                    errorlog.TargetIds = model.BedstandId.ToString();
                    errorlog.CodeTag = "SortBedstand";
                    errorlog.LogName = "台架排序";
                    errorlog.ErrorMsg = errMsg;
                    ErrorLogService.AddErrorLog<BedstandSort>(errorlog, model);
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                //写入错误日志-ErrorLog表
                ErrorLog errorlog = new ErrorLog();
                errorlog.TargetIds = model.BedstandId.ToString();
                errorlog.CodeTag = "SortBedstand";
                errorlog.LogName = "台架排序";
                errorlog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<BedstandSort>(errorlog, model);
                return false;
            }
        }
        #endregion

        #region 处理台架退役
        /// <summary>
        /// 台架退役
        /// </summary>
        /// <param name="model">台架退役记录</param>
        /// <param name="errMsg">错误信息</param>
        public static bool RetireBedstand(ref BedstandRetire model, out string errMsg)
        {
            // model is taken by ref, but this method only reads it; a positive return value means
            // the retirement succeeded.
            errMsg = "";

            try
            {
                SqlParameter[] sqlparams = new SqlParameter[]
                {
                    new SqlParameter("@Bedstand",model.Bedstand), 
                    new SqlParameter("@Creater",model.Creater), 
                    new SqlParameter("@CreatedDate",model.CreatedDate),
                    new SqlParameter("@OutState",SqlDbType.Int), 
                    new SqlParameter("@return",SqlDbType.Int)
                };

                sqlparams[3].Direction = ParameterDirection.Output;
                sqlparams[4].Direction = ParameterDirection.ReturnValue;

                DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_BedstandRetire", sqlparams);

                // @OutState is parsed before the return value is checked, so a missing status
                // throws even when the return value alone would mean success.
                RESULT result = (RESULT)(int.Parse(sqlparams[3].Value.ToString()));

                int id = int.Parse(sqlparams[4].Value.ToString());

                if (id > 0)
                {
                    //写入事件日志-EventLog表
                    EventLog eventlog = new EventLog();
                    // The event log targets the procedure's returned value rather than
                    // model.Bedstand.
                    eventlog.TargetIds = id.ToString();
                    eventlog.CodeTag = "RetireBedstand";
                    eventlog.LogName = "退役台架";
                    EventLogService.AddEventLog<BedstandRetire>(eventlog, model);
                    return true;
                }
                else
                {
                    //检查错误码，设置errorMsg
                    switch (result)
                    {
                        // Three refusals are told apart: unfinished work orders on the bench, a
                        // bench that is not idle, and a failed change of its flow state. Other
                        // codes give the generic message.
                        case RESULT.STILLWORKETWORKEVENT:
                            {
                                errMsg = "检测到当前台架有工作单未结束，不能执行退役操作";
                                break;
                            }
                        case RESULT.NOTIDLE:
                            {
                                errMsg = "检测到当前台架不是闲置状态，不能执行退役操作";
                                break;
                            }
                        case RESULT.UPDATEFAIL:
                            {
                                errMsg = "修改台架流转状态失败";
                                break;
                            }
                        default:
                            errMsg = "异常错误";
                            break;
                    }

                    //写错误日志-ErrorLog表
                    ErrorLog errorlog = new ErrorLog();
                    // On failure the error log targets "0" instead of the bench, so the bench is
                    // identified only through the logged model.
                    errorlog.TargetIds = "0";
                    errorlog.CodeTag = "RetireBedstand";
                    errorlog.LogName = "退役台架";
                    errorlog.ErrorMsg = errMsg;
                    ErrorLogService.AddErrorLog<BedstandRetire>(errorlog, model);
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                //写错误日志-ErrorLog表
                ErrorLog errorlog = new ErrorLog();
                errorlog.TargetIds = "0";
                errorlog.CodeTag = "RetireBedstand";
                errorlog.LogName = "退役台架";
                errorlog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<BedstandRetire>(errorlog, model);
                return false;
            }
        }
        #endregion

        #region 处理台架还原
        /// <summary>
        /// 台架还原
        /// </summary>
        /// <param name="model">台架还原记录</param>
        /// <param name="errMsg">错误信息</param>
        public static bool RestoreBedstand(ref BedstandRestore model, out string errMsg)
        {
            // Follows the same steps as RetireBedstand with proc_BedstandRestore; success is again
            // a positive return value, which becomes the event log target.
            errMsg = "";

            try
            {
                SqlParameter[] sqlparams = new SqlParameter[]
                {
                    new SqlParameter("@Bedstand",model.Bedstand), 
                    new SqlParameter("@Creater",model.Creater), 
                    new SqlParameter("@CreatedDate",model.CreatedDate),
                    new SqlParameter("@OutState",SqlDbType.Int), 
                    new SqlParameter("@return",SqlDbType.Int)
                };

                sqlparams[3].Direction = ParameterDirection.Output;
                sqlparams[4].Direction = ParameterDirection.ReturnValue;

                DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_BedstandRestore", sqlparams);

                // The same index layout applies: [3] is @OutState and [4] is @return.
                RESULT result = (RESULT)(int.Parse(sqlparams[3].Value.ToString()));

                int id = int.Parse(sqlparams[4].Value.ToString());

                if (id > 0)
                {
                    //写入事件日志-EventLog表
                    EventLog eventlog = new EventLog();
                    eventlog.TargetIds = id.ToString();
                    eventlog.CodeTag = "RestoreBedstand";
                    eventlog.LogName = "还原台架";
                    EventLogService.AddEventLog<BedstandRestore>(eventlog, model);
                    return true;
                }
                else
                {
                    //检查错误码，设置errorMsg
                    switch (result)
                    {
                        // Only a bench in the retired state can be restored: NOTRETIRE reports any
                        // other state, and UPDATEFAIL reports a failed flow-state change.
                        case RESULT.NOTRETIRE:
                            {
                                errMsg = "检测到当前台架不是退役状态，不能执行还原操作";
                                break;
                            }
                        case RESULT.UPDATEFAIL:
                            {
                                errMsg = "修改台架流转状态失败";
                                break;
                            }
                        default:
                            errMsg = "异常错误";
                            break;
                    }

                    //写错误日志-ErrorLog表
                    ErrorLog errorlog = new ErrorLog();
                    errorlog.TargetIds = "0";
                    errorlog.CodeTag = "RestoreBedstand";
                    errorlog.LogName = "还原台架";
                    errorlog.ErrorMsg = errMsg;
                    ErrorLogService.AddErrorLog<BedstandRestore>(errorlog, model);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // As in the other methods, the raw exception message is returned to the caller and
                // logged with target "0".
                errMsg = ex.Message;
                //写错误日志-ErrorLog表
                ErrorLog errorlog = new ErrorLog();
                errorlog.TargetIds = "0";
                errorlog.CodeTag = "RestoreBedstand";
                errorlog.LogName = "还原台架";
                errorlog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<BedstandRestore>(errorlog, model);
                return false;
            }
        }
        #endregion
    }
}
