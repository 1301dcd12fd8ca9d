using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备列表模型
    /// </summary>
    public class DeviceListModel
    {
        /// <summary>
        /// children starts as an empty list, so leaf devices serialize as [] and not null.
        /// </summary>
        public DeviceListModel()
        {
            children = new List<DeviceListModel>();
        }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; } 
        /// <summary>
        /// 设备简称
        /// </summary>
        public string ShortName { get; set; } 
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; } 
        /// <summary>
        /// 父级设备编码
        /// </summary>
        public string FatherCode { get; set; } 
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; } 
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceClass { get; set; } 
        /// <summary>
        /// 设备更新时间（与页头更新时间保持一致，取毫秒级时间）
        /// </summary>
        public string EntryTime { get; set; } 
        /// <summary>
        /// 设备分类
        /// </summary>
        public string DeviceGroup { get; set; } 
        /// <summary>
        /// 地址方案主键
        /// </summary>
        public int PointAddressID { get; set; } 
        /// <summary>
        /// 站点id
        /// </summary>
        public string StationID { get; set; } 
        /// <summary>
        /// 父设备类型
        /// </summary>
        public string PDeviceType { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 台账表名
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// 层级
        /// </summary>
        public int? mlevel { get; set; }
        /// <summary>
        /// 父设备名称
        /// </summary>
        public string PDeviceName { get; set; }
        /// <summary>
        /// 父设备简称
        /// </summary>
        public string PShortName { get; set; }
        /// <summary>
        /// 子集
        /// </summary>
       public List<DeviceListModel> children {get;set;} 

    }
}
