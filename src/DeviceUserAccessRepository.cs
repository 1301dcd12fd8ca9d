using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备用户关系仓储（配置_设备用户关系表）
    /// </summary>
    public class DeviceUserAccessRepository : BaseRepository<DeviceUserAccess>, IDeviceUserAccessRepository, IScopedAutoDIable
    {
        private readonly IDapperService _dapperService;

        public DeviceUserAccessRepository(ISqlSugarClient db, IDapperService dapperService) : base(db)
        {
            _dapperService = dapperService;
        }

        /// <summary>
        /// Adds the devices of AddDeviceCodes to the user and removes those of DelDeviceCodes.
        /// </summary>
        public async Task UserRelateDevices(DeviceAccessGroup info)
        {
            await DeviceGroupAccessRepository.RelateDevices(_dapperService, "配置_设备用户关系表", "用户ID", info.UserId, info);
        }

        /// <summary>
        /// Makes the users of UserIds the ones related to the device DeviceCode.
        /// </summary>
        public async Task DeviceRelateUsers(DeviceAccessGroup info)
        {
            var sql = "delete from 配置_设备用户关系表 where 设备编码 = @code;";
            var parameters = new Dictionary<string, object> { ["code"] = info.DeviceCode };
            var index = 0;
            foreach (var userId in info.UserIds.Where(x => !string.IsNullOrWhiteSpace(x)).Select(int.Parse).Distinct())
            {
                var name = "user" + index++;
                parameters[name] = userId;
                sql += $" insert into 配置_设备用户关系表 (设备编码,用户ID) values (@code,@{name});";
            }
            await _dapperService.ExecuteTransactionAsync(sql, parameters);
        }
    }
}
