/*
 * Carries a bedstand number plus who asked for the restore and when.
 */
using System;

namespace Model
{
    /// <summary>
    /// 台架还原
    /// </summary>
    public class BedstandRestore
    {
        public int Bedstand { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
