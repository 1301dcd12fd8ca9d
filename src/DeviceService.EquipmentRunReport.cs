/*
 * Builds a paged equipment run report and looks up alarm schemes for devices.
 * GetEquipmentDataReport pages the device ledger table named by the account's config, then loads
 * sensor definitions for the page's address schemes. It then runs one batch that unions per-sensor
 * statistics and generates a time axis, and fills each device's sensor entries with max, min,
 * average, in-range rate and a per-period series. GetDeviceAlarmScheme runs one query that unions
 * type-level, address-scheme-level and sensor-level alarm settings, then filters them in memory
 * per requested device and sensor name.
 */
using Gridify;
using Newtonsoft.Json;
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// The steps run in order: page the devices, attach sensor definitions per device, build
        /// the statistics and time-axis SQL for the chosen period, then compute figures per device
        /// and sensor. Each early return hands back the page in whatever state it has reached.
        /// </summary>
        public async Task<PagedList<EquipmentData>> GetEquipmentDataReport(EquipmentReportSearch search)
        {        
            // Without the account's config neither the ledger table name nor the statistics table
            // name is known, so the method stops with an exception.
            var config = await _businessService.GetSelfDeviceTypeConfig(search.accountName);
            if (config == null)
            {                
                throw new Exception("获取物联设备台账配置失败");
            }

            string whereSql = "";
            if (!string.IsNullOrWhiteSpace(search.deviceCode))
            {
                // The code and info filters are bound as parameters and wrapped in % on both
                // sides, so both match substrings.
                whereSql += " and 编码 like @code ";
            }
            if (!string.IsNullOrWhiteSpace(search.queryInfo))
            {
                whereSql += " and (设备名称 like @info or 设备简称 like @info)";
            }
            string orderSql = "设备名称";
            if (string.IsNullOrWhiteSpace(search.sortFields))
            {
                search.sortFields = "设备名称";
            }
            if (string.IsNullOrWhiteSpace(search.direction))
            {
                search.direction = "asc";
            }
            // The sort field is spliced into both the ORDER BY and the select list, so it is
            // limited to word characters, dots and brackets. Anything else falls back to the
            // device name.
            if (!Regex.IsMatch(search.sortFields, @"^[\w\.\[\]]+$"))
            {
                search.sortFields = "设备名称";
            }
            // Only asc or desc, in any case, are kept. Any other direction becomes asc.
            if (!string.Equals(search.direction, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(search.direction, "desc", StringComparison.OrdinalIgnoreCase))
            {
                search.direction = "asc";
            }
            if (!string.IsNullOrWhiteSpace(search.sortFields) && !string.IsNullOrWhiteSpace(search.direction))
            {
                orderSql = $"{search.sortFields} {search.direction}";
            }
            string authSql = "";
            if (search.userAccess && search.userID > 0)
            {
                var sql = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    // When the user is restricted, the permission query is inner joined on device
                    // code, so only devices it returns stay in the page.
                    authSql = "inner join (" + sql + ")u on t1.编码 = u.设备编码";
                }
            }
            // The sort field is also selected so the column used for ordering is part of the paged
            // query's result.
            var deviceSql = $@"select 设备名称 EName,设备简称 EShortName,Code,{search.sortFields},AddrSchemeID from {config.AccountTableName} t1
                                {authSql}
                                inner join SCADA_Station B on t1.编码 = B.CODE
			                    where t1.是否删除 = 0 and B.是否删除 =0 {whereSql}";
            var pages = await _dapperService.QueryPageAsync<EquipmentData>(deviceSql, orderSql, search.pageIndex,
                                                             search.pageSize, new { info = $"%{search.queryInfo}%", code = $"%{search.deviceCode}%" });
            // With no devices the IN list of address scheme IDs below would be empty, so an empty
            // list is returned first.
            if(pages.TotalCount == 0)
            {
                return new PagedList<EquipmentData>();
            }
            // Sensor definitions are fetched only for the distinct address schemes on this page
            // and only for the requested names.
            var nameSql = $@"select 名称 SensorName, 阀值上限 UpValue,阀值下限 LowValue,Unit,DecimalPoint, D.版本ID AddrSchemeID  from PointAddressEntry D
			                      join SCADA_SensorType ST on ST.ID = D.传感器类型ID  
			                    where  D.版本ID in ({string.Join(",",pages.list.Select(x=>x.AddrSchemeID).Distinct())})	and D.名称 in @names";

            var dNames = await _dapperService.QueryAsync<SensorTemp>(nameSql, new { names = search.nameType.Select(x => x.Name) });
            if (!dNames.Any())
            {
                // With no matching definitions the page goes back with each device's sensor list
                // left unset.
                return pages;
            }

            foreach(var item in pages.list)
            {
                // Each device gets one entry per definition in its own address scheme. The type
                // comes from the first requested entry with that name, which exists because the
                // query filtered on those names.
                item.dNameDataList = dNames.Where(x => x.AddrSchemeID == item.AddrSchemeID).Select(x => new DNameData
                {
                    DName = x.SensorName,
                    DType = search.nameType.First(y => y.Name == x.SensorName).Type,
                    Unit = x.Unit,
                    DecimalPoint = x.DecimalPoint,
                    UpValue = x.UpValue,
                    LowValue = x.LowValue
                }).ToList();
            }
            string sqlWhere = "";
            string timeSql = "";
            // Each period picks the statistics cycle and the string format of 统计时间. The time-axis
            // query yields dates as the same-length prefix of style 120: 7 characters for year
            // (yyyy-MM), 13 for day (yyyy-MM-dd HH), 10 otherwise (yyyy-MM-dd). This lets the axis
            // and the rows be matched by equal strings.
            switch (search.dateType)
            {
                case "year":
                    sqlWhere = sqlWhere + " and 统计周期='月' and 统计时间 >= '" + search.startDate.ToString("yyyy-MM") + "' and 统计时间 <= '" + search.endDate.ToString("yyyy-MM") + "'";
                    timeSql = $@"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'),120),1,7) AS 日期                                                                               
			                 FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,'{ search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss") }') <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    break;
                case "day":
                    sqlWhere = sqlWhere + " and 统计周期='小时' and 统计时间 >= '" + search.startDate.ToString("yyyy-MM-dd HH") + "' and 统计时间 <= '" + search.endDate.ToString("yyyy-MM-dd HH") + "' ";
                    // The number source yields offsets 0 to 2047, so extra blocks shifted by
                    // multiples of 2048 are unioned to cover longer hour ranges. For 5000 hours,
                    // 5000 / 2048 = 2, plus 1 gives 3 blocks and offsets up to 6143.
                    var hourBlocks = (int)(search.endDate - search.startDate).TotalHours / 2048 + 1;
                    var unionAllSql = new List<string>();
                    for (int i = 0; i < hourBlocks; i++)
                    {
                        unionAllSql.Add(string.Format($@"select number + {i}*2048 as number from master..spt_values WHERE TYPE = 'P'"));
                    }

                    timeSql = $@"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'),120),1,13) AS 日期                                                                               
			                 FROM ({string.Join(" union ", unionAllSql)}) dSql
                             WHERE  DATEADD(HOUR,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}') <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    // Both the statistic rows and the time axis are cut to the hour window, from
                    // inclusive to exclusive. A window from 08:00 to 18:00 keeps hours 08 through
                    // 17.
                    if (search.partFrom.HasValue&& search.partTo.HasValue)
                    {
                        sqlWhere = sqlWhere + $@" and DATEPART(HH,统计值发生时间) >= { search.partFrom.Value.Hour} 
						and DATEPART(HH,统计值发生时间) < {search.partTo.Value.Hour }";
                        timeSql =$@"select * from ( {timeSql} )T where subString(日期,12,2)>='{ search.partFrom.Value.ToString("HH") }' 
					         and Substring(日期,12,2)<'{search.partTo.Value.ToString("HH") }'";
                    }

                    break;
                default:
                    sqlWhere = sqlWhere + " and 统计周期='日' and 统计时间 >= '" + search.startDate.ToString("yyyy-MM-dd") + "' and 统计时间 <= '" + search.endDate.ToString("yyyy-MM-dd")+ "' ";
                    timeSql= $@"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'),120),1,10) AS 日期                                                                               
			            FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}') <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    break;
            }

            var unionSql = new List<string>();
            // When the total is more than four times the page size, by integer division, the
            // statistics are limited to this page's device codes. With 100 devices and page size
            // 20, 25 > 20 adds the filter; with 60 devices, 15 > 20 does not.
            string codeFilter = pages.TotalCount / 4 > pages.PageSize ? " and 设备编码 in ('"+ string.Join("','",pages.list.Select(x=>x.Code)) + "')" :"";
            foreach (var item in search.nameType)
            {
                // Names with no definition on this page get no subquery.
                var names = dNames?.Where(x => x.SensorName == item.Name);
                if (names.Any())
                {
                    // The same name can carry different decimal places in different schemes, so
                    // the largest is used to convert values.
                    var point = names.Max(x => x.DecimalPoint);
                    // Doubling single quotes keeps the name and type inside their SQL string
                    // literals.
                    var safeName = item.Name?.Replace("'", "''");
                    var safeType = item.Type?.ToString().Replace("'", "''");
                    unionSql.Add($@" select 设备编码 Code,指标名称 SensorName,统计类型 SataticType,统计时间 Date,   CONVERT(varchar(100), 统计值发生时间, 20) Time,
                                    convert(decimal(18,{point}),统计值)  Value
                                    from {config.StatisticTableName} with(nolock) where 指标名称 ='{safeName}' and 统计类型 = '{safeType}'"
                                    + sqlWhere+ codeFilter);
                }
            }
            if(unionSql.Count == 0)
            {
                return pages;
            }
            var statisticSql = string.Join(" union ", unionSql);
            // Both queries go in one batch separated by a semicolon. The first result set is the
            // statistic rows and the second is the list of axis dates.
            var (list, dateList) = await _dapperService.QueryMultipeAsync<HisDataTemp, string>(statisticSql + ";" + timeSql);
            foreach (var item in pages.list)
            {
                foreach (var sen in item.dNameDataList)
                {
                    var sensorRows = list.Where(x => x.Code == item.Code && x.SensorName == sen.DName);
                    if (!sensorRows.Any())
                    {
                        // With no rows the series still lists every axis date, with no time or
                        // value.
                        sen.NameDate = dateList.Select(x => new NameData { Time = x }).ToList();
                        continue;
                    }
                    int goodCount = 0;
                    foreach(var row in sensorRows.ToList())
                    {
                        // Bounds are inclusive. With only one bound set, only that side is
                        // checked, and with none every row counts as good.
                        if(sen.UpValue != null && sen.LowValue != null)
                        {
                            goodCount = (sen.UpValue >= row.Value && sen.LowValue <= row.Value) ? goodCount + 1 : goodCount;
                        }
                        else if(sen.UpValue != null)
                        {
                            goodCount = (sen.UpValue >= row.Value) ? goodCount + 1 : goodCount;
                        }
                        else if(sen.LowValue != null)
                        {
                            goodCount = (sen.LowValue <= row.Value) ? goodCount + 1 : goodCount;
                        }
                        else
                        {
                            goodCount = goodCount + 1;
                        }
                    }

                    sen.Max_PV = sensorRows.Max(x => x.Value);
                    sen.Min_PV = sensorRows.Min(x => x.Value);
                    sen.Avg_PV =  sensorRows.Average(x => x.Value).ToDoubleNull(sen.DecimalPoint);
                    // sensorRows is not empty here, so the division is safe. For example, 18 good rows out
                    // of 24 gives 0.75.
                    sen.Good_Rate = (((double)(goodCount) / sensorRows.Count())).ToDouble();
                    // This is a left join of the axis dates to the rows on the date string, so
                    // every date appears at least once, with null time and value when there is no
                    // row. A date with several rows appears once per row. The result is ordered by
                    // the date string.
                    sen.NameDate = dateList.GroupJoin(sensorRows,
                             t1 => t1,
                             t2 => t2.Date,
                             (t1, t) => new { t1 = t1, t = t }
                      ).SelectMany(t => t.t.DefaultIfEmpty(),
                             (a, t3) => new { a, t3 }
                      ).OrderBy(a => a.a.t1).Select(a => new NameData
                      {
                          Time = a.a.t1,
                          OccurrenceTime = a.t3?.Time,
                          Value = a.t3?.Value
                      }).ToList();
                }
            }
            return pages;
        }

        /// <summary>
        /// 获取设备的报警方案信息
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<List<AlarmSchemeModel>> GetDeviceAlarmScheme(List<AlarmSchemeSearch> search)
        {
            // One model is added for each matching scheme row, per requested device and sensor
            // name, so a name can yield several models or none.
            List<AlarmSchemeModel> models = new List<AlarmSchemeModel>();

            var deviceCodes = search.Select(w => w.deviceCode).ToArray();
            // Sensor names come as comma-separated lists. All of them across the request feed one
            // IN filter, and each item's own list is split again below.
            var names = search.SelectMany(w => w.sensorName.Split(",")).ToArray();
            var sql = $@"select m.方案名称 as SchemeName,m.设备类型 as DeviceType,
                           c.Code,c.PAId,c.标签名 as SensorName,取值方式 as GetValueType,
                           c.报警低限 as LLimit,c.报警高限 as HLimit,c.报警低低限 as LLLimit,
                           c.报警高高限 as HHLimit,c.固定报警值 as FixedLimit
                           from 报警_方案配置表 m
                           inner join (
                             select '' as Code,0 as PAId,方案ID,标签名,取值方式,
                             报警低限,报警高限,报警低低限,报警高高限,固定报警值 
                             from 报警_设备类型配置表 where isnull(是否删除,0)=0 and 标签名 in @name
                             union
                             select sta.Code as Code,pa.Id as PAId,方案ID,en.名称 as 标签名,取值方式,
                             报警低限,报警高限,报警低低限,报警高高限,固定报警值 
                             from 报警_地址方案配置表 config 
                             inner join PointAddressEntry en on config.PointAddressEntryId = en.Id
                             inner join PointAddress pa on en.版本Id = pa.Id
                             inner join SCADA_Station sta on sta.code in @code and pa.Id = sta.AddrSchemeID
                             where isnull(config.是否删除,0)=0 and en.名称 in @name
                             union
                             select sta.Code as Code,0 as PAId,方案ID,sensor.[Name] as 标签名,取值方式,
                             报警低限,报警高限,报警低低限,报警高高限,固定报警值 
                             from 报警_传感器配置表 config
                             inner join SCADA_Sensor sensor on config.sensorId = sensor.Id
                             inner join SCADA_Station sta on sensor.StationId= sta.Id 
                             where isnull(config.是否删除,0)=0 and sta.code in @code and sensor.[Name] in @name
                           )c on m.Id = c.方案Id 
                           where m.是否启用=1 and 是否删除=0 and 报警类型='报警'";
           // In the union, type-level rows have an empty code and PAId 0. Address-scheme rows
           // carry the station code and scheme ID, and sensor-level rows carry the station code
           // with PAId 0.
           var alarmInfo =  await _dapperService.QueryAsync<AlarmSchemeDto>(sql, new { code = deviceCodes, name = names });
            foreach (var item in search)
            {
                var sensorNames = item.sensorName.Split(",");
                
                for (int i = 0; i < sensorNames.Length; i++)
                {
                    string name = sensorNames[i];
                    // A row matches when device type and sensor name agree and it is either bound
                    // to this device's code or is a type-level row. Rows for other devices' codes
                    // are dropped.
                    var matches = alarmInfo.Where(w => w.DeviceType == item.deviceType && w.SensorName == name && (w.Code == item.deviceCode|| (w.Code == "" && w.PAId==0)));

                    models.AddRange(matches.Select(w => new AlarmSchemeModel
                    {
                        deviceCode = item.deviceCode,
                        sensorName = w.SensorName,
                        valueType = w.GetValueType,
                        FixedLimit = w.FixedLimit,
                        HHLimit = w.HHLimit,
                        HLimit = w.HLimit,
                        LLimit = w.LLimit,
                        LLLimit = w.LLLimit
                    }).ToList());
                }
            }

            return models;
        }
    }
}
