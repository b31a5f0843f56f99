/*
 * Carries the values for upgrading a work order, with no logic. It names the Instance, Trace, Car,
 * Bedstand, Vehicletype, Flow and NewFlowversion. The Upgrade* and Recove* groups each carry a
 * step, a color and info. The New* group carries a step, a type, a nullable organization and user,
 * a color, and yellow and red timeouts as nullable ints rather than due times. OutboxUsers and
 * NewOutboxUsers are single strings, and NewInstance is nullable.
 */
using System;

namespace Model
{
    /// <summary>
    /// 升级工作单参数
    /// </summary>
    public class UpgradeInstance
    {
        public int Instance { get; set; }
        public int Trace { get; set; }
        public int? Car { get; set; }
        public int? Bedstand { get; set; }
        public int? Vehicletype { get; set; }
        public bool IsBedstand { get; set; }
        public string Description { get; set; }
        public int Flow { get; set; }
        public int NewFlowversion { get; set; }
        public string UpgradeStep { get; set; }
        public string UpgradeStepColor { get; set; }
        public string UpgradeStepInfo { get; set; }
        public string RecoveStep { get; set; }
        public string RecoveStepColor { get; set; }
        public string RecoveStepInfo { get; set; }
        public string NewStep { get; set; }
        public string NextBedstandRunningState { get; set; }
        public string NewStepType { get; set; }
        public int? NewOrganization { get; set; }
        public int? NewUser { get; set; }
        public int? NewYellowTimeout { get; set; }
        public int? NewRedTimeout { get; set; }
        public string NewColor { get; set; }
        public string OutboxUsers { get; set; }
        public string NewOutboxUsers { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int? NewInstance { get; set; }
    }
}
