/*
 * Inserts, updates and deletes vehicle type rows through stored procedures, and checks vehicle
 * type names for duplicates with a plain query. Each write method builds a SqlParameter array from
 * the model, runs it through DBHelper, and decides success from the affected-row count. Delete
 * also uses a status code returned by the procedure. Success is written to the event log and
 * exceptions to the error log. Callers get a bool plus an errMsg text instead of an exception, so
 * they must check errMsg when the result is false.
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
    /// Stateless static service: every method builds its own parameters and shares nothing between
    /// calls, so the methods can be called in any order.
    /// </summary>
    public static class VehicletypeService
    {
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="errMsg">异常信息</param>
        /// <returns>true or false</returns>
        public static bool AddVehicletype(ref Vehicletype model, out string errMsg)
        {
            // The out parameter must be assigned on every path; success paths therefore hand back
            // an empty message.
            errMsg = "";
            try
            {
                // The parameter order matters because the code reads the procedure's return value
                // by position: @return is element 7, so adding or removing a parameter before it
                // means changing every sps[7] below.
                SqlParameter[] sps = new SqlParameter[]{
                    new SqlParameter("@Name",model.Name)
                    ,new SqlParameter("@IsEnabled",model.IsEnabled)
                    ,new SqlParameter("@Description",model.Description)
                    ,new SqlParameter("@Creater",model.Creater)
                    ,new SqlParameter("@CreatedDate",model.CreatedDate)
                    ,new SqlParameter("@Modifier",model.Modifier)
                    ,new SqlParameter("@ModifiedDate",model.ModifiedDate)
                    ,new SqlParameter("@return",SqlDbType.Int)
                }; sps[7].Direction = ParameterDirection.ReturnValue;

                // The count returned here decides success; the return-value parameter is only
                // filled once the procedure has run, so it is read after this call, not before.
                int result = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_VehicletypeInsert", sps);
                if (result > 0)
                {
                    // The procedure's return value is taken as the new key: if it returns 12,
                    // model.Id becomes 12 and the event log records "12". Setting Id before
                    // logging means the logged model carries its new key.
                    model.Id = int.Parse(sps[7].Value.ToString());

                    EventLog evLog = new EventLog()
                    {
                        TargetIds = sps[7].Value.ToString(),//目标记录String型主键值
                        CodeTag = "AddVehicletype",//唯一标识
                        LogName = "添加车型"//操作名称
                    };
                    EventLogService.AddEventLog(evLog, model);
                    return true;
                }
                else
                {
                    // No exception but nothing inserted: the caller gets false with a zero-rows
                    // message and no error log entry is written.
                    errMsg = "添加记录失败，受影响行数为0";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                // TargetIds is "0" here because the insert failed before any key was known.
                ErrorLog errLog = new ErrorLog()
                {
                    TargetIds = "0",//目标记录String型主键值
                    CodeTag = "AddVehicletype",//唯一标识
                    LogName = "添加车型",//操作名称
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
        public static bool ModifyVehicletypeById(ref Vehicletype model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Creater and CreatedDate are not sent, so an update passes only the editable
                // fields and the modifier stamp to the procedure.
                SqlParameter[] sps = new SqlParameter[]{
                    new SqlParameter("@Id",model.Id)
                    ,new SqlParameter("@Name",model.Name)
                    ,new SqlParameter("@IsEnabled",model.IsEnabled)
                    ,new SqlParameter("@Description",model.Description)
                    ,new SqlParameter("@Modifier",model.Modifier)
                    ,new SqlParameter("@ModifiedDate",model.ModifiedDate)
                };

                // Zero affected rows is read as the row having been deleted by another user, since
                // the update matched no row for this Id.
                int result = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_VehicletypeByIdUpdate", sps);
                if (result > 0)
                {
                    EventLog evLog = new EventLog()
                    {
                        TargetIds = model.Id.ToString(),//目标记录String型主键值
                        CodeTag = "ModifyVehicletypeById",//唯一标识
                        LogName = "修改车型"//操作名称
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
                ErrorLog errLog = new ErrorLog()
                {
                    TargetIds = model.Id.ToString(),//目标记录String型主键值
                    CodeTag = "ModifyVehicletypeById",//唯一标识
                    LogName = "修改车型",//操作名称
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
        public static bool DeleteVehicletypeByIds(string ids, out string errMsg)
        {
            errMsg = "";
            try
            {
                // One shared procedure serves several tables: @model names the table
                // ("Vehicletype") and @ids carries the whole key string, so many rows go in a
                // single call.
                SqlParameter[] sps = new SqlParameter[]{
                                      new SqlParameter("@model","Vehicletype")
                                      ,new SqlParameter("@ids",ids)
                                      ,new SqlParameter("@return",SqlDbType.Bit)
                };
                sps[2].Direction = ParameterDirection.ReturnValue;
                int result = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_ModelByIdsDelete", sps);
                // The status code is read from the return-value parameter after execution and is
                // checked before the row count.
                int checkResult = (int)sps[2].Value;

                // A positive status and a positive row count mean success. A positive status with
                // zero rows means the rows were already gone. A status of 0 means related data
                // blocks the delete. A status of -1 gives a busy message, and any other value
                // gives an unknown-error message.
                if (checkResult > 0)
                {
                    if (result > 0)
                    {
                        EventLog evLog = new EventLog()
                        {
                            TargetIds = ids.ToString(),//目标记录String型主键值
                            CodeTag = "DeleteVehicletypeByIds",//唯一标识
                            LogName = "删除车型"//操作名称
                        };
                        // Only the key string is known here, so the event log gets a null model,
                        // with the type given explicitly because null carries none.
                        EventLogService.AddEventLog<Vehicletype>(evLog, null);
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
                    CodeTag = "DeleteVehicletypeByIds",//唯一标识
                    LogName = "删除车型",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                // Same null-model pattern as the success log; the failing key string goes into
                // TargetIds.
                ErrorLogService.AddErrorLog<Vehicletype>(errLog, null);
                return false;
            }
        }

        /// <summary>
        /// 按名称检查是否重复
        /// </summary>
        /// <param name="model">实体类</param>
        /// <returns>true or false</returns>
        public static bool CheckRepeat(Vehicletype model)
        {
            try
            {
                // Excluding the record's own Id lets an edit keep its current name: renaming row 5
                // to "A" only counts rows named "A" whose Id is not 5.
                string strSql = @"select * from Vehicletype where Name = @Name and Id <> @Id";
                SqlParameter[] sps = new SqlParameter[]{
                                       new SqlParameter("@Name",model.Name)
                                       ,new SqlParameter("@Id",model.Id)
                                  };
                DataTable dt = DBHelper.ExecuteGetDataTable(CommandType.Text, strSql, sps);
                // Any matching row means the name is taken; the row contents are not used.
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
                    LogName = "检查是否重复-ForVehicletype",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                ErrorLogService.AddErrorLog(errLog, model);
                // A failed check returns true, so callers see a duplicate and do not go on with
                // the save.
                return true;
            }
        }
    }
}
