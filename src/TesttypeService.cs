/*
 * Inserts, updates and deletes test type rows through stored procedures, and checks test type
 * names for duplicates. It has the same structure as the vehicle type service, but with more
 * columns: Nickname, IsListable and Organization. Each write builds a positional SqlParameter
 * array and runs it through DBHelper. Success is judged from the affected-row count, and for
 * delete also from a procedure status code. Outcomes go to the event log and exceptions to the
 * error log. Failures come back as false plus an errMsg text, never as a thrown exception.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Stateless static methods; no data is kept between calls.
    /// </summary>
    public static class TesttypeService
    {
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="errMsg">异常信息</param>
        /// <returns>true or false</returns>
        public static bool AddTesttype(ref Testtype model, out string errMsg)
        {
            // Assigned first so the out parameter is always set, even on the success path, where
            // it stays empty.
            errMsg = "";
            try
            {
                // Ten parameters, with @return last at index 9; any change to this list must keep
                // the sps[9] reads below in step.
                SqlParameter[] sps = new SqlParameter[]{
                    new SqlParameter("@Name",model.Name)
                    ,new SqlParameter("@Nickname",model.Nickname)
                    ,new SqlParameter("@IsListable",model.IsListable)
                    ,new SqlParameter("@Organization",model.Organization)
                    ,new SqlParameter("@Description",model.Description)
                    ,new SqlParameter("@Creater",model.Creater)
                    ,new SqlParameter("@CreatedDate",model.CreatedDate)
                    ,new SqlParameter("@Modifier",model.Modifier)
                    ,new SqlParameter("@ModifiedDate",model.ModifiedDate)
                    ,new SqlParameter("@return",SqlDbType.Int)
                }; sps[9].Direction = ParameterDirection.ReturnValue;

                // The return-value parameter is only populated after this call completes, which is
                // why the key is read afterwards.
                int result = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_TesttypeInsert", sps);
                if (result > 0)
                {
                    // The new key comes from the procedure's return value: a return of 7 sets
                    // model.Id to 7, and the event log's TargetIds becomes "7".
                    model.Id = int.Parse(sps[9].Value.ToString());

                    EventLog evLog = new EventLog()
                    {
                        TargetIds = sps[9].Value.ToString(),//目标记录String型主键值
                        CodeTag = "AddTesttype",//唯一标识
                        LogName = "添加试验类型"//操作名称
                    };
                    // Logged after Id is set, so the recorded model includes the assigned key.
                    EventLogService.AddEventLog(evLog, model);
                    return true;
                }
                else
                {
                    // Zero rows without an exception yields false and a message, but writes
                    // nothing to the error log.
                    errMsg = "添加记录失败，受影响行数为0";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                // No key exists yet for a failed insert, so the error log records "0" as the
                // target.
                ErrorLog errLog = new ErrorLog()
                {
                    TargetIds = "0",//目标记录String型主键值
                    CodeTag = "AddTesttype",//唯一标识
                    LogName = "添加试验类型",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                ErrorLogService.AddErrorLog(errLog, model);
                return false;
            }
        }

        /// <summary>
        /// 根据主键修改记录
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="errMsg">异常信息</param>
        /// <returns>true or false</returns>
        public static bool ModifyTesttypeById(ref Testtype model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // The update sends Id plus the editable fields and the modifier stamp; the creator
                // fields are left out, so the procedure is not given new creation data.
                SqlParameter[] sps = new SqlParameter[]{
                    new SqlParameter("@Id",model.Id)
                    ,new SqlParameter("@Name",model.Name)
                    ,new SqlParameter("@Nickname",model.Nickname)
                    ,new SqlParameter("@IsListable",model.IsListable)
                    ,new SqlParameter("@Organization",model.Organization)
                    ,new SqlParameter("@Description",model.Description)
                    ,new SqlParameter("@Modifier",model.Modifier)
                    ,new SqlParameter("@ModifiedDate",model.ModifiedDate)
                };

                // If no row matches the Id, the count is zero and the caller is told the record
                // was removed by another user.
                int result = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_TesttypeByIdUpdate", sps);
                if (result > 0)
                {
                    EventLog evLog = new EventLog()
                    {
                        TargetIds = model.Id.ToString(),//目标记录String型主键值
                        CodeTag = "ModifyTesttypeById",//唯一标识
                        LogName = "修改试验类型"//操作名称
                    };
                    EventLogService.AddEventLog(evLog, model);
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
                // The model's Id goes into the error log, so the failing row can be traced even
                // though the update did not apply.
                ErrorLog errLog = new ErrorLog()
                {
                    TargetIds = model.Id.ToString(),//目标记录String型主键值
                    CodeTag = "ModifyTesttypeById",//唯一标识
                    LogName = "修改试验类型",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                ErrorLogService.AddErrorLog(errLog, model);
                return false;
            }
        }

        /// <summary>
        /// 根据多主键ID串删除记录
        /// </summary>
        /// <param name="ids">多主键ID串</param>
        /// <param name="errMsg">异常信息</param>
        /// <returns>true or false</returns>
        public static bool DeleteTesttypeByIds(string ids, out string errMsg)
        {
            errMsg = "";
            try
            {
                // The shared delete procedure picks its table from @model ("Testtype"). @ids
                // passes every selected key in one string, so one call can delete many rows.
                SqlParameter[] sps = new SqlParameter[]{
                                      new SqlParameter("@model","Testtype")
                                      ,new SqlParameter("@ids",ids)
                                      ,new SqlParameter("@return",SqlDbType.Bit)
                };
                // Must be marked as a return value before execution, or the status read after the
                // call would not be filled.
                sps[2].Direction = ParameterDirection.ReturnValue;
                int result = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_ModelByIdsDelete", sps);
                int checkResult = (int)sps[2].Value;

                // The status code is checked first: positive means the delete was allowed, and
                // then the row count tells whether anything was actually removed. A status of 0
                // means linked data blocks the delete, and -1 gives a busy message. Any other
                // value falls through to an unknown-error message.
                if (checkResult > 0)
                {
                    if (result > 0)
                    {
                        EventLog evLog = new EventLog()
                        {
                            TargetIds = ids.ToString(),//目标记录String型主键值
                            CodeTag = "DeleteTesttypeByIds",//唯一标识
                            LogName = "删除试验类型"//操作名称
                        };
                        // A null model with an explicit type argument, because after a delete only
                        // the key string is available to log.
                        EventLogService.AddEventLog<Testtype>(evLog, null);
                        return true;
                    }
                    else
                    {
                        errMsg = "该记录已被其他用户删除！";
                        return false;
                    }
                }
                else if (0 == checkResult)
                {
                    errMsg = "选中记录中有关联数据不能删除！";
                    return false;
                }
                else if (-1 == checkResult)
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
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errLog = new ErrorLog()
                {
                    TargetIds = ids.ToString(),//目标记录String型主键值
                    CodeTag = "DeleteTesttypeByIds",//唯一标识
                    LogName = "删除试验类型",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                // Mirrors the success log: explicit type, null model, and the key string as the
                // target.
                ErrorLogService.AddErrorLog<Testtype>(errLog, null);
                return false;
            }
        }

        /// <summary>
        /// 按名称检查是否重复
        /// </summary>
        /// <param name="model">实体类</param>
        /// <returns>true or false</returns>
        public static bool CheckRepeat(Testtype model)
        {
            try
            {
                // The record's own Id is excluded so that saving an unchanged name is not flagged:
                // for row 3 named "X", only other rows named "X" count.
                string strSql = @"select * from Testtype where Name = @Name and Id <> @Id";
                SqlParameter[] sps = new SqlParameter[]{
                                       new SqlParameter("@Name",model.Name)
                                       ,new SqlParameter("@Id",model.Id)
                                  };
                DataTable dt = DBHelper.ExecuteGetDataTable(CommandType.Text, strSql, sps);
                // A row count above zero is the whole test; the selected columns are not
                // inspected.
                if (dt.Rows.Count > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                ErrorLog errLog = new ErrorLog()
                {
                    TargetIds = model.Id.ToString(),//目标记录String型主键值
                    CodeTag = "CheckRepeat",//唯一标识
                    LogName = "检查是否重复-ForTesttype",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                ErrorLogService.AddErrorLog(errLog, model);
                // On an exception the check answers true, so the caller treats the name as taken
                // and stops the save.
                return true;
            }
        }
    }
}
