/*
 * A plain data class for a user. Organizations is a string array, not ints, and Role is nullable,
 * so a user may have none. IsDeveloper is a flag beside the contact fields and audit fields.
 */
using System;

namespace Model
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string[] Organizations { get; set; }
        public int? Role { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Signature { get; set; }
        public bool IsDeveloper { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
