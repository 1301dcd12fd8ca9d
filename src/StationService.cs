/*
 * Hands a station lookup by code to the injected repository and returns its result unchanged. This
 * class adds no validation or caching of its own.
 */
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 台站服务类
    /// </summary>
    public class StationService:IStationService, IScopedAutoDIable, IAutoDIable
    {
        IStationRepository _stationRepository;
         public StationService(IStationRepository stationRepository)
        {
            _stationRepository = stationRepository;
        }
        public async Task<ScadaStation> GetStationByCode(string deviceCode)
        {
            return await _stationRepository.GetStationByCode(deviceCode);
        }
    }
}
