using Dapper;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Common
{
    /// <summary>
    /// IBusinessService on the configuration tables of the workflow database (配置_物联设备类型配置表,
    /// 配置_系统信息表, SYSDATADICTIONARY, the permission tables) and the "ServiceUrls" settings.
    /// </summary>
    public class BusinessService : IBusinessService
    {
        private readonly IMemoryCache _cache;
        private readonly IConfiguration _configuration;

        public BusinessService(IMemoryCache cache, IConfiguration configuration)
        {
            _cache = cache;
            _configuration = configuration;
        }

        public async Task<List<IotDeviceTypeConfig>> GetDeviceTypeConfigList(string connectionString = null)
        {
            // Nearly every request reads the configs, so they are cached; for a minute only, so
            // that a change made elsewhere shows without a restart.
            var key = "Panda.Common.IotDeviceTypeConfigs:" + (string.IsNullOrEmpty(connectionString) ? ConfigHelper.WorkflowConnectionString : connectionString);
            var configs = await _cache.GetOrCreateAsync(key, async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(1);
                using (var connection = ConfigHelper.CreateConnection(connectionString))
                {
                    return (await connection.QueryAsync<IotDeviceTypeConfig>(@"select ID Id, 设备类型 DeviceType, 父类型名称 ParentDeviceType, 分组名称 GroupName,
                        台账表名 AccountTableName, 实时数据表名 RealTimeTableName, 历史数据表名 HistoryTableName, 统计数据表名 StatisticTableName
                        from 配置_物联设备类型配置表 order by ID")).ToList();
                }
            });
            // A copy, so that a caller changing its list leaves the cached one alone.
            return configs.ToList();
        }

        public async Task<IotDeviceTypeConfig> GetSelfDeviceTypeConfig(string deviceType, string connectionString = null)
        {
            return (await GetDeviceTypeConfigList(connectionString)).FirstOrDefault(c => c.DeviceType == deviceType);
        }

        public async Task<List<IotDeviceTypeConfig>> GetSelfDeviceTypeConfigByDeviceTypes(string deviceTypes, string connectionString = null)
        {
            var names = deviceTypes.ToStringArray();
            return (await GetDeviceTypeConfigList(connectionString)).Where(c => names.Contains(c.DeviceType)).ToList();
        }

        public async Task<List<IotDeviceTypeConfig>> GetParentAndSelfDeviceTypeConfig(string deviceType, string connectionString = null)
        {
            // The callers look in the result for the given types and for their child types.
            var names = deviceType.ToStringArray();
            return (await GetDeviceTypeConfigList(connectionString)).Where(c => names.Contains(c.DeviceType) || names.Contains(c.ParentDeviceType)).ToList();
        }

        public async Task<List<IotDeviceTypeConfig>> GetTopLevelDeviceConfigs(string deviceTypes)
        {
            var names = deviceTypes.ToStringArray();
            return (await GetDeviceTypeConfigList()).Where(c => names.Contains(c.DeviceType) && string.IsNullOrWhiteSpace(c.ParentDeviceType)).ToList();
        }

        public async Task<string> GetSysConfigurateValue(string name, string connectionString = null)
        {
            // Not cached: the code writes some items and reads them straight back.
            using (var connection = ConfigHelper.CreateConnection(connectionString))
            {
                return await connection.QueryFirstOrDefaultAsync<string>("select 配置项值 from 配置_系统信息表 where 配置项名称 = @name and 是否启用 = 1", new { name }) ?? "";
            }
        }

        /// <summary>
        /// The user named admin sees every device; any other user the devices that
        /// UserAuthSql.GetUserAuthCode grants (by group, device-type and device rights), which
        /// may be none. The SQL stands alone: the caller adds no parameter. mode is not used.
        /// </summary>
        public async Task<string> GetPermissionSql(int userId, string connectionString = null, int? mode = null)
        {
            using (var connection = ConfigHelper.CreateConnection(connectionString))
            {
                if (await connection.ExecuteScalarAsync<int>("select count(1) from FLOW_USERS where 用户ID = @userId and 名称 = @name", new { userId, name = "admin" }) > 0)
                {
                    return "";
                }
            }
            return $"select code 设备编码 from ({UserAuthSql.GetUserAuthCode().Replace("@loginUserId", userId.ToString())}) UserAuth";
        }

        public async Task<IEnumerable<string>> GetPermissionCodes(int userId, string deviceType)
        {
            var sql = @"select sta.CODE from SCADA_Station sta inner join 配置_物联设备类型配置表 config on config.ID = sta.LedgerID
                where config.设备类型 in @deviceTypes and (sta.是否删除 is null or sta.是否删除 = 0)";
            var permissionSql = await GetPermissionSql(userId);
            if (permissionSql != "")
            {
                sql += $" and sta.CODE in ({permissionSql})";
            }
            using (var connection = ConfigHelper.CreateConnection())
            {
                return await connection.QueryAsync<string>(sql, new { deviceTypes = deviceType.ToStringArray() });
            }
        }

        public Task<string> GetIotPlatformUrl(string name = null)
        {
            return Task.FromResult(_configuration["ServiceUrls:" + (string.IsNullOrEmpty(name) ? "IotPlatform" : name)] ?? "");
        }

        public Task<string> GetOcelotDownUrl(string name = null)
        {
            return Task.FromResult(_configuration["ServiceUrls:" + (string.IsNullOrEmpty(name) ? "Ocelot" : name)] ?? "");
        }

        public async Task<IEnumerable<AccountModel>> GetDictionaryInfoAll(string nodeName, string childName = null)
        {
            var sql = @"select child.NODENAME FieldName, child.NODEVALUE FieldValue from SYSDATADICTIONARY child
                inner join SYSDATADICTIONARY parent on child.PARENTID = parent.NODEID where parent.NODENAME = @nodeName";
            if (!string.IsNullOrEmpty(childName))
            {
                sql += " and child.NODENAME = @childName";
            }
            using (var connection = ConfigHelper.CreateConnection())
            {
                return await connection.QueryAsync<AccountModel>(sql + " order by child.NODEID", new { nodeName, childName });
            }
        }
    }
}
