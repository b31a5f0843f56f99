/*
 * A plain data class for a vehicle type with two int counters, InstanceCount and RunningTotal.
 * Program sets neither, so they stay 0 in the vehicle type it adds.
 */
using System;

namespace Model
{
    /// <summary>
    /// 车型
    /// </summary>
    public class Vehicletype
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public int InstanceCount { get; set; }
        public int RunningTotal { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
