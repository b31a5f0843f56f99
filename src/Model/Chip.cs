/*
 * A plain data class for one console history entry, with no logic. PreviousChip, Console, Handler,
 * EndDate and both due times are nullable, so an entry can stand without them. Instance, Trace and
 * StartDate are always present.
 */
using System;

namespace Model
{
    /// <summary>
    /// 控制台履历
    /// </summary>
    public class Chip
    {
        public int Id { get; set; }
        public int? PreviousChip { get; set; }
        public int Instance { get; set; }
        public int? Console { get; set; }
        public int Trace { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? YellowDue { get; set; }
        public DateTime? RedDue { get; set; }
        public string Color { get; set; }
        public int? Handler { get; set; }
        public string State { get; set; }
        public bool IsFinished { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
