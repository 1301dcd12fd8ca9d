/*
 * Holds one source device's record: identifying and descriptive values as strings, and pump depth,
 * service years, depth, lower limit and input time as nullable values that stay null when not set.
 */
using System;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 源设备
    /// </summary>
    public class SourceDeviceInfoModel
    {
        public string DeviceName { get; set; }

        public string DeviceCode { get; set; }

        public string Position { get; set; }

        public string Factory { get; set; }

        public string DeviceType { get; set; }

        /// <summary>
        /// Price, Power and Lift are held as text, so no numeric check applies to them here.
        /// </summary>
        public string Price { get; set; }

        public string Power { get; set; }

        public string Lift { get; set; }

      


        public Nullable<double> PumpDepth { get; set; }
    
        public Nullable<System.DateTime> InputTime { get; set; }
     
        public Nullable<double> UseYear { get; set; }
        public Nullable<double> Depth { get; set; }
       
        public Nullable<double> LowerLimit { get; set; }
    }
}
