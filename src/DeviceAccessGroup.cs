using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备管理组
    /// </summary>
    public class DeviceAccessGroup
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public List<string> DeviceTypes { get; set; }
        /// <summary>
        /// 分组ID
        /// </summary>
        public int GroupId { get; set; } = 0;
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserId { get; set; } = 0;
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 分组类型
        /// </summary>
        public string GroupType { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 分组描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 用户数量
        /// </summary>
        public int UserNum { get; set; }
        /// <summary>
        /// 设备数量
        /// </summary>
        public int DeviceNum { get; set; } 
        /// <summary>
        /// 分组Key
        /// </summary>
        public string GroupKey { get; set; }       
        /// <summary>
        /// 用户Id
        /// </summary>
        public List<string> UserIds { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public List<string> AddDeviceCodes { get; set; }
        /// <summary>
        /// 删除设备的编码
        /// </summary>
        public List<string> DelDeviceCodes { get; set; }
    }
}
