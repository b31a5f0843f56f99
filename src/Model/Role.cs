/*
 * A plain data class for a role, with Power held as one string and the creator and modifier audit
 * fields.
 */
using System;

namespace Model
{
    /// <summary>
    /// 角色
    /// </summary>
    public class Role
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Power { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
