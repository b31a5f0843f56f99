/*
 * A plain data class for a test type. Program sets Organization to the Id of the organization it
 * added first, and gives a Nickname and the IsListable flag.
 */
using System;

namespace Model
{
    /// <summary>
    /// 试验类型
    /// </summary>
    public class Testtype
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public bool IsListable { get; set; }
        public int Organization { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
