using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备统计
    /// </summary>
    public class DeviceOnLineStat
    {
        /// <summary>
        /// 设备总数
        /// </summary>
        public int? count { get; set; }
        /// <summary>
        /// 在线率
        /// </summary>
        public double? onlineRate { get; set; }
        /// <summary>
        /// 不同设备类型在线统计
        /// </summary>
        public List<DonlineData> data { get; set; } = new List<DonlineData>();


    }

    /// <summary>
    /// 分类在线统计
    /// </summary>
    public class DonlineData
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public string Count { get; set; }
        /// <summary>
        /// 在线数
        /// </summary>
        public string OnLine { get; set; }
    }
}
