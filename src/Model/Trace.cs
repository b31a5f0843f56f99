/*
 * A plain data class for one entry of a work order's flow history, with no logic. PreviousTrace is
 * a nullable int, so entries can chain back to a first one that has none. Instance is required,
 * while User, Car, Bedstand, Vehicletype, Organization and Handler are nullable. The yellow and
 * red due times, StartDate and EndDate are optional, DueDays is a decimal and Percentage an int.
 */
using System;

namespace Model
{
    /// <summary>
    /// 流程履历
    /// </summary>
    public class Trace
    {
        public int Id { get; set; }
        public int? PreviousTrace { get; set; }
        public string Step { get; set; }
        public int? User { get; set; }
        public int? Car { get; set; }
        public int? Bedstand { get; set; }
        public string RunningState { get; set; }
        public string StepRunningState { get; set; }
        public int? Vehicletype { get; set; }
        public bool IsBedstand { get; set; }
        public int? Organization { get; set; }
        public DateTime? YellowDue { get; set; }
        public DateTime? RedDue { get; set; }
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
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
