using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
	/// <summary>
	/// Device with its configuration and live data. Child builds the tree of sub-devices such as
	/// pumps and valves.
	/// </summary>
	public class DeviceInfo
	{
		/// <summary>
		/// DataList and Child are created here so the tree can be filled and walked without null
		/// checks. Info-style fields are left null.
		/// </summary>
		public DeviceInfo()
		{
			// Must be non-null before data items are appended.
			DataList = new List<NData>();
			Child = new List<DeviceInfo>();
			realValueDic = new Dictionary<string, object>();
		}
		#region 设备参数属性
		/// <summary>
		/// 地址方案名称
		/// </summary>
		public string AName { get; set; }
		/// <summary>
		/// 地址方案版本id
		/// </summary>
		public int VersionID { get; set; }
		/// <summary>
		/// 版本名称
		/// </summary>
		public string VersionName { get; set; }
		/// <summary>
		/// 方案名称
		/// </summary>
		public string SchemeName { get; set; }
		/// <summary>
		/// 泵个数
		/// </summary>
		public int PumpNum { get; set; }
		/// <summary>
		/// 顺序
		/// </summary>
		public int Order { get; set; }

		/// <summary>
		/// 供水类型
		/// </summary>
		public string WaterSupplyType { get; set; }

		/// <summary>
		/// 接管类型
		/// </summary>
		public string TakeOver { get; set; }

		/// <summary>
		/// 水箱个数
		/// </summary>
		public int TankNum { get; set; }
        #endregion
        /// <summary>
        /// 设备编号
        /// </summary>
        public int StaID { get; set; }
		/// <summary>
		/// 设备编码
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// GUID
		/// </summary>
		public string Guid { get; set; }
		/// <summary>
		/// 上级设备编码
		/// </summary>
		public string PCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备简称
        /// </summary>
        public string SName { get; set; }
        /// <summary>
        /// 在线状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        ///  是否是设备离线告警 如果是true 才显示
        /// </summary>
        public bool IsAlarmOffLine { get; set; }

        /// <summary>
        /// 经纬度
        /// </summary>
        public string Coordinate { get; set; }
        /// <summary>
        /// 所在位置
        /// </summary>
        public string Position { get; set; }
        /// <summary>
        /// 绑定图片
        /// </summary>
        public string Picture { get; set; }
        /// <summary>
        /// 仪表盘
        /// </summary>
        public string Panel { get; set; }
        /// <summary>
        /// 指标数据集合
        /// </summary>
        public List<NData> DataList { get; set; }

        /// <summary>
        /// 压力值
        /// </summary>
        public string PT { get; set; }
        /// <summary>
        /// 下级设备信息（泵、阀等）集合
        /// </summary>
        public List<DeviceInfo> Child { get; set; }
        /// <summary>
        /// 是否收藏
        /// </summary>
        public bool IsFocus { get; set; }
        /// <summary>
        /// GIS编码
        /// </summary>
        public string GISCode { get; set; }
        /// <summary>
        /// 第三方编码
        /// </summary>
        public string ExCode { get; set; }
        /// <summary>
        /// 视频缩略图
        /// </summary>
        public string Video { get; set; }
        /// <summary>
        /// 台账属性（JSON）
        /// </summary>
        public string Properties { get; set; }
        /// <summary>
        /// 实时数据，按实时表列名
        /// </summary>
        public Dictionary<string, object> realValueDic { get; set; }
	}




	/// <summary>
	/// Live data item that also carries the code of the device it belongs to, for flat lists that
	/// mix several devices.
	/// </summary>
	public class DataInfo : NData
	{
		public string code { get; set; }
	}
}
