using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备指标配置仓储
    /// </summary>
    public interface IDeviceIndicatorConfigRepository : IBaseRepository<DeviceIndicatorConfig>, IScopedAutoDIable
    {
    }
}
