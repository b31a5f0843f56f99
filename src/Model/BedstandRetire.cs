/*
 * Carries a bedstand number plus who asked for the retirement and when.
 */
using System;

namespace Model
{
    /// <summary>
    /// 台架退役
    /// </summary>
    public class BedstandRetire
    {
        public int Bedstand { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
