/*
 * Leakage analysis contract: one total rate for a device type and date range, and a paged
 * per-device breakdown.
 */
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Both methods take the same filters, user-access flag and two flow names; only the per-device
    /// call adds sort fields, page index and page size.
    /// </summary>
    public interface ILeakageService : IScopedAutoDIable
    {
        /// <summary>
        /// 总漏损率
        /// </summary>
        /// <returns></returns>
        Task<TotalLeakage> GetTotalLeakageRate(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string queryInfo, string totalFlowName, string instanceFlowName);

        /// <summary>
        /// 设备漏损分析
        /// </summary>
        /// <returns></returns>
        Task<PagedList<LeakageData>> GetDeviceLeakageAnalysis(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string queryInfo, string sortFields, int pageIndex, int pageSize, string totalFlowName, string instanceFlowName);
    }
}
