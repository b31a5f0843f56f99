/*
 * Updates a Flowversion through proc_FlowversionByIdUpdate and sends its Steps list as JSON. The
 * procedure reports back on two channels: a return code that signals success, and an output state
 * that gives the reason for a failure. A return code above the model's Id is taken to mean a newly
 * created version. Both successful and rejected outcomes are logged, the rejected ones with the
 * message chosen from the output state.
 */
using System;
using Utility;
using Model;
using System.Data.SqlClient;
using System.Data;

namespace DAL
{
    /// <summary>
    /// Flowversion服务类
    /// </summary>
    public static class FlowversionService
    {
        /// <summary>
        /// 通过Flowversion的ID修改记录
        /// </summary>
        /// <param name="model">修改要求：所有非空字段都要有值</param>
        /// <returns>修改成功：true；修改失败：false</returns>
        public static bool ModifyFlowversionById(ref Flowversion model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Steps is serialized with JSONHelper before sending, so the procedure receives
                // the whole step list as one string; indices 7 and 8 are the output state and
                // return code read back below.
                SqlParameter[] paramArray = new SqlParameter[9] 
                { 
                new SqlParameter("@Id",model.Id),
                new SqlParameter("@Flow",model.Flow),
                new SqlParameter("@Version",model.Version),
                new SqlParameter("@IsCurrent",model.IsCurrent),
                new SqlParameter("@Steps",JSONHelper.Serialize<Step>(model.Steps)),
                new SqlParameter("@Modifier",model.Modifier),
                new SqlParameter("@ModifiedDate",model.ModifiedDate),
                new SqlParameter("@OutState",SqlDbType.Int),
                new SqlParameter("@return",SqlDbType.Int)
                };
                paramArray[7].Direction = ParameterDirection.Output;
                paramArray[8].Direction = ParameterDirection.ReturnValue;
                // ************ 执行数据操作 *************
                DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, 
                    "proc_FlowversionByIdUpdate", paramArray);
                // *********** 接受结果 **************
                int outState = int.Parse(paramArray[7].Value.ToString());
                int systemcode = int.Parse(paramArray[8].Value.ToString());
                // Any positive return code counts as success; the output state is consulted only
                // when the code is 0 or negative.
                if (systemcode > 0)
                {
                    // If the procedure returns an Id larger than the edited one, the caller's
                    // model, passed by ref, is marked not current. Editing Id 12 and getting 15
                    // sets IsCurrent to false, while getting 12 leaves it unchanged; the event
                    // still targets model.Id.
                    if (systemcode > model.Id)
                    {
                        model.IsCurrent = false;
                    }
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = model.Id.ToString();
                    eventLog.CodeTag = "ModifyFlowversionById";
                    eventLog.LogName = "修改流程版本";
                    EventLogService.AddEventLog<Flowversion>(eventLog, model);
                    return true;
                }
                else
                {
                    // Negative output states name the step that failed. -1 to -5 cover adding the
                    // new version, disabling the old one, and updating the flow content or
                    // modified time. -100 means this version was already upgraded and cannot be
                    // edited, and -200 means the step Ids failed to update during an upgrade.
                    switch (outState)
                    {
                        case -5:
                            errMsg = "更新流程修改时间失败";
                            break;
                        case -4:
                            errMsg = "更新流程内容失败";
                            break;
                        case -3:
                            errMsg = "版本升级后更新流程修改时间失败";
                            break;
                        case -2:
                            errMsg = "停用老流程版本失败";
                            break;
                        case -1:
                            errMsg = "添加新流程版本失败";
                            break;
                        case -100:
                            errMsg = "当前版本已升级，不能再修改";
                            break;
                        case -200:
                            errMsg = "版本升级时步骤ID更新失败";
                            break;
                        default:
                            errMsg = "异常错误";
                            break;
                    }
                    ErrorLog errorLog = new ErrorLog();
                    errorLog.TargetIds = model.Id.ToString();
                    errorLog.CodeTag = "ModifyFlowversionById";
                    errorLog.LogName = "修改流程版本";
                    errorLog.ErrorMsg = errMsg;
                    ErrorLogService.AddErrorLog<Flowversion>(errorLog, model);
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = model.Id.ToString();
                errorLog.CodeTag = "ModifyFlowversionById";
                errorLog.LogName = "修改流程版本";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Flowversion>(errorLog, model);
                return false;
            }
        }
    }
}
