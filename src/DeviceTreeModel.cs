using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Device-type group of the device tree (DeviceService.DeviceTree): the type, its group and
    /// ledger table, and the devices of the type with their children.
    /// </summary>
    public class DeviceTreeModel
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 台账表名
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// 设备列表
        /// </summary>
        public List<DeviceListModel> DeviceList { get; set; } = new List<DeviceListModel>();
    }
}
