/*
 * Serves mobile device monitoring with three queries: a paged list of devices showing one named
 * indicator, counts of devices by status, and per-device alarm totals over a time range. The first
 * two start from GetDeviceTypes, which loads the matching device-type configurations and builds an
 * optional permission join. They then build one SELECT per configuration and combine them with
 * UNION or UNION ALL. Status is worked out the same way in both: the "设备状态优先级" system setting
 * decides whether "离线" or "报警" wins when a device is both offline and alarming. GetAlarmStatic
 * builds its own permission join and pivots alarm counts by level.
 */
using Panda.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using static System.Text.Tools;

namespace Panda.Monitor.ApplicationCore
{
    public class MobileDeviceService : IMobileDeviceService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IDapperService _dapperService;
        private readonly IBusinessService _businessService;
        
        public MobileDeviceService(IBusinessService businessService, IDapperService dapperService)
        {
            _businessService = businessService;
            _dapperService = dapperService;
        }

        /// <summary>
        /// Returns one page of devices for the requested indicator, one row per sensor named
        /// query.IndicatorName on stations of each matching configuration. Each row gets a Status
        /// and a reformatted PV.
        /// </summary>
        public async Task<PagedList<IndicatorDevice>> RealIndicatorDevice(Q_RealIndicator query)
        {
            (var authSql, var configs) = await GetDeviceTypes(query.deviceTypes, query.IndicatorName, query.userID, query.userAccess);
            if (!configs.Any())
            {
                return new PagedList<IndicatorDevice>();
            }

            // 设备状态优先级设置
            var priority = await _businessService.GetSysConfigurateValue("设备状态优先级", "");
            // The priority is read before the SQL is built because BuildSql uses it to decide
            // which rows the "报警" and "离线" status filters match.
            var sqlPart2 = BuildSql(query, priority);
            List<string> sqlList = new List<string>();
            int i = 0;
            foreach (var item in configs)
            {
                // The Type column is this configuration's position in the loop (0, 1, 2…), so rows
                // from different device types never collapse under UNION and sort in configuration
                // order. The sensor name is also used as the column name, so PV reads the column
                // in the real-time table named after the indicator. authSql must follow the
                // SCADA_Station join because it refers to sta.Code.
                sqlList.Add($@"SELECT  {i++} Type,  '{item.deviceType}' deviceType,  acc.设备名称 Name,acc.设备简称 ShortName, sta.Code ,  sta.Id StationId,  
                                    pae.Id PAID,  st.ID Typeid, ISNULL(Staa.Id,0) IsFocus,  st.DecimalPoint, st.Unit, ISNULL(alarm.ID,0) IsAlarm,
                                     '{item.sensorName}' DName, [{item.sensorName}]  PV, data.采集时间  PT, 
                                    ISNULL(data.是否在线,0) isOnline
                                    FROM PointAddressEntry pae
                                    INNER JOIN SCADA_SensorType st ON pae.[传感器类型ID] = st.ID
                                    INNER JOIN SCADA_Sensor sen ON pae.ID = sen.PointAddressID
                                    INNER JOIN SCADA_Station sta ON sen.StationID = sta.ID
                                    INNER JOIN {item.accountTable} acc ON sta.CODE = acc.编码
                                    {authSql}
                                    LEFT JOIN SCADA_StationAttention staa ON Staa.StationId = sta.ID AND UserId = {query.userID}
                                    LEFT JOIN (SELECT SensorId, MAX(ID) ID FROM [报警_记录表_实时表] GROUP BY SensorId) alarm ON alarm.SensorId = sen.ID
                                    LEFT JOIN {item.realTable} data ON data.设备编码 = sta.code
                                    WHERE acc.是否删除 = 0 AND pae.名称 = '{item.sensorName}' AND sta.LedgerID = {item.Id} "
                                    + sqlPart2);
            }

            List<IndicatorDevice> list = new List<IndicatorDevice>();
            if (sqlList.Count == 0)
            {
                return new PagedList<IndicatorDevice>(list, query.pageIndex, query.pageSize, 0, false, "");
            }

            // UNION removes duplicate rows. Paging and the " Type, Code asc " ordering apply to
            // the combined result.
            var sql = string.Join(" \n UNION \n ", sqlList);
            var result = await _dapperService.QueryPageAsync<IndicatorDevice>(sql, " Type, Code asc ", query.pageIndex, query.pageSize, new { queryInfo = "%" + query.queryInfo + "%" });
            foreach (var pae in result.list)
            {
                // Status must match BuildSql's filters. With priority "离线", a device that is
                // offline and has an alarm shows "离线"; under any other setting the same device
                // shows "报警".
                if (priority == "离线")
                {
                    pae.Status = pae.IsOnline == false ? "离线" : pae.IsAlarm ? "报警" : "在线";
                }
                else
                {
                    pae.Status = pae.IsAlarm ? "报警" : pae.IsOnline == false ? "离线" : "在线";
                }
                if (pae.DecimalPoint > 0)
                {
                    if (pae.PV != null)
                        pae.PV = (pae.PV as double?).ToDouble(pae.DecimalPoint);
                }
            }
            return result;
        }

