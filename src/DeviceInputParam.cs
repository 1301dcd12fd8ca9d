using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Batch device registration request. OperType defaults to "add", and OperWay defaults to the
    /// platform entry method.
    /// </summary>
    public class DeviceParam
    {
        /// <summary>
        /// The account the batch is registered under.
        /// </summary>
        [Required]
        public string AccountName { get; set; }
        
        /// <summary>
        /// At least the list itself is required. Each Device then carries its own Required fields.
        /// </summary>
        [Required]
        public List<Device> DeviceList { get; set; }
        /// <summary>
        /// 操作方式，默认添加
        /// </summary>
        public string OperType { get; set; } = "add";
        /// <summary>
        /// 录入方式,默认为平台录入
        /// </summary>
        public string OperWay { get; set; } = "平台录入";
    }
    /// <summary>
    /// 物联网推送设备信息模型
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Record key. It is 0 for a device not yet stored.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 项目编码
        /// </summary>
        [Description("项目编码")]
        public string SiteCode { get; set; }
        /// <summary>
        /// Guid
        /// </summary>
        [Description("Guid")]
        public string Guid { get; set; }
        /// <summary>
        /// SN
        /// </summary>
        [Description("SN")]
        public string SN { get; set; }
        /// <summary>
        /// 设备分类（设备型号）
        /// </summary>
        [Description("设备分类 or 设备型号")]
        public string DeviceModel { get; set; }
        /// <summary>
        /// 设备编码, 为空手动生成
        /// </summary>
        [Description("设备编码")]
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        [Required]
        [Description("设备名称")]
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        [Required]
        [Description("设备类型")]
        public string DeviceType { get; set; }
        /// <summary>
        /// 地址方案名称用于表格
        /// </summary>
        [Required]
        [Description("地址方案名称")]
        public string AddrSchemeName { get; set; }
        /// <summary>
        /// 采集协议
        /// </summary>
        [Description("采集协议")]
        public string ReadMode { get; set; }
        /// <summary>
        /// 录入人ID
        /// </summary>
        [Required]
        [Description("录入人ID")]
        public string UserID { get; set; }
        /// <summary>
        /// 录入人姓名
        /// </summary>
        [Required]
        [Description("录入人")]
        public string UserName { get; set; }
        /// <summary>
        /// 设备接入状态
        /// </summary>
        [Description("设备接入状态")]
        public string DeviceAccessStatus { get; set; }
        /// <summary>
        /// 绑定图片
        /// </summary>
        [Description("图片")]
        public string Picture { get; set; }
        /// <summary>
        /// 物联返回信息，用于反馈
        /// </summary>
        [Description("物联返回信息")]
        public string IOTContent { get; set; }
		/// <summary>
		/// The Description attribute applies to OPCDeviceName despite the blank line between them.
		/// </summary>
		[Description("OPC下位机通道名称")]

		public string OPCDeviceName { get; set; }

		/// <summary>
		/// Further fields for the OPC and RRU plugin access modes.
		/// </summary>
		public string OPCServerName { get; set; }

		public string RRUPluginName { get; set; }

		public int RRUPort { get; set; }
		/// <summary>
		/// Device serial as sent by the access channel.
		/// </summary>
		public string DevSN { get; set; }
		/// <summary>
		/// 父设备编码
		/// </summary>
		[Description("父设备编码")]
		public string ParentCode { get; set; }
		/// <summary>
		/// 自定义字段，用于自定义返回信息
		/// </summary>
		[Description("自定义字段")]
		public List<Dictionary<string,object>> CustomizedFields { get; set; } = new List<Dictionary<string, object>>();
		/// <summary>
    /// 传给物联的自定义字段
    /// </summary>
    [Description("传给物联的自定义字段")]
		public string CustomerDict { get; set; }
        /// <summary>
        /// 数据源
        /// </summary>
        [Description("数据源")]
        public string DataSource { get; set; }
		/// <summary>
		/// 离线判断方式
		/// </summary>
		[Description("离线判断方式")]
        public int OfflineMethod { get; set; }
		/// <summary>
		/// 离线时长
		/// </summary>
		[Description("离线时长")]
		public float OfflineTime { get; set; }
		/// <summary>
		/// Online mode selector, kept next to OfflineMethod and OfflineTime.
		/// </summary>
		public int OnlineMode { get; set; }
		
	}
}
