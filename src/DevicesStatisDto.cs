using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Status row for a device. The [Column] attributes map each property to a Chinese column name.
    /// DeviceCode maps to the short-name column, and the device code itself is held in Code.
    /// </summary>
    public  class DevicesStatisDto
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        [Column("设备名称")]
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备简称
        /// </summary>
        [Column("设备简称")]
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        [Column("编码")]
        public string Code { get; set; }
        /// <summary>
        /// 父级编码
        /// </summary>
        [Column("父设备编码")]
        public string ParentCode { get; set; }
        /// <summary>
        /// 是否关注
        /// </summary>
        public int? attention { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        [Column("坐标位置")]
        public string Point { get; set; }

        /// <summary>
        /// 是否在线
        /// </summary>
        [Column("是否在线")]
        public int IsOnline { get; set; }
        /// <summary>
        /// 是否报警
        /// </summary>
        [Column("是否报警")]
        public int IsAlert { get; set; }
        /// <summary>
        /// 采集时间
        /// </summary>
        [Column("采集时间")]
        public DateTime? Time { get; set; }

    }
}
