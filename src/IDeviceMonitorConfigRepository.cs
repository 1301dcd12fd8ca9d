using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备监控模型配置仓储
    /// </summary>
    public interface IDeviceMonitorConfigRepository : IBaseRepository<DeviceMonitorConfig>, IScopedAutoDIable
    {
    }
}
