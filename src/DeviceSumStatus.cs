/*
 * Aggregates device counts by status (normal, offline, alarm, focused, total) with the list of
 * per-device status rows. The counts are plain integers set by whoever fills the object; nothing
 * here keeps Sum equal to the other counters. Focus carries the lowercase data member name focus,
 * unlike the other counters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceSumStatus 
    {
        /// <summary>
        /// Zeroes each counter and creates an empty Data list, so callers can add rows and
        /// increment counts without a null check.
        /// </summary>
        public DeviceSumStatus()
        {
            this.Normal = 0;
            this.Focus = 0;
            this.Offline = 0;
            this.Alarm = 0;
            this.Sum = 0;
            this.Data = new List<DeviceStatusData>();
        }
        /// <summary>
        /// 正常设备总数
        /// </summary>
        [DataMember(Name = "Normal"), Description("正常设备总数")]
        public int Normal { get; set; }
        /// <summary>
        /// 离线设备总数
        /// </summary>
        [DataMember(Name = "Offline"), Description("离线设备总数")]
        public int Offline { get; set; }

        /// <summary>
        /// 报警设备总数
        /// </summary>
        [DataMember(Name = "Alarm"), Description("报警设备总数")]
        public int Alarm { get; set; }
        /// <summary>
        /// 关注设备总数
        /// </summary>
        [DataMember(Name = "focus"), Description("关注设备总数")]
        public int Focus { get; set; }
        /// <summary>
        /// 设备总数
        /// </summary>
        [DataMember(Name = "Sum"), Description("设备总数")]
        public int Sum { get; set; }
        /// <summary>
        /// 设备数据信息
        /// </summary>
        [DataMember(Name = "Data"), Description(" 设备数据集")]
        public List<DeviceStatusData> Data { get; set; } 
    }
}
