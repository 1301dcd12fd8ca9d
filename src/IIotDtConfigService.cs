using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Service for device type configuration.
    /// </summary>
    public interface IIotDtConfigService : IScopedAutoDIable
    {
        /// <summary>
        /// 获取设备类型
        /// </summary>
        /// <param name="query"></param>
        /// <param name="isTree"></param>
        /// <param name="userId"></param>
        /// <param name="userAccess"></param>
        /// <param name="IsShowCount"></param>
        /// <param name="IsDeviceLegend"></param>
        /// <returns></returns>
        Task<List<DeviceType>> GetDeviceTypes(string query, bool isTree, int userId, bool userAccess, bool IsShowCount, bool IsDeviceLegend);
    }
}
