using Panda.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 统一接入
    /// </summary>
    public interface IUnifiedAccessService : IScopedAutoDIable
    {
        /// <summary>
        /// 物联设备概览
        /// </summary>
        /// <returns></returns>
        Task<IotDevices> GetIotDevieSum(int userId, bool userAccess);
        /// <summary>
        /// 平台服务器性能
        /// </summary>
        /// <returns></returns>
        PerformaceMonitor PerformanceMonitoring();
        /// <summary>
        /// 平台概览
        /// </summary>
        /// <returns></returns>
        Task<PlatformSum> GetPlatformSum();
        /// <summary>
        /// 最近任务
        /// </summary>
        /// <returns></returns>
        Task<List<VmsLog>> GetVmsList(int userID, bool userAccess);
        /// <summary>
        /// vms
        /// </summary>
        /// <returns></returns>
        Task<VmsDevices> GetVmsStatic(int userID, bool userAccess);
        /// <summary>
        /// 获取设备接收日志
        /// </summary>
        /// <returns></returns>
        Task<PagedList<DeviceReceiveLog>> GetDeviceReciveLog(string type, string subclass, DateTime? dateFrom, DateTime? dateTo, string name, int userID, bool userAccess, int pageIndex = 1, int pageSize = 20);

        /// <summary>
        /// 获取日志筛选
        /// </summary>
        /// <returns></returns>
        Task<List<LogSelect>> GetLogSelect();
    }
}