        /// <summary>
        /// 查询指标数据
        /// </summary>
        /// <param name="deviceTypes"></param>
        /// <param name="name"></param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        private async Task<(string authSql, IEnumerable<IotIndicatorM> configs)> GetDeviceTypes(List<string> deviceTypes, string name, int userID, bool userAccess)
        {
            var sql = $@"SELECT DISTINCT c.Id, c.设备类型 deviceType, c.实时数据表名 realTable, c.台账表名 accountTable, pae.名称 sensorName 
	                        FROM [配置_物联设备类型配置表] c
	                        INNER JOIN PointAddress p ON c.地址方案名 = p.FName
	                        INNER JOIN PointAddressEntry pae ON p.ID = pae.版本ID 
	                        WHERE 设备类型 IN @deviceTypes AND pae.名称 = @name";
            var configs = await _dapperService.QueryAsync<IotIndicatorM>(sql, new { deviceTypes, name });

            // An empty string means no permission filter. It is only filled when a positive userID
            // is given with userAccess set and the permission SQL is not blank.
            var permissionSql = "";
            if (userID > 0 && userAccess) // 指定人员权限过滤
            {
                var perSql = await _businessService.GetPermissionSql(userID);
                if (!string.IsNullOrWhiteSpace(perSql))
                {
                    // The permission query is joined as a subquery aliased u, and stations are
                    // kept only when their code appears in its 设备编码 column.
                    permissionSql += @"INNER JOIN (" + perSql + ")u ON sta.Code = u.设备编码";
                }
            }
            return (permissionSql, configs);
        }

        /// <summary>
        /// Counts devices by status for the same rows RealIndicatorDevice would list, apart from
        /// its status filter. Returns an all-default DeviceTotal when no configuration matches.
        /// </summary>
        public async Task<DeviceTotal> DeviceStatusStatics(IndicatorStatusStatic query)
        {
            (var authSql, var configs) = await GetDeviceTypes(query.deviceTypes, query.IndicatorName, query.userID, query.userAccess);
            if (!configs.Any())
            {
                return new DeviceTotal();
            }
            var status = new DeviceTotal();
            // The text filter here matches name and short name only. BuildSql also matches station
            // code.
            var infoFilter = string.IsNullOrWhiteSpace(query.queryInfo) ? "" : " AND ( acc.设备名称 like @queryInfo or acc.设备简称 like @queryInfo )";
            
            List<string> sqlList = new List<string>(); // 存储查询语句，一个设备类型一个查询语句
            foreach (var config in configs)
            {
                sqlList.Add($@"SELECT sta.Code, ISNULL(是否在线,0) as IsOnline, ISNULL(alarm.ID,0) as Alarm, ISNULL(Staa.Id,0) as Focus,采集时间 FROM 
                                                PointAddressEntry pae
                                                INNER JOIN SCADA_SensorType st ON pae.[传感器类型ID] = st.ID
                                                INNER JOIN SCADA_Sensor sen ON pae.ID = sen.PointAddressID
                                                INNER JOIN SCADA_Station sta ON sen.StationID = sta.ID
                                                INNER JOIN {config.accountTable} acc ON sta.CODE = acc.编码
                                                {authSql}
                                                LEFT JOIN SCADA_StationAttention staa ON Staa.StationId = sta.ID AND UserId = {query.userID}
                                                LEFT JOIN (SELECT SensorId, MAX(ID) ID FROM [报警_记录表_实时表] GROUP BY SensorId) alarm ON alarm.SensorId = sen.ID
                                                LEFT JOIN {config.realTable} data ON data.设备编码 = sta.code
                                                WHERE acc.是否删除 = 0 AND pae.名称 = '{config.sensorName}' AND sta.LedgerID = {config.Id} "
                                                + infoFilter);
            }

            // UNION ALL keeps every row, so Sum below equals the number of rows returned,
            // duplicates included.
            var sql = string.Join(" UNION ALL ", sqlList);
            var data = await _dapperService.QueryAsync(sql, new { queryInfo = "%" + query.queryInfo + "%" });
            // When focus is true, the "离线" priority applies.
            var focus = await _businessService.GetSysConfigurateValue("设备状态优先级", "") == "离线";
            status.Sum = data.Rows.Count;
            foreach (System.Data.DataRow row in data.Rows)
            {
                // Each row lands in exactly one of Offline, Alarm or Normal. Example: IsOnline 0
                // and Alarm 7 counts as Offline under the "离线" priority, and as Alarm otherwise.
                if (focus) 
                { 
                    if (DBTool.ToInt(row["IsOnline"]) == 0) status.Offline += 1;
                    else if (DBTool.ToInt(row["Alarm"]) > 0) status.Alarm += 1;
                    else status.Normal += 1; 
                }
                else
                {
                    if (DBTool.ToInt(row["Alarm"]) > 0) status.Alarm += 1;
                    else if (DBTool.ToInt(row["IsOnline"]) == 0) status.Offline += 1;
                    else status.Normal += 1;
                }
                // Focus is counted separately from the three status buckets, so a row can add to
                // both Focus and one status count.
                if (DBTool.ToInt(row["Focus"]) > 0) status.Focus += 1;
            }
            return status;
        }

