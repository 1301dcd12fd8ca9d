/*
 * Repository of StationAttention records; all of its data access comes from BaseRepository over
 * the scoped SqlSugar client.
 */
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备关注仓储
    /// </summary>
    public class StationAttentionRepository : BaseRepository<StationAttention>, IStationAttentionRepository, IScopedAutoDIable
    {
        public StationAttentionRepository(ISqlSugarClient db) : base(db)
        {
        }
    }
}
