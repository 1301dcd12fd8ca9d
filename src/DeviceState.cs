using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore
{
	/// <summary>
	/// 设备状态
	/// </summary>
	public class DeviceState
	{
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Device type code, used to group states.
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 存储额外字段
        /// </summary>
        public Dictionary<string, string> Info { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备简称
        /// </summary>
        public string SName { get; set; }
        /// <summary>
        /// 是否在线 ，0：在线 1：离线  2：故障报警 3：阈值报警
        /// </summary>
        public string IsOnline { get; set; }
        /// <summary>
        /// 监测时间 Online
        /// </summary>
        public string OnlineTime { get; set; }
        /// <summary>
        /// 设备GIS编号
        /// </summary>
        public string GISCode { get; set; }
        /// <summary>
        /// 设备GIS名称
        /// </summary>
        public string ExCode { get; set; }
		/// <summary>
		/// 经纬度
		/// </summary>
		public string Coordinate { get; set; }
		/// <summary>
		/// 所在位置
		/// </summary>
		public string Position { get; set; }
		/// <summary>
		/// 发生时间
		/// </summary>
		public DateTime? HappenTime { get; set; }
		/// <summary>
		/// 更新时间
		/// </summary>
		public DateTime? UpdateTime { get; set; }
		/// <summary>
		/// 入库时间
		/// </summary>
		public DateTime? EntryTime { get; set; }
	}

	/// <summary>
	/// 设备控制
	/// </summary>
	public class DeviceControlInfo
	{
      
        /// <summary>
        /// 设备名称
        /// </summary>
        public string EquipmentName { get; set; } = "";
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; } = "";
        /// <summary>
        /// 下级设备
        /// </summary>
        public List<DeviceControlInfo> ChildList { get; set; } = new List<DeviceControlInfo>();
        /// <summary>
        /// 控制指标
        /// </summary>
        public List<ControlList> ControlList { get; set; } = new List<ControlList>();

    }

    /// <summary>
    /// 控制指标
    /// </summary>
    public class ControlList
    {
        /// <summary>
        /// 指标ID
        /// </summary>
        public string PointAddressID { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string Name { get; set; }
    }
}
