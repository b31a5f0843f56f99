/*
 * A plain record of a deletion: a model name, its TargetIds as one string, and a time.
 */
using System;

namespace Model
{
    /// <summary>
    /// 删除记录
    /// </summary>
    public class Deleted
    {
        public int Id { get; set; }
        public string Model { get; set; }
        public string TargetIds { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
