/*
 * Carries a car number plus who restores it and when.
 */
using System;

namespace Model
{
    /// <summary>
    /// 车辆还原
    /// </summary>
    public class CarRestore
    {
        public int Car { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
