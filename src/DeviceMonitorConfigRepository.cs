/*
 * Gives DeviceMonitorConfig rows the generic read, insert, update and delete of BaseRepository on
 * the injected SqlSugar client, and adds nothing.
 */
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备监控模型配置仓储
    /// </summary>
    public class DeviceMonitorConfigRepository : BaseRepository<DeviceMonitorConfig>, IDeviceMonitorConfigRepository, IScopedAutoDIable
    {
        public DeviceMonitorConfigRepository(ISqlSugarClient db) : base(db)
        {
        }
    }
}
