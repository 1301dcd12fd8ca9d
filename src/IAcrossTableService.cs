/*
 * Service contract for two operations: per-status device counts for a query, and an export of an
 * account's real-time device details, returned as a string. Like the other service interfaces, it
 * extends IScopedAutoDIable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public interface IAcrossTableService : IScopedAutoDIable
    {
        /// <summary>
        /// 设备数量状态分析
        /// </summary>
        /// <returns></returns>
        Task<List<DeviceSumStatus>> DevicesStatisAnalysis(Q_DevicesStatisAnalysis query);


        /// <summary>
        /// 账户导出设备实时详细信息(台账、实时、状态、视频、指标信息)
        /// </summary>
        /// <param name="paramData"></param>
        /// <returns></returns>
        Task<string> ExportDeviceRealInfo(AccountFieldParamData paramData);
    }
}
