/*
 * Data access for the Organization table: insert, update and delete by Id through stored
 * procedures, plus a duplicate-Name check through a text query. It has the same shape as
 * CarService. errMsg is cleared first, and a positive affected-row count or return code means
 * success and is recorded with EventLogService. Exceptions are caught, logged with ErrorLogService
 * and turned into false, or into true for CheckRepeat.
 */
using System;
using Utility;
using Model;
using System.Data.SqlClient;
using System.Data;

namespace DAL
{
    /// <summary>
    /// Organization服务类
    /// </summary>
    public static class OrganizationService
    {
        /// <summary>
        /// 添加Organization记录
        /// </summary>
        /// <param name="model">添加要求：所有非空字段都要有值；无停用字段；</param>
        /// <returns>添加成功：true；添加失败：false</returns>
        public static bool AddOrganization(ref Organization model, out string errMsg)
        {
            errMsg = "";
            try 
            {
                // The return-value parameter sits at index 8 and is read back for the new Id, so
                // it must stay last and that index must change if fields are added.
                SqlParameter[] paramArray = new SqlParameter[9] 
                { 
                new SqlParameter("@Name",model.Name),
                new SqlParameter("@Description",model.Description),
                new SqlParameter("@IsCarOwners",model.IsCarOwners),
                new SqlParameter("@IsBedstandOwners",model.IsBedstandOwners),
                new SqlParameter("@Creater",model.Creater),
                new SqlParameter("@CreatedDate",model.CreatedDate),
                new SqlParameter("@Modifier",model.Modifier),
                new SqlParameter("@ModifiedDate",model.ModifiedDate),
                    new SqlParameter("@return",SqlDbType.Int)
                };
                paramArray[8].Direction = ParameterDirection.ReturnValue;
                int count = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_OrganizationInsert", paramArray);
                if (count > 0)
                {
                    // The new Id is written into the caller's model through ref, and the event log
                    // targets the same value.
                    model.Id = int.Parse(paramArray[8].Value.ToString());
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = paramArray[8].Value.ToString();
                    eventLog.CodeTag = "AddOrganization";
                    eventLog.LogName = "添加组织";
                    EventLogService.AddEventLog<Organization>(eventLog, model);
                    return true;
                }
                else
                {
                    // Zero affected rows gives false with a message, but no error log is written.
                    errMsg = "添加记录失败，受影响行数为0";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                // On an exception TargetIds is "0", because this method has not assigned an Id to
                // the model.
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "AddOrganization";
                errorLog.LogName = "添加组织";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Organization>(errorLog, model);
                return false;
            }
        }

        /// <summary>
        /// 通过Organization的ID修改记录
        /// </summary>
        /// <param name="model">修改要求：所有非空字段都要有值，停用状态对应修改</param>
        /// <returns>修改成功：true；修改失败：false</returns>
        public static bool ModifyOrganizationById(ref Organization model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // IsCarOwners and IsBedstandOwners are sent on every update, as well as on insert.
                SqlParameter[] paramArray = new SqlParameter[7] 
                { 
                new SqlParameter("@Id",model.Id),
                new SqlParameter("@Name",model.Name),
                new SqlParameter("@IsCarOwners",model.IsCarOwners),
                new SqlParameter("@IsBedstandOwners",model.IsBedstandOwners),
                new SqlParameter("@Description",model.Description),
                new SqlParameter("@Modifier",model.Modifier),
                new SqlParameter("@ModifiedDate",model.ModifiedDate)
                };
                // A zero count is read as the row having been deleted by another user.
                int count = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_OrganizationByIdUpdate", paramArray);
                if (count > 0)
                {
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = model.Id.ToString();
                    eventLog.CodeTag = "ModifyOrganizationById";
                    eventLog.LogName = "修改组织";
                    EventLogService.AddEventLog<Organization>(eventLog, model);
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
                errorLog.CodeTag = "ModifyOrganizationById";
                errorLog.LogName = "修改组织";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Organization>(errorLog, model);
                return false;
            }
        }

        /// <summary>
        /// 通过Organization的ID删除记录
        /// </summary>
        /// <param name="id">删除要求：Organization的ID大于0</param>
        /// <returns>删除成功：true；删除失败：false</returns>
        public static bool DeleteOrganizationById(int id, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Deletes a single organization; the procedure's return value decides the outcome,
                // and the affected-row count is checked only once that value is positive.
                SqlParameter[] paramArray = new SqlParameter[2] 
                { 
                    new SqlParameter("@Id",id),
                    new SqlParameter("@return",SqlDbType.Bit)
                };
                paramArray[1].Direction = ParameterDirection.ReturnValue;
                int count = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_OrganizationByIdDelete", paramArray);
                int systemcode = (int)paramArray[1].Value;
                // This uses the same outcome table as DeleteCarByIds: a positive code with rows
                // affected succeeds, a positive code with no rows means already deleted, 0 means
                // related data blocks the delete, -1 reports busy, and anything else is unknown.
                if (systemcode > 0)
                {
                    if (count > 0)
                    {
                        EventLog eventLog = new EventLog();
                        eventLog.TargetIds = id.ToString();
                        eventLog.CodeTag = "DeleteOrganizationById";
                        eventLog.LogName = "删除组织";
                        // The delete event carries no model, only the Id.
                        EventLogService.AddEventLog<Organization>(eventLog, null);
                        return true;
                    }
                    else
                    {
                        errMsg = "该记录已被其他用户删除！";
                        return false;
                    }
                }
                else if (systemcode == 0)
                {
                    errMsg = "选中记录中有关联数据不能删除！";
                    return false;
                }
                else if (systemcode == -1)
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
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = id.ToString();
                errorLog.CodeTag = "DeleteOrganizationById";
                errorLog.LogName = "删除组织";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Organization>(errorLog, null);
                return false;
            }
        }

        /// <summary>
        /// 检查是否已经存在相同的Organization信息
        /// </summary>
        /// <param name="model">Organization模型对象，仅作为参数使用
        /// model.Id： 大于等于0
        /// model.Name：名称（不能为纯数字 如：000）
        /// </param>
        /// <returns>
        /// 有重复信息则返回 true
        /// 无重复信息则返回 false
        /// </returns>
        public static bool CheckRepeat(Organization model)
        {
            string sqlStr;
            SqlParameter[] paramArray;
            DataTable dataTable;
            try
            {
                // The record's own Id is excluded, so saving organization 8 under its current Name
                // is not flagged; only another row with that Name is.
                sqlStr = "select * from Organization where Name = @Name and Id <> @Id";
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
                // On failure the error is logged and true is returned, which reads to the caller
                // as a duplicate.
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = model.Id.ToString();
                errorLog.CodeTag = "CheckRepeat";
                errorLog.LogName = "检查是否重复-ForOrganization";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Organization>(errorLog, model);
                return true;
            }
        }
    }
}
