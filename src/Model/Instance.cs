/*
 * A plain data class for a work order, with no logic. Car, Bedstand and Vehicletype are nullable
 * ints beside an IsBedstand flag. Flow and Flowversion are required. InboxOrganization and
 * InboxUser are nullable, while OutboxUsers is one string. IsStarted, IsFinished and IsAbort are
 * separate bools.
 */
using System;

namespace Model
{
    /// <summary>
    /// 工作单
    /// </summary>
    public class Instance
    {
        public int Id { get; set; }
        public int? Car { get; set; }
        public int? Bedstand { get; set; }
        public int? Vehicletype { get; set; }
        public bool IsBedstand { get; set; }
        public string PreviousTraceStep { get; set; }
        public string PreviousTraceInfo { get; set; }
        public string Description { get; set; }
        public int Flow { get; set; }
        public int Flowversion { get; set; }
        public int? InboxOrganization { get; set; }
        public int? InboxUser { get; set; }
        public string OutboxUsers { get; set; }
        public bool IsFinished { get; set; }
        public bool IsStarted { get; set; }
        public bool IsAbort { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
