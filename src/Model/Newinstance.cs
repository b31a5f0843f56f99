/*
 * Carries the values for adding a work order, with no logic. It names the Flow and Flowversion and
 * the optional Car, Bedstand and Vehicletype. Its Next* values match those of InboxInstance
 * without NextStepType, NextIsSkipWeekend or NextIsBedstandInfoNeeded, and it has no Current*
 * group.
 */
using System;

namespace Model
{
    /// <summary>
    /// 添加工作单参数
    /// </summary>
    public class Newinstance
    {
        public int Flow { get; set; }
        public int Flowversion { get; set; }
        public int? Car { get; set; }
        public int? Bedstand { get; set; }
        public int? Vehicletype { get; set; }
        public bool IsBedstand { get; set; }
        public string Description { get; set; }
        public string NextStep { get; set; }
        public string NextBedstandRunningState { get; set; }
        public string NextHandlerOrgType { get; set; }
        public string NextHandlerType { get; set; }
        public int? NextOrganization { get; set; }
        public int? NextUser { get; set; }
        public DateTime? NextYellowDue { get; set; }
        public DateTime? NextRedDue { get; set; }
        public decimal NextDueDays { get; set; }
        public string NextColor { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
