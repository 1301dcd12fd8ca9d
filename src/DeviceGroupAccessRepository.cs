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
            await RelateDevices(_dapperService, "配置_设备分组关系表", "机构ID", info.GroupId, info);
        }

        /// <summary>
        /// Adds the devices of AddDeviceCodes not yet related to the owner (a group or a user: the table and its owner
        /// column) and removes those of DelDeviceCodes, in one transaction.
        /// </summary>
        internal static async Task RelateDevices(IDapperService dapperService, string table, string ownerColumn, int owner, DeviceAccessGroup info)
        {
            var bound = await dapperService.QueryAsync<string>($"select 设备编码 from {table} where {ownerColumn} = @owner", new { owner });
            var sql = "";
            var parameters = new Dictionary<string, object> { ["owner"] = owner };
            if (info.DelDeviceCodes != null && info.DelDeviceCodes.Any())
            {
                parameters["removed"] = info.DelDeviceCodes.ToArray();
                sql += $"delete from {table} where {ownerColumn} = @owner and 设备编码 in @removed;";
            }
            var index = 0;
            foreach (var code in (info.AddDeviceCodes ?? new List<string>()).Distinct().Except(bound))
            {
                var name = "code" + index++;
                parameters[name] = code;
                sql += $" insert into {table} (设备编码,{ownerColumn}) values (@{name},@owner);";
            }
            if (sql != "")
            {
                await dapperService.ExecuteTransactionAsync(sql, parameters);
            }
        }
    }
}
