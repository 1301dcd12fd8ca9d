/*
 * Builds data for a map view and a device status list on top of IDapperService and IDeviceService.
 * GetMapTipInfo reads monitor configuration rows filtered by theme or user, then builds one FOR
 * JSON query per device type from its card point columns. Types whose name contains "水质" are
 * queried again with all real-time columns and reduced to a per-device "达标" or "不达标" status.
 * DeviceRealInfoNew pages devices through IDeviceService and adds each type's "列表指标" setting, and
 * GetRunLogHistorys runs one equipment report per query, in order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Panda.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 服务获取类
    /// </summary>
    public class FenmeViaService : IFenmeViaService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IDapperService _dapperService;
        private readonly IDeviceService _deviceService;

        public FenmeViaService(IDapperService dapperService, IDeviceService deviceService)
        {
            _dapperService = dapperService;
            _deviceService = deviceService;
        }


        /// <summary>
        /// 地图显示内容
        /// </summary>
        /// <returns></returns>
        public async Task<List<DeviceTypeInfo>> GetMapTipInfo(string theme, string user)
        {
            try
            {
                // Theme takes precedence over user: when theme is set, rows with 配置规则 '方案' and a
                // matching 生效条件 are kept along with rows that have no rule. User is only used when
                // theme is empty, and when neither is given only rows without a rule remain.
                string sql = DeviceSql.Get_MonitorConfigAll();
                if(!string.IsNullOrEmpty(theme))
                {
                    sql += " AND ((配置规则 = '方案' AND 生效条件 = @theme) OR (配置规则 IS NULL OR 配置规则 = ''))";
                }
                else if(!string.IsNullOrEmpty(user))
                {
                    sql += " AND ((配置规则 = '用户' AND 生效条件 = @user) OR (配置规则 IS NULL OR 配置规则 = ''))";
                }
                else
                {
                    sql += " AND (配置规则 IS NULL OR 配置规则 = '')";
                }
                // In SQL Server's ascending order, NULL and empty 配置规则 values sort before rule
                // values, so rows without a rule are handled first in the loop below.
                sql += " order by 配置规则";
                var dt = await _dapperService.QueryAsync<DeviceMonitorConfig>(sql, new
                {
                    theme = theme,
                    user = user
                });
                List < string > sqlList = new List<string>();
                foreach (var item in dt)
                {
                    string cardPoints = item.CardMainPoints;
                    if (!string.IsNullOrEmpty(cardPoints))
                    {
                        // Each query yields one row: the type name as 设备类型, and in result a FOR
                        // JSON AUTO array of every device in 设备_台账_<type> with its name and
                        // position. The card columns joined from 数据_实时_<type> are nested under the
                        // alias 卡片重点指标. For example, CardMainPoints "温度,压力" selects 卡片重点指标.温度 and
                        // 卡片重点指标.压力.
                        string sqlStr = "select '" + item.DeviceType + "' 设备类型, result = (select 设备名称,坐标位置," + string.Join(",", cardPoints.Split(',').Select(s => "卡片重点指标." + s)) + " from 设备_台账_" + item.DeviceType + " as a left join (select 设备编码," + item.CardMainPoints + "  from 数据_实时_" + item.DeviceType + ") 卡片重点指标 on a.编码 = 卡片重点指标.设备编码 for json auto)";
                        sqlList.Add(sqlStr);
                    }
                }
                // If no type has card points the list is empty and an empty result is returned.
                List<DeviceTypeInfo> tables = new List<DeviceTypeInfo>();
                if (sqlList.Count == 0)
                {
                    return tables;
                }
                // The per-type queries are joined with UNION into one round trip; UNION drops
                // identical rows.
                var devicedt = await _dapperService.QueryAsync(string.Join(" union ", sqlList));
                if (devicedt == null || devicedt.Rows.Count < 1)
                {
                    return tables;
                }
                List<string> waterQualityTypes = new List<string>();
                foreach (DataRow dataRow in devicedt.Rows)
                {
                    // For water-quality types, only the type name is kept here; their card-point
                    // result is discarded, and they are queried again below with every real-time
                    // column.
                    if (dataRow["设备类型"].ToString().Contains("水质"))
                    {
                        waterQualityTypes.Add(dataRow["设备类型"].ToString());
                        continue;
                    }
                    tables.Add(new DeviceTypeInfo() { type = dataRow["设备类型"].ToString(), info = dataRow["result"].ToString() });
                }
                List<string> shuiZhiSql = new List<string>();
                foreach (var item in waterQualityTypes)
                {
                    string sqlStr = "select '" + item + "' 设备类型, result = (select 设备名称,坐标位置,水质.* from 设备_台账_" + item + " as a left join (select * from 数据_实时_" + item + ") 水质 on a.编码 = 水质.设备编码 for json auto)";
                    shuiZhiSql.Add(sqlStr);
                }
                if (shuiZhiSql.Count > 0)
                {
                    var shuiZhidt = await _dapperService.QueryAsync(string.Join(" union ", shuiZhiSql));
                    if (shuiZhidt != null && shuiZhidt.Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in shuiZhidt.Rows)
                        {
                            // result holds the FOR JSON array; if deserialization yields null, an
                            // empty list is used and that type gets an empty JSON array in info.
                            List<Dictionary<string, object>> res = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(dataRow["result"].ToString()) ?? new List<Dictionary<string, object>>();
                            List<Dictionary<string, string>> deviceInfos = new List<Dictionary<string, string>>();
                            foreach (Dictionary<string, object> item in res)
                            {
                                // 水质 holds the array that FOR JSON AUTO nests under the joined
                                // alias; only its first element is checked below.
                                List<Dictionary<string, string>> shuiZhi = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(item["水质"].ToString());
                                bool upToStandard = true;
                                // A device fails as soon as any column whose name contains 标记 has
                                // a non-empty value other than 正常, and empty values are ignored.
                                // For example, {pH标记: "正常", 浊度标记: "高"} gives 不达标.
                                foreach (var k in shuiZhi.First().Keys)
                                {
                                    if (k.Contains("标记") && !string.IsNullOrEmpty(shuiZhi.First()[k]) && shuiZhi.First()[k] != "正常" )
                                    {
                                        upToStandard = false;
                                        break;
                                    }
                                    
                                }
                                // Name and position fall back to empty strings when the key is
                                // missing, because FOR JSON leaves out NULL columns by default.
                                Dictionary<string,string> deviceInfo = new Dictionary<string, string>()
                                {
                                    { "设备名称", item.ContainsKey("设备名称") ? item["设备名称"].ToString() : "" },
                                    { "坐标位置", item.ContainsKey("坐标位置") ? item["坐标位置"].ToString() : "" },
                                    { "状态", upToStandard ? "达标" : "不达标" }
                                };
                                deviceInfos.Add(deviceInfo);
                            }
                            // For water-quality types, info is this summary list, not the raw
                            // result JSON used for the other types.
                            tables.Add(new DeviceTypeInfo() { type = dataRow["设备类型"].ToString(), info = JsonConvert.SerializeObject(deviceInfos) });
                        }
                    }
                }
                return tables;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// 设备实时状态
        /// </summary>
        /// <returns></returns>
        public async Task<ResultDevice> DeviceRealInfoNew(Q_DeviceRealInfo query)
        {
            try
            {
                var pagedList = await _deviceService.DeviceRealInfo(query);
                // AName is used as the device type; Distinct leaves one condition per type in the
                // query below.
                List<string> types = pagedList.list.Select(s => s.AName).Distinct().ToList();
                List<DeviceTarget> deviceTargets = new List<DeviceTarget>();
                if (types.Count > 0)
                {
                    // Single quotes in each type name are doubled, following T-SQL literal rules,
                    // and the per-type conditions are joined with OR.
                    string sql = "select 设备类型, 列表指标 from 配置_设备监控模型配置表 where " + string.Join(" or ", types.Select(s => "设备类型 = '" + (s ?? "").Replace("'", "''") + "'"));
                    DataTable targets = await _dapperService.QueryAsync(sql);
                    foreach (DataRow row in targets.Rows)
                    {
                        // Each configuration row becomes one DeviceTarget, so a type with several
                        // rows gets several entries.
                        deviceTargets.Add(new DeviceTarget() { device = row["设备类型"].ToString(), target = row["列表指标"].ToString() });
                    }
                }
                return await Task.FromResult(new ResultDevice { deviceTargets = deviceTargets, pagedList = pagedList });
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 获取单个设备设备报表信息
        /// </summary>
        /// <returns></returns>
        public async Task<List<PagedList<EquipmentData>>> GetRunLogHistorys(List<Q_DeviceReport> querys)
        {
            List<PagedList<EquipmentData>> list = new List<PagedList<EquipmentData>>();
            // Reports are fetched one at a time in query order, so the returned list matches
            // querys index for index.
            foreach (Q_DeviceReport query in querys)
            {
                list.Add(_deviceService.EquipmentDataReport(query).Result);
            }
            return await Task.FromResult(list);
        }

    }

    /// <summary>
    /// 设备区域指标
    /// </summary>
    public class DeviceTypeInfo
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 信息
        /// </summary>
        public string info { get; set; }
    }

}
