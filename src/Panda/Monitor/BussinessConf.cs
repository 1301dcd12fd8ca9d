/*
 * Describes a business configuration as a tree: each configuration holds devices, and each device
 * holds points.
 */
using System;
using System.Collections.Generic;

namespace Panda.Monitor
{
    /// <summary>
    /// 业务配置
    /// </summary>
    public class BussinessConf
    {
        public string BizName { get; set; }
        public string Product { get; set; }

        public List<BussinessDevice> Devices { get; set; } = new List<BussinessDevice>();
    }

    public class BussinessDevice
    {
        public int OID { get; set; }
        public string BizDeviceType { get; set; }
        public string DeviceType { get; set; }
        public string BizPoints { get; set; }
        public bool InUse { get; set; }

        /// <summary>
        /// Points begins with one default Point, not empty, so a new device already carries an
        /// entry with OID 0 and null strings, while Devices begins empty.
        /// </summary>
        public List<Point> Points { get; set; } = new List<Point> { new Point() };
    }

    public class Point
    {
        public int OID { get; set; }
        public string Type { get; set; }
        public string BizName { get; set; }
        public string PName { get; set; }
    }
}
