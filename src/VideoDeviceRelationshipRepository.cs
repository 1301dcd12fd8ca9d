/*
 * Keeps camera-to-device bindings in 安防_视频设备挂接表 using raw SQL through the Dapper service. Saving
 * compares a device's live VMSIDs with the requested ones and sends all deletions and inserts as
 * one transactional batch. The other methods each update a single row by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频设备关系仓储（安防_视频设备挂接表）. Removed bindings are marked 是否删除 = 1, as the readers
    /// of the table filter on 是否删除 = 0.
    /// </summary>
    public class VideoDeviceRelationshipRepository : BaseRepository<VideoDeviceRelationshipEntity>, IVideoDeviceRelationshipRepository, IScopedAutoDIable
    {
        private readonly IDapperService _dapperService;

        public VideoDeviceRelationshipRepository(ISqlSugarClient db, IDapperService dapperService) : base(db)
        {
            _dapperService = dapperService;
        }

        /// <summary>
        /// Makes the cameras bound to the device the checked ones: bindings no longer checked are
        /// removed, newly checked cameras are bound.
        /// </summary>
        public async Task SaveDeviceVideoRelationship(SaveDeviceVideoRelationshipParam param)
        {
            var bound = (await _dapperService.QueryAsync<string>("select VMSID from 安防_视频设备挂接表 where 设备编码 = @DeviceCode and isnull(是否删除,0) = 0",
                new { param.DeviceCode })).ToList();
            // A null list counts as empty, so every live binding is removed. Duplicates are
            // dropped so that a camera is not inserted twice.
            var channelIds = (param.BindChannelIDs ?? new List<string>()).Distinct().ToList();
            // Example: if bound is {A,B} and requested is {B,C}, then removed is {A} and the loop
            // below inserts only C.
            var removed = bound.Except(channelIds).ToArray();
            // Leaving sql empty when nothing is removed lets the final check skip the call
            // entirely.
            var sql = removed.Length > 0 ? "update 安防_视频设备挂接表 set 是否删除 = 1 where 设备编码 = @DeviceCode and isnull(是否删除,0) = 0 and VMSID in @removed;" : "";
            var parameters = new Dictionary<string, object>
            {
                ["DeviceCode"] = param.DeviceCode,
                ["DeviceType"] = param.DeviceType,
                ["removed"] = removed,
                ["now"] = DateTime.Now
            };
            // Each insert gets its own numbered parameter names (id0, vms0, id1, …), so all rows
            // can share one parameter dictionary and one batch.
            var index = 0;
            foreach (var vmsId in channelIds.Except(bound))
            {
                var id = "id" + index;
                var vms = "vms" + index++;
                // The ID is a fresh GUID written as 32 hex digits without hyphens.
                parameters[id] = Guid.NewGuid().ToString("N");
                parameters[vms] = vmsId;
                sql += $" insert into 安防_视频设备挂接表 (ID,设备类型,设备编码,VMSID,录入时间,是否删除) values (@{id},@DeviceType,@DeviceCode,@{vms},@now,0);";
            }
            // When the requested set equals the live set, no SQL is sent.
            if (sql != "")
            {
                await _dapperService.ExecuteTransactionAsync(sql, parameters);
            }
        }

        /// <summary>
        /// Sets the door-access code of a binding.
        /// </summary>
        public async Task SaveDeviceVideoMenJin(SaveDeviceVideoMenJinParam param)
        {
            await _dapperService.ExecuteAsync("update 安防_视频设备挂接表 set 门禁编码 = @MenJinCode where ID = @ID", new { param.MenJinCode, param.ID });
        }

        /// <summary>
        /// Removes a binding.
        /// </summary>
        public async Task DeleteDeviceVideoRelationship(string id)
        {
            await _dapperService.ExecuteAsync("update 安防_视频设备挂接表 set 是否删除 = 1 where ID = @id", new { id });
        }
    }
}
