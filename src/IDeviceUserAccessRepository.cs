using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Repository for device-user access rows. The rows written here decide what the userAccess
    /// flag filters in the service queries.
    /// </summary>
    public interface IDeviceUserAccessRepository : IBaseRepository<DeviceUserAccess>, IScopedAutoDIable
    {
        /// <summary>
        /// 用户关联设备 格式化
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task UserRelateDevices(DeviceAccessGroup  info);

        /// <summary>
        /// 设备关联用户 `格式化
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task DeviceRelateUsers(DeviceAccessGroup info);

    }
}
