/*
 * Carries the values for aborting a work order, with no logic. It holds an int Instance, an
 * IsBedstand flag, three AbortStep strings, OutboxUsers as one string and who created it and when.
 */
using System;

namespace Model
{
    /// <summary>
    /// 中止工作单参数
    /// </summary>
    public class Abortinstance
    {
        public bool IsBedstand { get; set; }
        public int Instance { get; set; }
        public string AbortStep { get; set; }
        public string AbortStepColor { get; set; }
        public string AbortStepInfo { get; set; }
        public string OutboxUsers { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
