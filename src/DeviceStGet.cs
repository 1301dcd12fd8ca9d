using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Device group by type and area. TableName is the table the group's data is read from.
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Source table of this group.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 设备列表
        /// </summary>
        public List<DevicesList> DeviceList { get; set; } = new List<DevicesList>();
    }

    /// <summary>
    /// Device entry in a group. FatherCode links it to its parent.
    /// </summary>
    public class DevicesList
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 父位置编码
        /// </summary>
        public string FatherCode { get; set; }
        /// <summary>
        /// 经纬度
        /// </summary>
        public string Coordinate { get; set; }
    }
}
