using System.Threading.Tasks;
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 站点仓储
    /// </summary>
    public class StationRepository : BaseRepository<ScadaStation>, IStationRepository, IScopedAutoDIable
    {
        private readonly IDapperService _dapperService;

        public StationRepository(ISqlSugarClient db, IDapperService dapperService) : base(db)
        {
            _dapperService = dapperService;
        }

        /// <summary>
        /// The station with the code, or null when there is none or it is deleted.
        /// </summary>
        public async Task<ScadaStation> GetStationByCode(string code)
        {
            var sql = @"select *,坐标位置 PointAddress,是否删除 IsDelete,录入时间 InputTime,采集频度 CollectRate,在线判断方式 Online,
                               采集类型 CollectType,MQTT服务地址 MQTTAddress
                        from SCADA_Station where Code = @code and isnull(是否删除,0) = 0";
            return await _dapperService.QueryFirstOrDefaultAsync<ScadaStation>(sql, new { code });
        }
    }
}
