using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备关注仓储
    /// </summary>
    public interface IStationAttentionRepository : IBaseRepository<StationAttention>, IScopedAutoDIable
    {
    }
}
