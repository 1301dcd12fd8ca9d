using System;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Pressure statistics query. Its defaults are the gauge type "压力表", the sensor "进水压力",
    /// DateType "day" and CurrentTime set to the time the object is created.
    /// </summary>
    public class Q_PressureStatic
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; } = "压力表";
        /// <summary>
        /// 压力类型
        /// </summary>
        public string SensorName { get; set; } = "进水压力";
        /// <summary>
        /// 时间类型
        /// </summary>
        public string DateType { get; set; } = "day";
        /// <summary>
        /// 当前时刻
        /// </summary>
        public DateTime CurrentTime { get; set; } = DateTime.Now;
        /// <summary>
        /// [Required] on an int does not reject a missing value, which binds as 0.
        /// </summary>
        [Required]
        public int UserID { get; set; }
        public bool userAccess { get; set; }

        /// <summary>
        /// 设备状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// These are plain ints, so left out they are 0.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
