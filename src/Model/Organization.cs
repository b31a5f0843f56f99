/*
 * A plain data class for an organization, with IsCarOwners and IsBedstandOwners flags. Program
 * sets both true and uses its Id as a car's Owner and a test type's Organization.
 */
using System;

namespace Model
{
    /// <summary>
    /// 组织
    /// </summary>
    public class Organization
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsCarOwners { get; set; }
        public bool IsBedstandOwners { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
