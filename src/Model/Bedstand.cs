/*
 * A plain data class for a bedstand, with no logic. It has naming fields, an int Organization,
 * Status and RunningState as free strings and a Sort order. It also holds current and total
 * counters for running and repairing, plus creator and modifier audit fields as int user numbers
 * with times.
 */
using System;

namespace Model
{
    /// <summary>
    /// 台架
    /// </summary>
    public class Bedstand
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public int Organization { get; set; }
        public string Status { get; set; }
        public string RunningState { get; set; }
        public string Tag { get; set; }
        public int Sort { get; set; }
        public int RunningCount { get; set; }
        public int RepairingCount { get; set; }
        public int RunningTotal { get; set; }
        public int RepairingTotal { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
