/*
 * Repository of VideoAttentionEntity that adds no members of its own and passes the injected
 * SqlSugar client to BaseRepository.
 */
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频关注仓储
    /// </summary>
    public class VideoAttentionRepository : BaseRepository<VideoAttentionEntity>, IVideoAttentionRepository, IScopedAutoDIable
    {
        public VideoAttentionRepository(ISqlSugarClient db) : base(db)
        {
        }
    }
}
