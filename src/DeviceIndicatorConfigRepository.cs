/*
 * Exposes device indicator configs through BaseRepository over the given SqlSugar client, adding
 * nothing beyond its constructor.
 */
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备指标配置仓储
    /// </summary>
    public class DeviceIndicatorConfigRepository : BaseRepository<DeviceIndicatorConfig>, IDeviceIndicatorConfigRepository, IScopedAutoDIable
    {
        public DeviceIndicatorConfigRepository(ISqlSugarClient db) : base(db)
        {
        }
    }
}
