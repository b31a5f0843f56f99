/*
 * A flattened Trace for export that keeps part of the fields of Trace. It adds names for
 * organization, vehicle type, bedstand and handler beside the organization, bedstand and handler
 * ids. It has no RedDue, User, Car, RunningState or audit fields.
 */
using System;

namespace Model
{
    /// <summary>
    /// 导出的流程履历
    /// </summary>
    public class TraceExport
    {
        public int Id { get; set; }
        public string Step { get; set; }
        public int? Organization { get; set; }
        public string OrganizationName { get; set; }
        public string VehicletypeName { get; set; }
        public string BedstandName { get; set; }
        public string HandlerName { get; set; }
        public int? Bedstand { get; set; }
        public DateTime? YellowDue { get; set; }
        public decimal DueDays { get; set; }
        public int Percentage { get; set; }
        public string Color { get; set; }
        public int Instance { get; set; }
        public int? Handler { get; set; }
        public string Info { get; set; }
        public bool IsFinished { get; set; }
        public bool IsSkipWeekend { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