        /// <summary>
        /// Builds the WHERE suffix for RealIndicatorDevice: an optional LIKE filter on name, short
        /// name or code, then a status filter. An unrecognised status adds nothing.
        /// </summary>
        private string BuildSql(Q_RealIndicator query, string priority)
        {
            StringBuilder sqlPart1 = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.queryInfo))
            {
                sqlPart1.Append(" AND (acc.设备名称 LIKE @queryInfo or acc.设备简称 LIKE @queryInfo or Sta.Code LIKE @queryInfo  )");
            }
            // 状态筛选模式
            var sqlPart2 = "";
            if (!string.IsNullOrWhiteSpace(query.status))
            {
                switch (query.status)
                {
                    case "正常":
                        // "正常" needs an explicit online flag of 1, a collection time and no
                        // current alarm row.
                        sqlPart2 += " AND 是否在线=1 AND 采集时间 IS NOT NULL AND alarm.ID IS NULL";
                        break;
                    case "报警":
                        if(priority == "离线")
                        {
                            // Under the "离线" priority, offline rows display as "离线", so this alarm
                            // filter also requires online (or an unknown flag) and a collection
                            // time.
                            sqlPart2 += " AND alarm.ID IS NOT NULL AND (是否在线=1 or 是否在线 IS NULL) AND 采集时间 IS NOT NULL";
                        }
                        else{
                            sqlPart2 += " AND alarm.ID IS NOT NULL";
                        }
                        break;
                    case "离线":
                        if(priority == "离线")
                        {
                            // A missing online flag counts as offline, and so does a missing
                            // collection time.
                            sqlPart2 += " AND (ISNULL(是否在线,0)=0 OR 采集时间 IS NULL)";
                        }
                        else
                        {
                            // Here alarms win, so offline rows with an alarm are excluded unless
                            // they have no collection time.
                            sqlPart2 += " AND ((ISNULL(是否在线,0)=0 AND alarm.ID IS NULL) OR 采集时间 IS NULL)";
                        }
                        break;
                    case "关注":
                        // Staa is only joined for the current userID, so this keeps stations that
                        // user has marked.
                        sqlPart2 += " AND Staa.ID IS NOT NULL";
                        break;
                }
            }
            return sqlPart1.ToString() + sqlPart2;
        }

        /// <summary>
        /// Returns, per station, the number of level 1 (CommonNum) and level 2 (UrgentNum) alarms
        /// in the date range. The list is paged or returned whole.
        /// </summary>
        public async Task<PagedList<AlarmStatic>> GetAlarmStatic(Q_AlarmStatic query)
        {
            // 权限过滤
            var authSql = "";
            if (query.userID > 0 && query.userAccess) // 指定人员权限过滤
            {
                var perSql = await _businessService.GetPermissionSql(query.userID);
                if (!string.IsNullOrWhiteSpace(perSql))
                {
                    authSql += @"INNER JOIN (" + perSql + ")u ON sta.Code = u.设备编码";
                }
            }

            // 一次请求获取所有状态下的设备类型配置
            var configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(query.DeviceTypes);
            if (configs == null || configs.Count == 0)
            {
                // An empty or unknown type list throws instead of returning an empty result.
                throw new System.Exception("请输入正确的DeviceType!");
            }
            List<string> sqlList = new List<string>();  // 存储查询语句，一个设备类型一个查询语句
            foreach (var config in configs)
            {
                // Each configuration's account table contributes code, name and short name of
                // undeleted devices. These are combined into one derived table acc.
                sqlList.Add("SELECT 编码,设备名称,设备简称 FROM " + config.AccountTableName + " WHERE 是否删除=0");
            }

            // The inner query counts alarms per station and level. The outer query turns levels 1
            // and 2 into columns. Example: three level 1 and one level 2 records give CommonNum 3
            // and UrgentNum 1. Stations with no alarm in range get 0 in both and are dropped by
            // the final WHERE.
            var sql = $@"SELECT * FROM (
                                SELECT DeviceType, code, Name, ShortName, IsFocus,
			                    max(case 报警等级 when 1 then Num else 0 end ) as CommonNum, 
			                    max(case 报警等级 when 2 then Num else 0 end ) as UrgentNum
			                    FROM (
			                        SELECT config.设备类型 DeviceType, sta.code, acc.设备名称 Name, acc.设备简称 ShortName, ISNULL(Staa.Id,0) as IsFocus,报警等级 , count(报警等级) Num
			                        FROM [配置_物联设备类型配置表] config
		                            INNER JOIN SCADA_Station sta ON config.ID = sta.LedgerID
                                    INNER JOIN ({string.Join(" UNION ", sqlList)}) acc ON acc.编码 = sta.CODE
					                {authSql}
						            LEFT JOIN SCADA_StationAttention staa ON Staa.StationId = sta.ID AND UserId = {query.userID}
		                            LEFT JOIN 
					                    (
					                    SELECT code ,报警等级 FROM [报警_记录表] WHERE 开始时间 >=  '{Tools.ToTimeString(query.DateFrom, "yyyy-MM-dd HH:mm:ss")}' AND 结束时间 <= '{Tools.ToTimeString(query.DateTo, "yyyy-MM-dd HH:mm:ss")}'
					                    union all
					                    SELECT code ,报警等级 FROM [报警_记录表_实时表] WHERE 开始时间 >=  '{Tools.ToTimeString(query.DateFrom, "yyyy-MM-dd HH:mm:ss")}' AND 开始时间 <= '{Tools.ToTimeString(query.DateTo, "yyyy-MM-dd HH:mm:ss")}'
					                    ) his ON sta.code = his.Code 
		                            WHERE sta.是否删除=0 AND config.设备类型 in @deviceTypes
						                 {(string.IsNullOrWhiteSpace(query.queryInfo) ? "" : " AND (acc.设备名称 like @info or acc.设备简称 like @info)")}
                                         {(string.IsNullOrWhiteSpace(query.deviceCode) ? "" : " AND sta.Code = @code")}
		                            group by config.设备类型 , sta.code, acc.设备名称, acc.设备简称,  Staa.Id,报警等级
			                    ) t2 GROUP BY DeviceType, code, Name, ShortName ,IsFocus) T WHERE CommonNum !=0 or UrgentNum !=0";

            PagedList<AlarmStatic> result;
            // Paging needs both pageIndex and pageSize positive. A blank sort is defaulted to name
            // ascending on the query object before it is passed on.
            if (query.pageIndex > 0 && query.pageSize > 0)
            {
                if(string.IsNullOrWhiteSpace(query.sortFieldsAndDirection))
                {
                    query.sortFieldsAndDirection = " Name asc";
                }
                result = await _dapperService.QueryPageAsync<AlarmStatic>(sql, query, new { deviceTypes = query.DeviceTypes.ToStringArray(), info = "%" + query.queryInfo + "%", code = query.deviceCode });
            }
            else // 后端不分页直接返回全部数据
            {
                var list = await _dapperService.QueryAsync<AlarmStatic>(sql, new { deviceTypes = query.DeviceTypes.ToStringArray(), info = "%" + query.queryInfo + "%", code = query.deviceCode });
                if (list == null)
                {
                    result = new PagedList<AlarmStatic>();
                }
                else
                {
                    // An unpaged result is one page holding every row: index 1, with page size and
                    // total both equal to the row count.
                    result = new PagedList<AlarmStatic>(list.ToList(), 1, list.Count(), list.Count(), true);
                }
            }
            return result;
        }

    }
}
