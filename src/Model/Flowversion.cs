/*
 * One numbered version of a flow: an int Flow, a list of Step and an IsCurrent flag. JSONHelper's
 * Serialize and Deserializes work on such Step lists.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 流程版本
    /// </summary>
    public class Flowversion
    {
        public int Id { get; set; }
        public int Flow { get; set; }
        public int Version { get; set; }
        public List<Step> Steps { get; set; }
        public bool IsCurrent { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
