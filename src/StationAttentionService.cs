/*
 * Adds and removes a user's attention record for a station identified by device code. Both methods
 * first resolve the code to a station through the station service, then look up the user and
 * station pair in the repository. They throw a plain Exception when the station is missing, or
 * when the pair's presence contradicts the request.
 */
using Panda.Common;
using Panda.Monitor.ApplicationCore.DTO;
using Panda.Monitor.ApplicationCore.PandaInterface;
using System;
using System.Threading.Tasks;
namespace Panda.Monitor.ApplicationCore
{
    public class StationAttentionService : IStationAttentionService, IScopedAutoDIable, IAutoDIable
    {
        private IStationAttentionRepository _stationAttentionRepository;
        private IStationService _stationService;

        public StationAttentionService(IStationAttentionRepository stationAttentionRepository, IStationService stationService)
        {
            _stationAttentionRepository = stationAttentionRepository;
            _stationService = stationService;
        }

        public async Task<bool> AddAttention(int userId, string deviceCode)
        {
            var station = await _stationService.GetStationByCode(deviceCode);

            if (station == null)
                throw new Exception("未查询到设备编码为" + deviceCode + "的设备！");

            // An existing pair throws here, which stops this method from inserting a second row
            // for the same user and station.
            var attention = await _stationAttentionRepository.GetModelAsync(a => a.UserId == userId && a.StationId == station.Id);
            if (attention != null)
                throw new Exception(string.Format("用户{0}已关注设备{1}", userId, deviceCode));

            attention = new StationAttention { UserId = userId, StationId = station.Id };

            // The result is read from the returned count, so 1 gives true and 0 gives false.
            return await _stationAttentionRepository.InsertAsync(attention) > 0;
        }

        public async Task<bool> CancelAttention(int userId, string deviceCode)
        {
            var station = await _stationService.GetStationByCode(deviceCode);

            if (station == null)
                throw new Exception("未查询到设备编码为" + deviceCode + "的设备！");

            var attention = await _stationAttentionRepository.GetModelAsync(a => a.UserId == userId && a.StationId == station.Id);
            if (attention == null)
                throw new Exception(string.Format("用户{0}未关注设备{1}", userId, deviceCode));

            // Deletes the entity just fetched, and a returned count of zero yields false rather
            // than an exception.
            return _stationAttentionRepository.Delete(attention) > 0;
        }
    }
}
