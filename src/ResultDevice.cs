using System.Collections.Generic;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Real-time device page with the list indicators configured for the device types on it.
    /// </summary>
    public class ResultDevice
    {
        /// <summary>
        /// 设备类型的列表指标
        /// </summary>
        public List<DeviceTarget> deviceTargets { get; set; }
        /// <summary>
        /// 设备分页列表
        /// </summary>
        public PagedList<DeviceInfo> pagedList { get; set; }
    }
}
