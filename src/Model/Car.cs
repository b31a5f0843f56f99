/*
 * A plain data class for a car. Program fills Owner, Testtype and Vehicletype with the Ids of
 * records it added first, and Status is a free string such as "idle".
 */
using System;

namespace Model
{
    /// <summary>
    /// 车辆
    /// </summary>
    public class Car
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public int Owner { get; set; }
        public int Testtype { get; set; }
        public int Vehicletype { get; set; }
        public string Status { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
