/*
 * Repository over DeviceGroupAccess records that adds one operation to create a group and link its
 * devices in a single call.
 */
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public interface IDeviceGroupAccessRepository : IBaseRepository<DeviceGroupAccess>
    {
        /// <summary>
        /// 创建分组&分组关联设备
        /// </summary>
        /// <returns></returns>
        Task GroupRelateDevices(DeviceAccessGroup info);
    }
}
