using System;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 指定机构关联设备类型数量模型
    /// </summary>
    public class DeviceTypeNum
    {
        /// <summary>
        /// Checked is described as the number already linked, out of Total.
        /// </summary>
        public string Type { get; set; }
        public int TypeID { get; set; }
        /// <summary>
        /// 关系关系设备类型总数量
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// 已关联设备类型总数量
        /// </summary>
        public int Checked { get; set; }
    }

}
