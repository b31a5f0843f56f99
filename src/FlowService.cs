/*
 * Data access for the Flow table: an update by Id through proc_FlowByIdUpdate, and a check for
 * another Flow with the same Name. Successful updates are recorded through EventLogService, and
 * exceptions through ErrorLogService, in the same pattern as CarService and OrganizationService.
 */
using System;
using Utility;
using Model;
using System.Data.SqlClient;
using System.Data;

namespace DAL
{
    /// <summary>
    /// Flow服务类
    /// </summary>
    public static class FlowService
    {

        /// <summary>
        /// 通过Flow的ID修改记录
        /// </summary>
        /// <param name="model">修改要求：所有非空字段都要有值</param>
        /// <returns>修改成功：true；修改失败：false</returns>
        public static bool ModifyFlowById(ref Flow model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Only these ten fields reach the update, and no creator fields are sent; the
                // array size must match the initializer count or the code will not compile.
                SqlParameter[] paramArray = new SqlParameter[10] 
                { 
                new SqlParameter("@Id",model.Id),
                new SqlParameter("@Name",model.Name),
                new SqlParameter("@Type",model.Type),
                new SqlParameter("@IsValid",model.IsValid),
                new SqlParameter("@IsEnabled",model.IsEnabled),
                new SqlParameter("@Description",model.Description),
                new SqlParameter("@HelpText",model.HelpText),
                new SqlParameter("@HintText",model.HintText),
                new SqlParameter("@Modifier",model.Modifier),
                new SqlParameter("@ModifiedDate",model.ModifiedDate)
                };
                int count = DBHelper.ExecuteNonQuery
                    (CommandType.StoredProcedure, "proc_FlowByIdUpdate", paramArray);
                // A zero count is reported as the row having been deleted by another user; this
                // case sets errMsg but writes no error log.
                if (count > 0)
                {
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = model.Id.ToString();
                    eventLog.CodeTag = "ModifyFlowById";
                    eventLog.LogName = "修改流程";
                    EventLogService.AddEventLog<Flow>(eventLog, model);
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
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = model.Id.ToString();
                errorLog.CodeTag = "ModifyFlowById";
                errorLog.LogName = "修改流程";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Flow>(errorLog, model);
                return false;
            }
        }

        /// <summary>
        /// 检查是否已经存在相同的Flow信息
        /// </summary>
        /// <param name="model">Flow模型对象，仅作为参数使用
        /// model.Id： 大于等于0
        /// model.Name：名称（不能为纯数字 如：000）
        /// </param>
        /// <returns>
        /// 有重复信息则返回 true
        /// 无重复信息则返回 false
        /// </returns>
        public static bool CheckRepeat(Flow model)
        {
            string sqlStr;
            SqlParameter[] paramArray;
            DataTable dataTable;
            try
            {
                // Excluding the record's own Id lets the same query serve new and existing flows:
                // a Flow with Id 5 named X is a duplicate only if a different row is also named X.
                sqlStr = "select * from Flow where Name = @Name and Id <> @Id";
                paramArray = new SqlParameter[2] 
                { 
                    new SqlParameter("@Name",model.Name),
                    new SqlParameter("@Id", model.Id)
                };
                dataTable = DBHelper.ExecuteGetDataTable(CommandType.Text, sqlStr, paramArray);
                if (dataTable.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as a duplicate (true), so to the caller a
                // failed check reads the same as a real duplicate.
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = model.Id.ToString();
                errorLog.CodeTag = "CheckRepeat";
                errorLog.LogName = "检查是否重复-ForFlow";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Flow>(errorLog, model);
                return true;
            }
        }
    }
}
