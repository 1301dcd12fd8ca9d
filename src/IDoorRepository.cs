/*
 * Repository contract for door entities: save one or many, delete by code, and bind or unbind
 * doors and devices.
 */
using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public interface IDoorRepository : IBaseRepository<DoorEntity>, IScopedAutoDIable
    {

        Task SaveDoorInfoAsync(DoorEntity param);

        Task MultiSaveDoorInfoAsync(List<DoorEntity> param);

        Task DeleteDoorByCodeAsync(string code);

        /// <summary>
        /// Binding and unbinding take the same BandDoorDeviceParam type.
        /// </summary>
        Task BandDoorDevice(BandDoorDeviceParam param);

        Task DeleteDeviceDoorBand(BandDoorDeviceParam param);
    }
}
