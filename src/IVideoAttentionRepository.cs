using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频关注仓储
    /// </summary>
    public interface IVideoAttentionRepository : IBaseRepository<VideoAttentionEntity>, IScopedAutoDIable
    {
    }
}
