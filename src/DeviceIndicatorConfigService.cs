/*
 * Reads and writes device indicator configuration. Sensor names come from raw SQL through the
 * Dapper service and are grouped by device type, and configurations are read page by page.
 * Inserts, updates and deletes go through the repository. The update looks up each incoming item
 * by Id, edits the stored entity when it exists and gathers the rest into one batch insert.
 */
using Panda.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceIndicatorConfigService : IDeviceIndicatorConfigService, IScopedAutoDIable
    {
        private readonly IDapperService _dapperService;
        private IDeviceIndicatorConfigRepository _deviceIndicatorConfigRepository;

        public DeviceIndicatorConfigService(IDapperService dapperService, IDeviceIndicatorConfigRepository deviceIndicatorConfigRepository)
        {
            _deviceIndicatorConfigRepository = deviceIndicatorConfigRepository;
            _dapperService = dapperService;
        }

        /// <summary>
        /// 获取物联网传感器列表-树
        /// </summary>
        /// <param name="deviceTypes">需要监控的设备</param>
        /// <param name="keyWord">关键词</param>
        public async Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes,string keyWord)
        {
            // The base query joins type configuration to its address scheme and that scheme's
            // entries, keeping only active, undeleted rows, so optional filters can be appended
            // with a leading "and".
            var sql = @$"select 设备类型 deviceType, 名称 name from 配置_物联设备类型配置表 config
                            inner join pointAddress pa on pa.FName = config.地址方案名
                            inner join pointAddressEntry pae on pae.版本ID = pa.ID
                            where 是否激活=1 and FIsDelete=0
                            and isnull(pae.是否删除, 0) =0";
            if (!string.IsNullOrWhiteSpace(keyWord))
            {
                // The keyword is wrapped in % on both sides when bound below, so it matches
                // anywhere in the name.
                sql += " and 名称 like @keyWord ";
            }
            if (!string.IsNullOrWhiteSpace(deviceTypes))
            {
                // Dapper expands the array bound to @deviceTypes into a list of values for the in
                // clause.
                sql += " and 设备类型 in @deviceTypes ";
            }
            // Both parameters are always passed, even when their clause was not appended.
            var list = await _dapperService.QueryAsync<IndicatorResult>(sql, new { keyWord = "%" + keyWord + "%", deviceTypes = DBTool.ToStringArray(deviceTypes) });
            // Flat rows become one result per type, e.g. rows (A,s1), (A,s2), (B,s3) give A with
            // [s1,s2] and B with [s3].
            return (from x in list.GroupBy(x => x.deviceType)
                    select new IndicatorResult()
                    {
                        deviceType = x.Key,
                        sensors = (from y in x select y.name).ToList()
                    }).ToList();
        }

        /// <summary>
        /// 获取设备指标配置信息
        /// </summary>
        public async Task<PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigs(string deviceType, int pageIndex, int pageSize)
        {
            var sql = DeviceSql.Get_IndicatorConfig();
            if (!string.IsNullOrWhiteSpace(deviceType))
            {
                // The filter is appended as a where clause directly after the base query.
                sql += " where 设备类型 in @deviceType";
            }
            // A non-positive page index or size means everything is returned as one page: the size
            // becomes the filtered row count, e.g. 37 matching rows give page 1 of size 37.
            if (pageIndex <= 0 || pageSize <= 0)
            {
                pageIndex = 1;
                pageSize = await _dapperService.QueryCountAsync(sql, new { deviceType = DBTool.ToStringArray(deviceType) });
            }
            return await _dapperService.QueryPageAsync<DeviceIndicatorConfig>(sql, "Id", pageIndex, pageSize, new { deviceType = DBTool.ToStringArray(deviceType) });
        }

        /// <summary>
        /// 添加设备指标配置信息
        /// </summary>
        public async Task AddRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs)
        {
            await _deviceIndicatorConfigRepository.InsertAsync(deviceIndicatorConfigs);
        }

        /// <summary>
        /// 更新设备指标配置信息
        /// </summary>
        public async Task UpdateRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs)
        {
            #region 
            // Collects incoming items whose Id has no stored record, so they can be inserted
            // together afterwards.
            var add = new List<DeviceIndicatorConfig>();
            foreach (var item in deviceIndicatorConfigs)
            {
                // One lookup per item, so the number of queries grows with the list length.
                DeviceIndicatorConfig deviceIndicatorConfig = await _deviceIndicatorConfigRepository.GetModelByIdAsync(item.Id);
                if (deviceIndicatorConfig != null)
                {
                    deviceIndicatorConfig.DeviceType = item.DeviceType;
                    deviceIndicatorConfig.BusinessIndicator= item.BusinessIndicator;
                    deviceIndicatorConfig.IndicatorName = item.IndicatorName;
                    _deviceIndicatorConfigRepository.Update(deviceIndicatorConfig);
                }
                else
                {
                    // Only the three editable fields are copied into the new entity; the incoming
                    // Id is not.
                    DeviceIndicatorConfig deviceIndicatorConfig2 = new DeviceIndicatorConfig()
                    {
                        DeviceType = item.DeviceType,
                        BusinessIndicator = item.BusinessIndicator,
                        IndicatorName = item.IndicatorName,
                    };
                    add.Add(deviceIndicatorConfig2);
                }
            }
            // The insert is skipped when every item matched an existing record.
            if (add.Count>0)
            {
                await AddRangeDeviceIndicatorConfig(add);
            }
            #endregion
        }

        public async Task DeleteDeviceIndicatorConfig(int id)
        {
            DeviceIndicatorConfig deviceIndicatorConfig = await _deviceIndicatorConfigRepository.GetModelByIdAsync(id);
            // A missing record or a non-positive Id both raise the same error, so nothing is
            // deleted.
            if (deviceIndicatorConfig == null || deviceIndicatorConfig.Id <= 0)
            {
                throw new Exception("设备指标不存在,请检查设备指标主键ID!");
            }
            _deviceIndicatorConfigRepository.Delete(deviceIndicatorConfig);
        }
    }
}
