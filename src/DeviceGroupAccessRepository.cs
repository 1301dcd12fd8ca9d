using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备分组关系仓储（配置_设备分组关系表）
    /// </summary>
    public class DeviceGroupAccessRepository : BaseRepository<DeviceGroupAccess>, IDeviceGroupAccessRepository, IScopedAutoDIable
    {
        private readonly IDapperService _dapperService;

        public DeviceGroupAccessRepository(ISqlSugarClient db, IDapperService dapperService) : base(db)
        {
            _dapperService = dapperService;
        }

        /// <summary>
        /// Creates the group when it has no ID yet (a device group: 类型 3, 级别 1, visible to all),
        /// then adds the devices of AddDeviceCodes to it and removes those of DelDeviceCodes.
        /// </summary>
        public async Task GroupRelateDevices(DeviceAccessGroup info)
        {
            if (info.GroupId <= 0)
            {
                info.GroupId = await _dapperService.ExecuteScalarAsync<int>("insert into FLOW_GROUPS (名称,描述,类型,级别,VISIBLE) values (@Name,@Description,3,1,'all'); select @@identity",
                    new { info.Name, info.Description });
            }
            var bound = await _dapperService.QueryAsync<string>("select 设备编码 from 配置_设备分组关系表 where 机构ID = @GroupId", new { info.GroupId });
            var sql = "";
            var parameters = new Dictionary<string, object> { ["owner"] = info.GroupId };
            if (info.DelDeviceCodes != null && info.DelDeviceCodes.Any())
            {
                parameters["removed"] = info.DelDeviceCodes.ToArray();
                sql += "delete from 配置_设备分组关系表 where 机构ID = @owner and 设备编码 in @removed;";
            }
            var index = 0;
            foreach (var code in (info.AddDeviceCodes ?? new List<string>()).Distinct().Except(bound))
            {
                var name = "code" + index++;
                parameters[name] = code;
                sql += $" insert into 配置_设备分组关系表 (设备编码,机构ID) values (@{name},@owner);";
            }
            if (sql != "")
            {
                await _dapperService.ExecuteTransactionAsync(sql, parameters);
            }
        }
    }
}
