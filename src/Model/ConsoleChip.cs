/*
 * Carries a chip number plus who sends it and when.
 */
using System;

namespace Model
{
    /// <summary>
    /// 发送控制台履历参数
    /// </summary>
    public class ConsoleChip
    {
        public int Chip { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
