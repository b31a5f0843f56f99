/*
 * A plain data class for a flow, with a free-string Type, three flags, help and hint texts and
 * audit fields. Its steps are not held here but in each Flowversion that names this flow.
 */
using System;

namespace Model
{
    /// <summary>
    /// 流程
    /// </summary>
    public class Flow
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsBedstand { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsValid { get; set; }
        public string HelpText { get; set; }
        public string HintText { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
