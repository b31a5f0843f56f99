/*
 * Wraps five stored procedures: proc_InstanceInsert, proc_InstanceSend, proc_ChipSend,
 * proc_InstanceAbort and proc_InstanceUpgrade. Each method binds the model's fields as input
 * parameters, adds an @OutState output and a return value, runs the procedure, and treats a
 * positive return value as success, writing an event log with that value as the target. Otherwise
 * it maps @OutState to a fixed message in errMsg, writes an error log with target "0" and returns
 * false. Any exception takes the same logging path with the exception text. The methods share no
 * state between them.
 */
using System;
using System.Data.SqlClient;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// 工作单处理类
    /// </summary>
    public static class InstanceService
    {
        #region 添加工作单
        /// <summary>
        /// 添加工作单
        /// </summary>
        /// <param name="errMsg">创建错误信息</param>
        /// <returns>能否新建</returns>
        public static bool AddInstance(ref Newinstance model, out string errMsg)
        {
            // errMsg starts empty, so a successful call hands back an empty string rather than
            // null.
            errMsg = "";
            try
            {
                // The last two entries are built with only a type and carry no input value. They
                // are found by position below, so adding or removing a parameter before them means
                // changing the indices 19 and 20 everywhere they are used.
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@Flow", model.Flow),
                    new SqlParameter("@Flowversion", model.Flowversion),
                    new SqlParameter("@Car", model.Car),
                    new SqlParameter("@Bedstand", model.Bedstand),
                    new SqlParameter("@Vehicletype", model.Vehicletype),
                    new SqlParameter("@IsBedstand", model.IsBedstand),
                    new SqlParameter("@Description", model.Description),
                    new SqlParameter("@NextStep", model.NextStep),
                    new SqlParameter("@NextBedstandRunningState", model.NextBedstandRunningState),
                    new SqlParameter("@NextHandlerOrgType", model.NextHandlerOrgType),
                    new SqlParameter("@NextHandlerType", model.NextHandlerType),
                    new SqlParameter("@NextOrganization", model.NextOrganization),
                    new SqlParameter("@NextUser", model.NextUser),
                    new SqlParameter("@NextYellowDue", model.NextYellowDue),
                    new SqlParameter("@NextRedDue", model.NextRedDue),
                    new SqlParameter("@NextDueDays", model.NextDueDays),
                    new SqlParameter("@NextColor", model.NextColor),
                    new SqlParameter("@Creater", model.Creater),
                    new SqlParameter("@CreatedDate", model.CreatedDate),
                    new SqlParameter("@OutState", System.Data.SqlDbType.Int),
                    new SqlParameter("@return",System.Data.SqlDbType.Int)
                };
                // Index 19 is @OutState, which the procedure fills, and index 20 is @return, which
                // receives the procedure's RETURN value. Both must be marked before execution,
                // because the default direction is Input and nothing would be read back.
                parameters[19].Direction = System.Data.ParameterDirection.Output;
                parameters[20].Direction = System.Data.ParameterDirection.ReturnValue;
                DBHelper.ExecuteNonQuery(System.Data.CommandType.StoredProcedure,"proc_InstanceInsert", parameters);
                // Both values are parsed before returnId is tested, so both must come back as
                // integer strings even on success. A DBNull value becomes an empty string,
                // int.Parse throws FormatException, and the catch below returns false.
                int outState = int.Parse(parameters[19].Value.ToString());
                int returnId = int.Parse(parameters[20].Value.ToString());
                // Success is decided only by the return value: any id above zero counts, and
                // outState is then ignored. A return of 0 or below goes to the message lookup even
                // if outState is 0.
                if (returnId > 0)
                {
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = returnId.ToString();
                    eventLog.CodeTag = "AddInstance";
                    eventLog.LogName = "添加工作单";
                    // This call sits inside the try, so if it throws, the catch writes an error
                    // log and returns false even though the procedure has already run.
                    EventLogService.AddEventLog<Newinstance>(eventLog, model);
                    return true;
                }
                // Codes -100 to -400 carry messages about state checks on the vehicle or test
                // bench, and -1 to -5 carry messages about a failed insert or update. Any other
                // value, including 0 or a positive number, falls to the generic message.
                switch (outState)
                {
                    case -400: errMsg = "只有台架运行状态为[待样]时，才允许变更为[运行]、[检修]等非待样状态"; break;
                    case -300: errMsg = "大试验流程中不能把台架运行状态设置为[检修]"; break;
                    case -200: errMsg = "检测到当前台架不为闲置状态，不能添加工作单"; break;
                    case -100: errMsg = "检测到当前车辆不为闲置状态，不能添加工作单"; break;
                    case -5: errMsg = "更新台架运行状态为[运行]、[检修]等非待样状态失败"; break;
                    case -4: errMsg = "更新台架状态失败"; break;
                    case -3: errMsg = "更新车辆状态失败"; break;
                    case -2: errMsg = "添加流转履历失败"; break;
                    case -1: errMsg = "添加工作单失败"; break;
                    default: errMsg = "异常错误"; break;
                }
                // Failures use "0" as the target because no work order id was returned. The model
                // is still passed, so the log receives the input that failed.
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "AddInstance";
                errorLog.LogName = "添加工作单";
                errorLog.ErrorMsg = errMsg;
                ErrorLogService.AddErrorLog<Newinstance>(errorLog, model);
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions from parameter binding, the procedure call, int.Parse or the event
                // log all end here. errMsg gets the raw exception text rather than one of the
                // mapped messages.
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "AddInstance";
                errorLog.LogName = "添加工作单";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Newinstance>(errorLog, model);
                return false;
            }
        }
        #endregion

        #region 向下一步骤发送台架
        /// <summary>
        /// 向下一步骤发送台架
        /// </summary>
        /// <param name="errMsg">创建错误信息</param>
        /// <returns>能否提交</returns>
        public static bool SendInstance(ref InboxInstance model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Parameters are positional again: @OutState is index 26 and @return is index 27,
                // so the two Direction lines and the two reads below must change with any edit to
                // this list.
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@Instance", model.Instance),
                    new SqlParameter("@Bedstand", model.Bedstand),
                    new SqlParameter("@Vehicletype", model.Vehicletype),
                    new SqlParameter("@IsBedstand", model.IsBedstand),
                    new SqlParameter("@Description", model.Description),
                    new SqlParameter("@Trace", model.Trace),
                    new SqlParameter("@OutboxUsers", model.OutboxUsers),
                    new SqlParameter("@CurrentIsHandlerLocked", model.CurrentIsHandlerLocked),
                    new SqlParameter("@CurrentInfo", model.CurrentInfo),
                    new SqlParameter("@CurrentUser", model.CurrentUser),
                    new SqlParameter("@CurrentHandler", model.CurrentHandler),
                    new SqlParameter("@NextStep", model.NextStep),
                    new SqlParameter("@NextIsBedstandInfoNeeded", model.NextIsBedstandInfoNeeded),
                    new SqlParameter("@NextBedstandRunningState", model.NextBedstandRunningState),
                    new SqlParameter("@NextStepType", model.NextStepType),
                    new SqlParameter("@NextHandlerOrgType", model.NextHandlerOrgType),
                    new SqlParameter("@NextHandlerType", model.NextHandlerType),
                    new SqlParameter("@NextOrganization", model.NextOrganization),
                    new SqlParameter("@NextUser", model.NextUser),
                    new SqlParameter("@NextIsSkipWeekend", model.NextIsSkipWeekend),
                    new SqlParameter("@NextYellowDue", model.NextYellowDue),
                    new SqlParameter("@NextRedDue", model.NextRedDue),
                    new SqlParameter("@NextDueDays", model.NextDueDays),
                    new SqlParameter("@NextColor", model.NextColor),
                    new SqlParameter("@Creater", model.Creater),
                    new SqlParameter("@CreatedDate", model.CreatedDate),
                    new SqlParameter("@OutState", System.Data.SqlDbType.Int),
                    new SqlParameter("@return",System.Data.SqlDbType.Int)
                };
                parameters[26].Direction = System.Data.ParameterDirection.Output;
                parameters[27].Direction = System.Data.ParameterDirection.ReturnValue;
                DBHelper.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "proc_InstanceSend", parameters);
                // outState is parsed even on success, so the procedure must set @OutState on every
                // path or the call ends in the catch.
                int outState = int.Parse(parameters[26].Value.ToString());
                int returnId = int.Parse(parameters[27].Value.ToString());
                // The positive return value becomes the event log target only. Unlike
                // UpgradeInstance, this method does not store it on the model, so the ref
                // parameter is never reassigned here.
                if (returnId > 0)
                {
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = returnId.ToString();
                    eventLog.CodeTag = "SendInstance";
                    eventLog.LogName = "发送工作单";
                    EventLogService.AddEventLog<InboxInstance>(eventLog, model);
                    return true;
                }
                // Cases are exact constants, so their order here does not matter. -210 is the only
                // code above -500 that is not a multiple of 100, and the message for -100 says
                // another user already submitted this work order, so a second submit fails instead
                // of repeating.
                switch (outState)
                {
                    case -300: errMsg = "工作单所属台架不配置"; break;
                    case -210: errMsg = "台架不可以变更为空值"; break;
                    case -200: errMsg = "工作单所属流程不配置"; break;
                    case -100: errMsg = "当前工作单已被其他人提交，不能重复提交"; break;
                    case -400: errMsg = "大试验流程中不能把台架运行状态设置为[检修]"; break;
                    case -500: errMsg = "只有台架运行状态为[待样]时，才允许变更为[运行]、[检修]等非待样状态"; break;
                    case -10: errMsg = "更新台架备注失败"; break;
                    case -9: errMsg = "更新台架备注信息失败"; break;
                    case -8: errMsg = "更新台架运行状态为运行或检修失败"; break;
                    case -7: errMsg = "更新台架运行状态为待样失败"; break;
                    case -6: errMsg = "更新退役台架属性失败"; break;
                    case -5: errMsg = "更新退役车辆属性失败"; break;
                    case -4: errMsg = "更新结束步骤履历失败"; break;
                    case -3: errMsg = "更新工作单属性失败"; break;
                    case -2: errMsg = "添加下一步骤流程履历失败"; break;
                    case -1: errMsg = "更新流程履历失败"; break;
                    default: errMsg = "异常错误"; break;
                }
                // The error log keeps the mapped text, so for every failure in this branch the
                // logged message and errMsg match.
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "SendInstance";
                errorLog.LogName = "发送工作单";
                errorLog.ErrorMsg = errMsg;
                ErrorLogService.AddErrorLog<InboxInstance>(errorLog, model);
                return false;
            }
            catch (Exception ex)
            {
                // As in AddInstance, any exception after the procedure ran, including one from the
                // event log, ends here and returns false.
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "SendInstance";
                errorLog.LogName = "发送工作单";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<InboxInstance>(errorLog, model);
                return false;
            }
        }
        #endregion

        #region 发送控制台履历
        /// <summary>
        /// 发送控制台履历
        /// </summary>
        /// <param name="errMsg">创建错误信息</param>
        /// <returns>能否提交</returns>
        public static bool SendChip(ref ConsoleChip model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Only the chip id and the creator fields go in. @OutState is index 3 and @return
                // is index 4.
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@Chip", model.Chip),
                    new SqlParameter("@Creater", model.Creater),
                    new SqlParameter("@CreatedDate", model.CreatedDate),
                    new SqlParameter("@OutState", System.Data.SqlDbType.Int),
                    new SqlParameter("@return",System.Data.SqlDbType.Int)
                };
                parameters[3].Direction = System.Data.ParameterDirection.Output;
                parameters[4].Direction = System.Data.ParameterDirection.ReturnValue;
                // Runs proc_ChipSend with the same output and return handling as the other
                // methods. model.Chip is the only record identifier passed.
                DBHelper.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "proc_ChipSend", parameters);
                int outState = int.Parse(parameters[3].Value.ToString());
                int returnId = int.Parse(parameters[4].Value.ToString());
                if (returnId > 0)
                {
                    EventLog eventLog = new EventLog();
                    // The logged target is the procedure's return value, not model.Chip, which is
                    // used only as an input.
                    eventLog.TargetIds = returnId.ToString();
                    eventLog.CodeTag = "SendChip";
                    eventLog.LogName = "发送控制台履历";
                    EventLogService.AddEventLog<ConsoleChip>(eventLog, model);
                    return true;
                }
                // Per their messages, -100 means the current user has no rights on this console
                // and -200 means another user already changed the state. Both are reported once
                // without retry, so a caller that wants a retry must call again.
                switch (outState)
                {
                    case -200: errMsg = "当前车辆开关状态已被其他人更改，不能重复更改，请稍后再试"; break;
                    case -100: errMsg = "您没有权限操作该控制台"; break;
                    case -4: errMsg = "更新工作单失败"; break;
                    case -3: errMsg = "更新步骤履历失败"; break;
                    case -2: errMsg = "添加下一步骤控制台履历失败"; break;
                    case -1: errMsg = "更新控制台履历失败"; break;
                    default: errMsg = "异常错误"; break;
                }
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "SendChip";
                errorLog.LogName = "发送控制台履历";
                errorLog.ErrorMsg = errMsg;
                ErrorLogService.AddErrorLog<ConsoleChip>(errorLog, model);
                // Returning false only after logging means every mapped failure reaches the error
                // log before the caller sees it.
                return false;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "SendChip";
                errorLog.LogName = "发送控制台履历";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<ConsoleChip>(errorLog, model);
                return false;
            }
        }
        #endregion

        #region 中止工作单
        /// <summary>
        /// 中止工作单
        /// </summary>
        /// <param name="errMsg">创建错误信息</param>
        /// <returns>能否中止工作单</returns>
        public static bool AbortInstance(ref Abortinstance model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // IsBedstand comes first here, so the order differs from the other lists.
                // @OutState is index 8 and @return is index 9.
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@IsBedstand", model.IsBedstand),
                    new SqlParameter("@Instance", model.Instance),
                    new SqlParameter("@AbortStep", model.AbortStep),
                    new SqlParameter("@AbortStepColor", model.AbortStepColor),
                    new SqlParameter("@AbortStepInfo", model.AbortStepInfo),
                    new SqlParameter("@OutboxUsers", model.OutboxUsers),
                    new SqlParameter("@Creater", model.Creater),
                    new SqlParameter("@CreatedDate", model.CreatedDate),
                    new SqlParameter("@OutState", System.Data.SqlDbType.Int),
                    new SqlParameter("@return",System.Data.SqlDbType.Int)
                };
                parameters[8].Direction = System.Data.ParameterDirection.Output;
                parameters[9].Direction = System.Data.ParameterDirection.ReturnValue;
                DBHelper.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "proc_InstanceAbort", parameters);
                int outState = int.Parse(parameters[8].Value.ToString());
                int returnId = int.Parse(parameters[9].Value.ToString());
                // The positive return value only becomes the event log target. Nothing on the
                // model is updated, even though it is passed by ref.
                if (returnId > 0)
                {
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = returnId.ToString();
                    eventLog.CodeTag = "AbortInstance";
                    eventLog.LogName = "中止工作单";
                    EventLogService.AddEventLog<Abortinstance>(eventLog, model);
                    return true;
                }
                // The message for -100 says the work order has already ended, so aborting the same
                // order twice reports a failure rather than succeeding silently.
                switch (outState)
                {
                    case -100: errMsg = "检测到当前工作单已结束，不能执行中止操作"; break;
                    case -7: errMsg = "更新台架运行状态为待样失败"; break;
                    case -6: errMsg = "更新台架流转状态失败"; break;
                    case -5: errMsg = "更新车辆流转状态失败"; break;
                    case -4: errMsg = "更新车辆状态失败"; break;
                    case -3: errMsg = "添加流转履历失败"; break;
                    case -2: errMsg = "结束工作单对应的流转履历失败"; break;
                    case -1: errMsg = "结束工作单失败"; break;
                    default: errMsg = "异常错误"; break;
                }
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "AbortInstance";
                errorLog.LogName = "中止工作单";
                errorLog.ErrorMsg = errMsg;
                ErrorLogService.AddErrorLog<Abortinstance>(errorLog, model);
                return false;
            }
            catch (Exception ex)
            {
                // The raw exception text replaces any mapped message, so callers cannot tell these
                // failures apart by code.
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "AbortInstance";
                errorLog.LogName = "中止工作单";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Abortinstance>(errorLog, model);
                return false;
            }
        }
        #endregion

        #region 升级工作单
        /// <summary>
        /// 升级工作单
        /// </summary>
        /// <param name="errMsg">创建错误信息</param>
        /// <returns>能否升级工作单</returns>
        public static bool UpgradeInstance(ref UpgradeInstance model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // The list carries three step groups (upgrade, recovery and new step, each with
                // its own color or info fields), both the old and the new outbox user values, and
                // the new flow version. @OutState is index 27 and @return is index 28.
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@Instance", model.Instance),
                    new SqlParameter("@Trace", model.Trace),
                    new SqlParameter("@Car", model.Car),
                    new SqlParameter("@Bedstand", model.Bedstand),
                    new SqlParameter("@Vehicletype", model.Vehicletype),
                    new SqlParameter("@IsBedstand", model.IsBedstand),
                    new SqlParameter("@Description", model.Description),
                    new SqlParameter("@Flow", model.Flow),
                    new SqlParameter("@NewFlowversion", model.NewFlowversion),
                    new SqlParameter("@UpgradeStep", model.UpgradeStep),
                    new SqlParameter("@UpgradeStepColor", model.UpgradeStepColor),
                    new SqlParameter("@UpgradeStepInfo", model.UpgradeStepInfo),
                    new SqlParameter("@RecoveStep", model.RecoveStep),
                    new SqlParameter("@RecoveStepColor", model.RecoveStepColor),
                    new SqlParameter("@RecoveStepInfo", model.RecoveStepInfo),
                    new SqlParameter("@NewStep", model.NewStep),
                    new SqlParameter("@NextBedstandRunningState", model.NextBedstandRunningState),
                    new SqlParameter("@NewStepType", model.NewStepType),
                    new SqlParameter("@NewOrganization", model.NewOrganization),
                    new SqlParameter("@NewUser", model.NewUser),
                    new SqlParameter("@NewYellowTimeout", model.NewYellowTimeout),
                    new SqlParameter("@NewRedTimeout", model.NewRedTimeout),
                    new SqlParameter("@NewColor", model.NewColor),
                    new SqlParameter("@OutboxUsers", model.OutboxUsers),
                    new SqlParameter("@NewOutboxUsers", model.NewOutboxUsers),
                    new SqlParameter("@Creater", model.Creater),
                    new SqlParameter("@CreatedDate", model.CreatedDate),
                    new SqlParameter("@OutState", System.Data.SqlDbType.Int),
                    new SqlParameter("@return",System.Data.SqlDbType.Int)
                };
                // Indices 27 and 28 are the last two entries. If the list changes and they no
                // longer match, an input parameter would be marked instead and its value parsed as
                // a state code.
                parameters[27].Direction = System.Data.ParameterDirection.Output;
                parameters[28].Direction = System.Data.ParameterDirection.ReturnValue;
                DBHelper.ExecuteNonQuery(System.Data.CommandType.StoredProcedure, "proc_InstanceUpgrade", parameters);
                int outState = int.Parse(parameters[27].Value.ToString());
                int returnId = int.Parse(parameters[28].Value.ToString());
                // Here the return value is the id of the new work order and is written to
                // model.NewInstance. Because model is passed by ref, the caller sees it, and it is
                // set before the event log call, so the logged model includes it.
                if (returnId > 0)
                {
                    model.NewInstance = returnId;
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = returnId.ToString();
                    eventLog.CodeTag = "UpgradeInstance";
                    eventLog.LogName = "升级工作单";
                    EventLogService.AddEventLog<UpgradeInstance>(eventLog, model);
                    return true;
                }
                // Only -100 is a state check, meaning someone else already submitted the work
                // order. -1 to -6 each name the part of the upgrade whose insert or update failed.
                switch (outState)
                {
                    case -100: errMsg = "当前工作单已被其他人提交，不能升级"; break;
                    case -6: errMsg = "添加升级后最新步骤流程履历失败"; break;
                    case -5: errMsg = "添加恢复流转步骤的流程履历失败"; break;
                    case -4: errMsg = "添加升级后的新工作单失败"; break;
                    case -3: errMsg = "结束升级前的工作单失败"; break;
                    case -2: errMsg = "添加升级步骤流程履历失败"; break;
                    case -1: errMsg = "更新当前工作单流程履历失败"; break;
                    default: errMsg = "异常错误"; break;
                }
                // On failure NewInstance is left as the caller set it, since only the success
                // branch assigns it.
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "UpgradeInstance";
                errorLog.LogName = "升级工作单";
                errorLog.ErrorMsg = errMsg;
                ErrorLogService.AddErrorLog<UpgradeInstance>(errorLog, model);
                return false;
            }
            catch (Exception ex)
            {
                // An exception after the success assignment, for example from the event log, still
                // returns false while NewInstance already holds the new id.
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "UpgradeInstance";
                errorLog.LogName = "升级工作单";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<UpgradeInstance>(errorLog, model);
                return false;
            }
        }
        #endregion
    }
}
