/*
 * Carries the values for sending a work order on, with no logic. One group names what it acts on:
 * Instance, Trace, Bedstand, Vehicletype, IsBedstand, Description and OutboxUsers as one string.
 * The Current* group carries a lock flag, info, a user and a handler. The Next* group carries the
 * step, its type, handler kinds, organization, user, weekend skipping, optional yellow and red due
 * times and a color. NextDueDays is a decimal, so it can hold part days such as 1.5.
 */
using System;

namespace Model
{
    /// <summary>
    /// 发送工作单参数
    /// </summary>
    public class InboxInstance
    {
        public int Instance { get; set; }
        public int? Bedstand { get; set; }
        public int? Vehicletype { get; set; }
        public bool IsBedstand { get; set; }
        public string Description { get; set; }
        public int Trace { get; set; }
        public string OutboxUsers { get; set; }
        public bool CurrentIsHandlerLocked { get; set; }
        public string CurrentInfo { get; set; }
        public int? CurrentUser { get; set; }
        public int? CurrentHandler { get; set; }
        public string NextStep { get; set; }
        public bool NextIsBedstandInfoNeeded { get; set; }
        public string NextBedstandRunningState { get; set; }
        public string NextStepType { get; set; }
        public string NextHandlerOrgType { get; set; }
        public string NextHandlerType { get; set; }
        public int? NextOrganization { get; set; }
        public int? NextUser { get; set; }
        public bool NextIsSkipWeekend { get; set; }
        public DateTime? NextYellowDue { get; set; }
        public DateTime? NextRedDue { get; set; }
        public decimal NextDueDays { get; set; }
        public string NextColor { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
