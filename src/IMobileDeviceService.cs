using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Device service for the mobile client, covering indicators, status totals and alarm totals.
    /// </summary>
    public interface IMobileDeviceService : IScopedAutoDIable
    {
        /// <summary>
        /// 实时指标设备
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<IndicatorDevice>> RealIndicatorDevice(Q_RealIndicator query);

        /// <summary>
        /// 设备状态统计
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<DeviceTotal> DeviceStatusStatics(IndicatorStatusStatic search);

        /// <summary>
        /// 报警统计
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<AlarmStatic>> GetAlarmStatic(Q_AlarmStatic query);
    }
}
