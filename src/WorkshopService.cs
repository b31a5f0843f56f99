/*
 * Updates workshop group rows through a stored procedure and checks workshop numbers for
 * duplicates with a plain query. Unlike the vehicle and test type services, it has no insert or
 * delete. The update follows the same pattern: positional parameters, success when at least one
 * row is affected, an event log entry on success and an error log entry on exception. Uniqueness
 * is checked on Number rather than Name.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Model;
using Utility;

namespace DAL
{
    public static class WorkshopService
    {
        /// <summary>
        /// 根据主键修改记录
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="errMsg">异常信息</param>
        /// <returns>true or false</returns>
        public static bool ModifyWorkshopById(ref Workshop model, out string errMsg)
        {
            // Set up front because the out parameter must hold a value on every return path.
            errMsg = "";
            try
            {
                SqlParameter[] sps = new SqlParameter[]{
                    new SqlParameter("@Id",model.Id)
                    ,new SqlParameter("@Number",model.Number)
                    ,new SqlParameter("@Organization",model.Organization)
                    ,new SqlParameter("@Description",model.Description)
                    ,new SqlParameter("@Modifier",model.Modifier)
                    ,new SqlParameter("@ModifiedDate",model.ModifiedDate)
                };

                // An affected-row count of zero is treated as the row having been deleted by
                // another user, and the method returns false with that message.
                int result = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_WorkshopByIdUpdate", sps);
                if (result > 0)
                {
                    EventLog evLog = new EventLog()
                    {
                        TargetIds = model.Id.ToString(),//目标记录String型主键值
                        CodeTag = "ModifyWorkshopById",//唯一标识
                        LogName = "修改车间组"//操作名称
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
                // The record's Id is known here, so it is logged as the target even though the
                // update failed.
                ErrorLog errLog = new ErrorLog()
                {
                    TargetIds = model.Id.ToString(),//目标记录String型主键值
                    CodeTag = "ModifyWorkshopById",//唯一标识
                    LogName = "修改车间组",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                ErrorLogService.AddErrorLog(errLog, model);
                return false;
            }
        }

        /// <summary>
        /// 按编号检查是否重复
        /// </summary>
        /// <param name="model">实体类</param>
        /// <returns>true or false</returns>
        public static bool CheckRepeat(Workshop model)
        {
            try
            {
                // Duplicates are judged by Number, and the row's own Id is excluded: for row 4
                // with Number "N1", only other rows with "N1" count.
                string strSql = @"select * from Workshop where Number = @Number and Id <> @Id";
                SqlParameter[] sps = new SqlParameter[]{
                                       new SqlParameter("@Number",model.Number)
                                       ,new SqlParameter("@Id",model.Id)
                                  };
                DataTable dt = DBHelper.ExecuteGetDataTable(CommandType.Text, strSql, sps);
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
                    LogName = "检查是否重复-ForWorkshop",//操作名称
                    ErrorMsg = ex.Message.ToString()
                };
                ErrorLogService.AddErrorLog(errLog, model);
                // Returning true on an exception makes the caller treat the number as taken and
                // refuse the save.
                return true;
            }
        }
    }
}
