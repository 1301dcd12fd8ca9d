using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;
namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Paged group-device list together with the device types it covers.
    /// </summary>
    public class GroupDeviceInfoAll
    {
        /// <summary>
        /// 设备类别
        /// </summary>
        public IEnumerable<string> DeviceTypes { get; set; }
        public PagedList<GroupDeviceInfo> Pages { get; set; }
    }

    /// <summary>
    /// Device that may belong to a group. Checked marks whether it is already linked to the group.
    /// </summary>
    public class GroupDeviceInfo
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [Column("编码")]
        public string Code { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备简称
        /// </summary>
        public string ShortName { get; set; }
        /// <summary>
        /// 父级设备编码
        /// </summary>
        public string PCode { get; set; }
        /// <summary>
        /// 父级设备名称
        /// </summary>
        public string PName { get; set; }
        /// <summary>
        /// 父级设备简称
        /// </summary>
        public string PShortName { get; set; }
        /// <summary>
        /// 是否已勾选
        /// </summary>
        public bool Checked { get; set; }
    }
}
