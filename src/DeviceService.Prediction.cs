/*
 * Builds an energy-consumption prediction trend for one device, with one series per requested
 * indicator name and type. It first reads unit and decimal-place settings for those names from the
 * device's station configuration. It then builds a query against the prediction history table and
 * a second query that lists every time slot in the range, and runs both together. Each series is
 * joined onto the full slot list, so slots with no prediction appear with empty values.
 */
using Newtonsoft.Json;
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Gridify;
using SqlSugar;
using System.Data;
using System.Threading;
using Microsoft.EntityFrameworkCore;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        #region 历史预测数据
        /// <summary>
        /// 能耗趋势预测
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<PredictDataResult> GetDevicePredictData(PredictSearch search)
        {
            PredictDataResult result = new PredictDataResult();
            //查询传感器信息
            var sql = $@"select 名称 SensorName,Unit,DecimalPoint  
                                  from SCADA_Station A JOIN PointAddressEntry D on A.AddrSchemeID = D.版本ID
			                      join SCADA_SensorType ST on ST.ID = D.传感器类型ID  
			                      where A.Code=@code and D.名称 in @names";
            // An empty result is returned as-is when none of the requested names match a sensor
            // type in the station's address scheme.
            var sensors = await _dapperService.QueryAsync<SensorTemp>(sql, new { code = search.deviceCode, names = search.nameType.Select(x => x.Name) });
            if (!sensors.Any())
            {
                return result;
            }
            result.dataList = sensors.Select(x => new PredictData
            {
                DName = x.SensorName,
                DType = search.nameType.First(y => y.Name == x.SensorName).Type,//获取预测类型
                Unit = x.Unit,
                DecimalPoint = x.DecimalPoint
            }).ToList();

            var querySql = "" ;
            var allDateSql = "";
            // Each date type sets the prediction period to match and the slot granularity: "year"
            // gives months, "day" gives hours, and any other value gives days.
            switch (search.dateType)
            {
                case "year":
                    querySql += @$" and 预测周期='月' and 预测时间 >= '{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}' and 预测时间 <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    // spt_values with TYPE 'P' is SQL Server's built-in numbers table (0 to 2047).
                    // Style 120 truncated to 7 characters gives slots such as "2023-05", which
                    // match the Date column format below.
                    allDateSql = @$"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'),120),1,7) AS 日期                                                                               
			                 FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}') <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    break;
                case "day":
                    querySql += @$" and 预测周期='小时' and 预测时间 >= '{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}' and 预测时间 <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    
                    var hours = (search.endDate - search.startDate).TotalHours;
                    List<string> timeSql = new List<string>();
                    // The numbers table stops at 2047, so hour offsets come in blocks of 2048
                    // joined by union. For example, 5000 hours gives 5000/2048+1 = 3 blocks,
                    // covering offsets 0 to 6143, which the WHERE clause then trims to the end
                    // date.
                    for (int i = 0; i < ((int)hours)/2048+1; i++)
                    {
                        timeSql.Add($"select number + {i}*2048 as number from master..spt_values WHERE TYPE = 'P'");
                    }
                    allDateSql = @$"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'),120),1,13) AS 日期                                                                               
			                 FROM ({string.Join(" union ",timeSql)}) dSql
                             WHERE  DATEADD(HOUR,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}') <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    break;
                case "month":
                case "week":
                default:
                    querySql += @$" and 预测周期='日' and 预测时间 >= '{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}' and 预测时间 <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}' ";
                    allDateSql = @$"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'),120),1,10) AS 日期                                                                               
			            FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,'{search.startDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}') <= '{search.endDate.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    break;
            }

            if (!string.IsNullOrWhiteSpace(search.deviceCode))
            {
                querySql += " and 设备编码 =@code";
            }

            // "code" is always bound, even when the device-code filter below is not added to the
            // SQL.
            var parameters = new Dictionary<string, object> { { "code", search.deviceCode } };
            var strSql = new List<string>();
            foreach (var item in search.nameType)
            {
                var sen = sensors?.Where(x => x.SensorName == item.Name);
                if (!sen.Any())
                {
                    continue;
                }
                // The largest decimal-place setting among matching sensors becomes the scale of
                // decimal(18,n), so values keep that many decimals.
                var max = sen.Max(x => x.DecimalPoint);
                // Using the current query count as the suffix keeps the parameter names unique and
                // in step with the queries actually added, even when names are skipped.
                var index = strSql.Count;
                parameters.Add($"name{index}", item.Name);
                parameters.Add($"type{index}", item.Type);
                switch (search.dateType)
                {
                    case "year":
                        // Date and Time use the same truncation as the slot query, so they compare
                        // equal to the slot strings in the join below.
                        strSql.Add(@$" select 设备编码 Code,指标名称 SensorName,预测类型 SataticType,CONVERT(varchar(7),预测时间,120) Date,CONVERT(varchar(7),预测时间,120) Time,
                                    convert(decimal(18,{max}),预测值)  Value
                                    from AI_数据_预测历史 with(nolock) where 指标名称 =@name{index} and 预测类型 = @type{index}" + querySql);
                        break;
                    case "day":
                        strSql.Add(@$" select 设备编码 Code,指标名称 SensorName,预测类型 SataticType,CONVERT(varchar(13),预测时间,120) Date,CONVERT(varchar(13),预测时间,120) Time,
                                    convert(decimal(18,{max}),预测值)  Value
                                    from AI_数据_预测历史 with(nolock) where 指标名称 =@name{index} and 预测类型 = @type{index}" + querySql);
                        break;
                    case "month":
                    case "week":
                    default:
                        strSql.Add(@$" select 设备编码 Code,指标名称 SensorName,预测类型 SataticType,CONVERT(varchar(10),预测时间,120) Date,CONVERT(varchar(10),预测时间,120) Time,
                                    convert(decimal(18,{max}),预测值)  Value
                                    from AI_数据_预测历史 with(nolock) where 指标名称 =@name{index} and 预测类型 = @type{index}" + querySql);
                        break;
                }
            }

            if (strSql.Count == 0)
            {
                return result;
            }
            var allSql = string.Join(" union ", strSql);
            // Sends both statements in one call. The first result set holds the history rows and
            // the second holds the slot strings.
            var history = await _dapperService.QueryMultipeAsync<HisDataTemp, string>(allSql+";"+ allDateSql, parameters);

            var data = history.Item1;
            var hisdata = history.Item2;
            foreach (var sen in result.dataList)
            {
                var filterData = data.Where(x => x.SensorName == sen.DName);
                if (!filterData.Any())
                {
                    // A series with no history still gets one entry per slot, with only Time set.
                    sen.NameDate = hisdata.Select(x => new NameData { Time = x }).ToList();
                    continue;
                }
                //全日期时间区间数据
                var lost = from t1 in hisdata
                               join t in filterData on t1 equals t.Date into a
                               from t2 in a.DefaultIfEmpty()
                               orderby t1
                               select new NameData
                               {
                                   Time = t1,
                                   OccurrenceTime = t2?.Time,
                                   Value = t2?.Value
                               };
                sen.NameDate = lost.ToList();
            }
            return result;
        }
        #endregion
    }
}
