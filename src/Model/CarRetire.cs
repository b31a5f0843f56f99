/*
 * Carries a car number plus who retires it and when.
 */
using System;

namespace Model
{
    /// <summary>
    /// 车辆退役
    /// </summary>
    public class CarRetire
    {
        public int Car { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
