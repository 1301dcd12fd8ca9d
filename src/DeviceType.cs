using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public class DeviceType
    {
        /// <summary>
        /// 类型名称
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 上级类型名称
        /// </summary>
        public string PTypeName { get; set; }
        /// <summary>
        /// 上级
        /// </summary>
        public string Parent { get; set; }
        /// <summary>
        /// 是否叶子节点
        /// </summary>
        public bool IsLeaf { get; set; }
        /// <summary>
        /// 设备图例
        /// </summary>
        public string DeviceLegend { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 下级类型
        /// </summary>
        public List<DeviceType> Children { get; set; } = new List<DeviceType>();
    }
}
