using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 传感器类型仓储
    /// </summary>
    public class ScadaSensorTypeRepository : IScadaSensorTypeRepository, IScopedAutoDIable
    {
        private const string SelectSql = "select *,备注 Comment,指标类型 Type from SCADA_SensorType";

        private readonly IDapperService _dapperService;

        public ScadaSensorTypeRepository(IDapperService dapperService)
        {
            _dapperService = dapperService;
        }

        /// <summary>
        /// The sensor types with the given names, for their decimal places.
        /// </summary>
        public async Task<IEnumerable<ScadaSensorType>> QuerySensorDecimalAsync(string[] sensorNames)
        {
            return await _dapperService.QueryAsync<ScadaSensorType>(SelectSql + " where Name in @sensorNames", new { sensorNames });
        }

        /// <summary>
        /// All sensor types, or the one with the id when it is given.
        /// </summary>
        public async Task<IEnumerable<ScadaSensorType>> QuerySensorTypeListAsync(int? id)
        {
            return await _dapperService.QueryAsync<ScadaSensorType>(SelectSql + " where @id is null or ID = @id order by ID", new { id });
        }
    }
}
