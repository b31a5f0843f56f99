/*
 * A plain data class for a workshop group: a string Number, an int Organization, a description and
 * modifier audit fields only.
 */
using System;

namespace Model
{
    /// <summary>
    /// 车间组
    /// </summary>
    public class Workshop
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public int Organization { get; set; }
        public string Description { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
