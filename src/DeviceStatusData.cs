/*
 * Holds one device's status row for output, each property carrying a data member name and a
 * description through attributes; Focus is given the data member name Attention rather than its
 * own name.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceStatusData
    {
        /// <summary>
        /// Sets every string to empty and Focus to false, so a row whose fields are never filled
        /// holds empty text instead of null.
        /// </summary>
        public DeviceStatusData()
        {
            this.Code = "";// 设备编码
            this.Name = "";// 设备名称
            this.ShortName = "";// 设备简称
            this.Status = "";// 设备状态
            this.Focus = false;// 设备是否被关注
            this.Position = "";// 坐标位置
            // The collection time is kept as text, not as a DateTime, so its format is whatever
            // the filler writes.
            this.time = "";//采集时间

        }
        /// <summary>
        /// 设备编码
        /// </summary>
        [DataMember(Name = "Code"), Description(" 设备编码")]
        public string Code { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        [DataMember(Name = "Name"), Description(" 设备名称")]
        public string Name { get; set; }
        /// <summary>
        /// 设备简称
        /// </summary>
        [DataMember(Name = "ShortName"), Description(" 设备简称")]
        public string ShortName { get; set; }
        /// <summary>
        /// 设备状态
        /// </summary>
        [DataMember(Name = "Status"), Description(" 设备状态")]
        public string Status { get; set; }
        /// <summary>
        /// 设备是否被关注
        /// </summary>
        [DataMember(Name = "Attention"), Description(" 设备是否被关注")]
        public bool Focus { get; set; }
        /// <summary>
        /// 坐标位置
        /// </summary>
        [DataMember(Name = "Position"), Description(" 坐标位置")]
        public string Position { get; set; }
        /// <summary>
        /// 采集时间
        /// </summary>
        [DataMember(Name = "time"), Description("采集时间")]
        public string time { get; set; }
    }
}
