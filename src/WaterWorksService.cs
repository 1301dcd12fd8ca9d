/*
 * Computes water-loss statistics for one waterworks station over a chosen period and compares them
 * with an earlier period of the same length. The device type configuration gives the waterworks
 * type and its optional intake and supply child types, along with their account and statistic
 * tables. The indicator configuration then names the sensors behind the level, intake and supply
 * indicators. From these, SQL text is built per device type and run as one batch that returns
 * current rows, earlier-period sums and sensor units. The rows are folded into a WaterLoss:
 * reservoir storage change, intake and supply totals with per-item shares, a time curve, the loss
 * and its rate, and period-over-period ratios.
 */
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Keeps no state besides the two injected services, so each call to GetWaterLossStatic works
    /// only from its query object and the data it reads.
    /// </summary>
    public class WaterWorksService : IWaterWorksService, IScopedAutoDIable
    {
        /// <summary>
        /// Runs the SQL text built in this class, including the three-result batch read through
        /// QueryMultipeAsync.
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// Source of the device type configuration rows, each giving a type's parent type and its
        /// account and statistic table names.
        /// </summary>
        private readonly IBusinessService _businessService;

        public WaterWorksService(IDapperService dapperService, IBusinessService businessService)
        {
            _dapperService = dapperService;
            _businessService = businessService;
        }

        /// <summary>
        /// 供水厂水量耗损统计
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        public async Task<WaterLoss> GetWaterLossStatic(Q_WaterWorks q)
        {
            // Total level and total volume of the waterworks, taken from its account row once the
            // rows arrive; their ratio turns a level change into a volume of water.
            Nullable<double> level;
            Nullable<double> volume;
            // All device type configs are loaded once and searched in memory, first for the
            // waterworks type, which must exist or the call throws.
            var iotDeviceTypeConfigs = await _businessService.GetDeviceTypeConfigList("");
            var waterwork = iotDeviceTypeConfigs.FirstOrDefault(x => x.DeviceType == q.waterWorksType);
            if (waterwork == null)
            {
                throw new Exception($"[配置_物联设备类型配置表] 表中获取 '{q.waterWorksType}' 失败！");
            }
            // The three business indicators in fixed order (level, intake, supply); everything
            // below looks them up by index 0, 1 and 2.
            var bIndicators = new string[] { "液位指标", "取水指标", "供水指标" };
            IotDeviceTypeConfig waterIntaking = null;
            // Maps each device type to the comma-joined indicators read from it. The waterworks
            // always reads the level indicator. Intake and supply get entries of their own when a
            // child type is given; otherwise they are appended to the waterworks entry, so the map
            // holds one to three keys. With no child types, the single entry maps the waterworks
            // type to level,intake,supply.
            var deviceTypes = new Dictionary<string, string>() { { q.waterWorksType, bIndicators[0] } };
            if (!string.IsNullOrWhiteSpace(q.waterIntakingType))
            {
                // A child type is accepted only when its config names the waterworks type as its
                // parent.
                waterIntaking = iotDeviceTypeConfigs.FirstOrDefault(x =>
                    x.DeviceType == q.waterIntakingType && x.ParentDeviceType == q.waterWorksType);
                if (waterIntaking == null)
                {
                    throw new Exception($"[配置_物联设备类型配置表] 表中获取 '{q.waterIntakingType}' 失败！");
                }
                // If the intake and supply types are equal, the second Add meets an existing key
                // and Dictionary.Add throws.
                deviceTypes.Add(q.waterIntakingType, bIndicators[1]);
            }
            else
            {
                deviceTypes[q.waterWorksType] += "," + bIndicators[1];
            }

            IotDeviceTypeConfig waterSupply = null;
            if (!string.IsNullOrWhiteSpace(q.waterSupplyType))
            {
                waterSupply = iotDeviceTypeConfigs.FirstOrDefault(x =>
                    x.DeviceType == q.waterSupplyType && x.ParentDeviceType == q.waterWorksType);
                if (waterSupply == null)
                {
                    throw new Exception($"[配置_物联设备类型配置表] 表中获取 '{q.waterSupplyType}' 失败！");
                }
                deviceTypes.Add(q.waterSupplyType, bIndicators[2]);
            }
            else
            {
                deviceTypes[q.waterWorksType] += "," + bIndicators[2];
            }
            var deviceTypeSql = new List<string>();
            foreach (var item in deviceTypes)
            {
                // Replacing each comma with ',' inside the quotes turns a value a,b into the IN
                // list ('a','b').
                deviceTypeSql.Add($@"select 设备类型 deviceType,业务指标 name,指标名称 sensors from [配置_设备指标配置表]
                      where 设备类型 = '{item.Key}' and 业务指标 in ('{item.Value.Replace(",", "','")}')");
            }

            var indicators = await _dapperService.QueryAsync<IndicatorM>(string.Join(" union all ", deviceTypeSql));
            // Each of the three indicators is requested once across the union, so exactly three
            // rows are expected; a missing configuration row lowers the count, an extra one raises
            // it, and either case throws here.
            if (indicators == null || indicators.Count() != 3)
            {
                throw new Exception($"【{string.Join(",", bIndicators)}】业务指标未配置或配置错误！");
            }

            string begin;
            string end;
            string sql;
            string lastSql;//过去日期
            // Picks the statistic period and the bounds of the current window, plus a matching
            // earlier window for comparison. Year uses monthly rows and the same months one year
            // back; day uses hourly rows and the same hours one day back; month, week or any other
            // value use daily rows.
            switch (q.dateType)
            {
                case "year":
                    begin = q.dateFrom.ToString("yyyy-MM");
                    end = q.dateTo.ToString("yyyy-MM");
                    sql = $" and 统计周期 = '月' and 统计类型 = 'Sub' and 统计时间 >= '{begin}' and  统计时间 <= '{end}' ";
                    lastSql = $" and 统计周期 = '月' and 统计类型 = 'Sub' and 统计时间 >= '{q.dateFrom.AddYears(-1).ToString("yyyy-MM")}' and  统计时间 <= '{q.dateTo.AddYears(-1).ToString("yyyy-MM")}' ";
                    break;
                case "day":
                    begin = q.dateFrom.ToString("yyyy-MM-dd HH");
                    end = q.dateTo.ToString("yyyy-MM-dd HH");
                    sql = $" and 统计周期 = '小时'  and 统计类型 = 'Sub' and 统计时间 >= '{begin}' and  统计时间 <= '{end}' ";
                    lastSql = $" and 统计周期 = '小时' and 统计类型 = 'Sub' and 统计时间 >= '{q.dateFrom.AddDays(-1).ToString("yyyy-MM-dd HH")}' and  统计时间 <= '{q.dateTo.AddDays(-1).ToString("yyyy-MM-dd HH")}' ";
                    break;
                case "month":
                case "week":
                default:
                    begin = q.dateFrom.ToString("yyyy-MM-dd");
                    end = q.dateTo.ToString("yyyy-MM-dd");
                    sql = $" and 统计周期='日'  and 统计类型 = 'Sub' and 统计时间 >= '{begin}' and  统计时间 <= '{end}' ";

                    // The earlier window is shifted back by the span itself: a 7-day span moves
                    // both ends back 7 days, so the earlier window ends on the day the current one
                    // starts, and both bounds are inclusive. TotalDays is fractional when the
                    // times of day differ.
                    var days = (q.dateTo - q.dateFrom).TotalDays;
                    lastSql = $" and 统计周期 = '日' and 统计类型 = 'Sub' and 统计时间 >= '{q.dateFrom.AddDays(-days).ToString("yyyy-MM-dd")}' and  统计时间 <= '{q.dateTo.AddDays(-days).ToString("yyyy-MM-dd")}' ";
                    break;
            }

            var sqls = new List<string>();
            var infoSqls = new List<string>();
            var units = new List<string>();
            // Builds three parallel query lists (current rows, earlier-period sums and sensor
            // units), each joined with union all after the loop.
            foreach (var child in deviceTypes)
            {
                var names = indicators.Where(x => x.deviceType == child.Key).Select(x => x.sensors);
                // Joins every sensor name configured for this type into one quoted IN list; a
                // sensors value that itself holds commas is split into separate names by the same
                // Replace.
                var name = "('" + string.Join(",", names).Replace(",", "','") + "')";
                if (child.Key == q.waterWorksType)
                {
                    // The period filter sits in the left join's ON clause, so the waterworks
                    // account row for @code comes back even without statistics, with a null
                    // indicator, value and time.
                    sqls.Add($@"select '{q.waterWorksType}' Type, 编码,设备名称, 总液位, 总体积, b.指标名称, 统计值,   统计时间 from 
                            {waterwork.AccountTableName} a
                            left join {waterwork.StatisticTableName} b  on a.编码 = b.设备编码 {sql} and 指标名称 in {name}
                           where a.编码 = @code");
                    // Comparison figures are summed per indicator and time over the earlier window.
                    // The inner join drops devices that have no data there.
                    infoSqls.Add($@"select '{q.waterWorksType}' Type,  b.指标名称, sum(统计值) 统计值, 统计时间 from {waterwork.AccountTableName} a
                            inner join {waterwork.StatisticTableName} b  on a.编码 = b.设备编码
                            where a.编码 = @code and b.指标名称 in {name} {lastSql}
                            group by 指标名称, 统计时间");
                    // Units and decimal places for the waterworks' own sensors, found on the SCADA
                    // station whose code is @code.
                    units.Add($@"select sen.Name, DecimalPoint, Unit from SCADA_Station sta
                                    inner join SCADA_Sensor sen on sen.StationID = sta.ID
                                    inner join SCADA_SensorType type on type.ID = sen.SensorTypeID
                                    where sta.code = @code and sen.Name in {name}");

                }
                else if (child.Key == q.waterIntakingType)
                {
                    // Child devices are found by their parent code and named by their short name
                    // when one is set. They carry -1 for total level and volume so the columns
                    // line up with the waterworks select in the union. The left join keeps devices
                    // that have no statistics.
                    sqls.Add($@"select '{q.waterIntakingType}' Type, 编码,CASE WHEN ISNULL(a.设备简称,'') != '' THEN a.设备简称 ELSE a.设备名称 END AS 设备名称,-1 总液位,-1 总体积, b.指标名称, 统计值,  统计时间 from 
                                            {waterIntaking.AccountTableName}  a
                                        left join {waterIntaking.StatisticTableName} b  on a.编码 = b.设备编码  
                                         and b.指标名称 in {name} {sql}
                                         where a.父设备编码 = @code");
                    infoSqls.Add($@"select '{q.waterIntakingType}' Type,  b.指标名称, sum(统计值) 统计值, 统计时间 from {waterIntaking.AccountTableName} a
                            inner join {waterIntaking.StatisticTableName} b  on a.编码 = b.设备编码
                            where a.父设备编码 = @code and b.指标名称 in {name} {lastSql}
                            group by 指标名称, 统计时间");
                }
                else
                {
                    // Any key that is neither the waterworks nor the intake type is the supply
                    // type, queried the same way as intake children.
                    sqls.Add($@"select '{q.waterSupplyType}' Type, 编码,CASE WHEN ISNULL(a.设备简称,'') != '' THEN a.设备简称 ELSE a.设备名称 END AS 设备名称,-1 总液位,-1 总体积, b.指标名称, 统计值,  统计时间 from 
                                           {waterSupply.AccountTableName} a
                                         left join {waterSupply.StatisticTableName} b  on a.编码 = b.设备编码  
                                         and b.指标名称 in {name} {sql}
                                        where a.父设备编码 = @code");
                    infoSqls.Add($@"select '{q.waterSupplyType}' Type,  b.指标名称, sum(统计值) 统计值, 统计时间 from {waterSupply.AccountTableName} a
                            inner join {waterSupply.StatisticTableName} b  on a.编码 = b.设备编码
                            where a.父设备编码 = @code and b.指标名称 in {name} {lastSql}
                            group by 指标名称, 统计时间");
                }
            }

            // Child-type sensors belong to child stations, so their units are looked up through
            // stations whose PID is the station with code @code.
            var temp = indicators.Where(x => x.deviceType != q.waterWorksType);
            if (temp.Any())
            {
                var names = temp.Select(x => x.sensors);
                var name = "('" + string.Join(",", names).Replace(",", "','") + "')";
                units.Add($@"select sen.Name, DecimalPoint, Unit from SCADA_Station psta
                                    inner join SCADA_Station sta on psta.Id = sta.PID
                                    inner join SCADA_Sensor sen on sen.StationID = sta.ID
                                    inner join SCADA_SensorType type on type.ID = sen.SensorTypeID
                                    where psta.code = @code and sen.Name in {name}");
            }

            var result = new WaterLoss();
            // The three union queries run as one batch separated by semicolons, giving detail
            // rows, earlier-period sums and sensor units in that order; only @code is passed as a
            // parameter.
            var (resultDetail, infos, sensorTypes) = await _dapperService
                .QueryMultipeAsync<WaterWorksRetrun, WaterWorksRetrun, SensorType>(
                    string.Join(" union all ", sqls) + @"
 ; 
" + string.Join(" union all ", infoSqls) + @"
 ; 
" + string.Join(" union all ", units), new { code = q.code });
            // When nothing matched @code and no row came back at all, an empty WaterLoss is
            // returned.
            if (!resultDetail.Any())
            {
                return result;
            }
            level = null;
            volume = null;
            // Used for any sensor without a unit row: cubic metres, rounded to 2 decimals.
            var defaulfUnit = new SensorType()
            {
                Unit = "m³",
                DecimalPoint = 2
            };
            foreach (var item in deviceTypes)
            {
                // Rows that the left joins produced without statistics are excluded, so a type
                // whose devices have no values falls into the reset branch.
                var tmp = resultDetail.Where(x => x.Type == item.Key && x.统计值.HasValue);
                // With no data for this type, the lists this type fills are reset to named but
                // empty entries; the lists of the other types are kept.
                if (!tmp.Any())
                {
                    if (item.Key == q.waterWorksType)
                        result.reservoirList = indicators.First(x => x.name == bIndicators[0]).sensors.Split(",").Select(x => new reservoir() { name = x }).ToList();
                    if (item.Key == q.waterIntakingType || (item.Key == q.waterWorksType && waterIntaking == null))
                        result.waterIntakingList = indicators.First(x => x.name == bIndicators[1]).sensors
                        .Split(",").Select(x => new WaterLossDetail() { name = x }).ToList();
                    if (item.Key == q.waterSupplyType || (item.Key == q.waterWorksType && waterSupply == null))
                        result.waterSupplyList = indicators.First(x => x.name == bIndicators[2]).sensors
                        .Split(",").Select(x => new WaterLossDetail() { name = x }).ToList();
                }
                else if (item.Key == q.waterWorksType)
                {
                    // Level rows are those whose indicator is among the sensors of the level
                    // indicator.
                    var waterDatas = tmp.Where(x =>
                        indicators.First(a => a.name == bIndicators[0]).sensors.Split(',').Contains(x.指标名称));
                    if (waterDatas != null && waterDatas.Count() > 0)
                    {
                        // Every waterworks row repeats the account row's totals, so the first row
                        // supplies them.
                        level = tmp.First().总液位;
                        volume = tmp.First().总体积;
                        result.reservoirList = waterDatas.OrderBy(x => x.统计时间).GroupBy(x => x.指标名称).Select(x =>
                        {
                            var pool = new reservoir() { name = x.Key };
                            // A tank's level change is its latest value minus its earliest, taken
                            // after ordering by time.
                            pool.level = (x.Last().统计值 - x.First().统计值).ToDouble();
                            pool.values = x.Select(y => new PT() { pt = y.统计时间, pv = y.统计值 }).ToList();
                            if (level.HasValue && level != 0 && volume.HasValue)
                            {
                                // The change is scaled by volume per unit of level: a change of
                                // 0.5 with total level 5 and total volume 2000 gives 200, and the
                                // tanks' values add up in reservoirChange. This runs only when
                                // ToList enumerates the Select, and it skips the volume when total
                                // level is missing or zero.
                                pool.retain = (pool.level / level * volume).ToDouble();
                                if (!result.reservoirChange.HasValue)
                                {
                                    result.reservoirChange = pool.retain;
                                }
                                else
                                {
                                    result.reservoirChange += pool.retain;
                                }
                            }
                            return pool;
                        }).ToList();

                    }
                    // With no intake child type, the intake sensors sit on the waterworks itself
                    // and are summed per indicator.
                    if (waterIntaking == null)//单独选择了清水池
                    {
                        var takeWaters = tmp.Where(x =>
                           indicators.First(a => a.name == bIndicators[1]).sensors.Split(',').Contains(x.指标名称));
                        if (takeWaters != null && takeWaters.Count() > 0)
                        {
                            // The total is set before ToList runs the Select, so each share below
                            // divides by the full sum.
                            result.totalWaterIntak = takeWaters.Sum(x => x.统计值);
                            result.waterIntakingList = takeWaters.ToList().GroupBy(x => x.指标名称).Select(x =>
                            {
                                var item = new WaterLossDetail() { name = x.Key };
                                var unit = sensorTypes.FirstOrDefault(i => i.name == item.name) ?? defaulfUnit;
                                item.details = new List<detailM>() {
                                    new detailM(){
                                        name="取水量",
                                        value=x.Sum(y=>y.统计值).ToDouble(unit.DecimalPoint),
                                        unit=unit.Unit
                                    }
                                };
                                if (result.totalWaterIntak.HasValue && result.totalWaterIntak > 0)
                                {
                                    // The share uses the rounded amount: amounts of 30 and 70 give
                                    // a total of 100 and shares of 0.3 and 0.7.
                                    item.rate = (item.details[0].value / result.totalWaterIntak).ToDouble();
                                }
                                return item;
                            }).ToList();
                        }
                    }
                    // Mirrors the intake branch for supply sensors on the waterworks, naming each
                    // amount 供水量.
                    if (waterSupply == null)
                    {
                        var supplyWaters = tmp.Where(x =>
                            indicators.First(a => a.name == bIndicators[2]).sensors.Split(',').Contains(x.指标名称));
                        if (supplyWaters != null && supplyWaters.Count() > 0)
                        {
                            result.totalWaterSupply = supplyWaters.Sum(x => x.统计值);
                            result.waterSupplyList = supplyWaters.ToList().GroupBy(x => x.指标名称).Select(x =>
                            {
                                var item = new WaterLossDetail() { name = x.Key };
                                var unit = sensorTypes.FirstOrDefault(i => i.name == item.name) ?? defaulfUnit;
                                item.details = new List<detailM>() {
                                    new detailM(){
                                        name="供水量",
                                        value=x.Sum(y=>y.统计值).ToDouble(unit.DecimalPoint),
                                        unit=unit.Unit
                                    }
                                };
                                if (result.totalWaterSupply.HasValue && result.totalWaterSupply > 0)
                                {
                                    item.rate = (item.details[0].value / result.totalWaterSupply).ToDouble();
                                }
                                return item;
                            }).ToList();
                        }
                    }
                }
                else if (item.Key == q.waterIntakingType)
                {
                    // The intake total takes every row whose indicator name contains 取水, across
                    // all child devices; other indicators of these devices still appear in the
                    // details.
                    result.totalWaterIntak = tmp.Where(x => x.指标名称.Contains("取水"))?.Sum(x => x.统计值);
                    // One entry per device, keyed by code and display name, with one detail per
                    // indicator summed over the window and rounded to that sensor's decimals.
                    result.waterIntakingList = tmp.ToList().GroupBy(x => new { x.编码, x.设备名称 }).Select(x =>
                    {
                        var item = new WaterLossDetail() { code = x.Key.编码, name = x.Key.设备名称 };
                        item.details = x.GroupBy(i => i.指标名称).Select(y =>
                        {
                            var unit = sensorTypes.FirstOrDefault(t => t.name == y.Key) ?? defaulfUnit;
                            var tmp = new detailM() { name = y.Key };
                            tmp.value = y?.Sum(z => z.统计值).ToDouble(unit.DecimalPoint);
                            tmp.unit = unit.Unit;
                            return tmp;
                        }).ToList();
                        if (result.totalWaterIntak.HasValue && result.totalWaterIntak > 0)
                        {
                            // A device with no indicator containing "取水" has a share of 0.
                            item.rate = (item.details.FirstOrDefault(w => w.name.Contains("取水"))?.value / result.totalWaterIntak).ToDouble();
                        }
                        return item;
                    }).ToList();
                }
                else
                {
                    // Supply children are handled like intake children, matching on 供水 instead.
                    result.totalWaterSupply = tmp.Where(x => x.指标名称.Contains("供水"))?.Sum(x => x.统计值);
                    result.waterSupplyList = tmp.ToList().GroupBy(x => new { x.编码, x.设备名称 }).Select(x =>
                    {
                        var item = new WaterLossDetail() { code = x.Key.编码, name = x.Key.设备名称 };
                        item.details = x.GroupBy(i => i.指标名称).Select(y =>
                        {
                            var unit = sensorTypes.FirstOrDefault(t => t.name == y.Key) ?? defaulfUnit;
                            var tmp = new detailM() { name = y.Key };
                            tmp.value = y?.Sum(z => z.统计值).ToDouble(unit.DecimalPoint);
                            tmp.unit = unit.Unit;
                            return tmp;
                        }).ToList();
                        if (result.totalWaterSupply.HasValue && result.totalWaterSupply > 0)
                        {
                            // A device with no indicator containing "供水" has a share of 0.
                            item.rate = (item.details.FirstOrDefault(w => w.name.Contains("供水"))?.value / result.totalWaterSupply).ToDouble();
                        }
                        return item;
                    }).ToList();
                }
            }
            // The curve groups rows of all device types by time. Rows without statistics have a
            // null time and form their own group; that group, like any group with no values, gets
            // the four series with empty values.
            result.curveDatas = resultDetail?.GroupBy(x => x.统计时间).Select(x =>
            {
                var item = new WaterLossQuxian();
                item.time = x.Key;
                var value = x.Where(z => z.统计值.HasValue);
                if (!value.Any())
                {
                    item.datas.Add(new detailM() { name = "清水池储水量", unit = "m³" });
                    item.datas.Add(new detailM() { name = "供水总量", unit = "m³" });
                    item.datas.Add(new detailM() { name = "取水总量", unit = "m³" });
                    item.datas.Add(new detailM() { name = "水量耗损", unit = "m³" });
                }
                else
                {
                    var reservoirWaters = value.Where(bp =>
                           indicators.First(a => a.name == bIndicators[0]).sensors.Split(',').Contains(bp.指标名称));
                    // Rows at this time point are split by the same sensor lists used for the
                    // totals above.
                    var takesWaters = value.Where(bp =>
                           indicators.First(a => a.name == bIndicators[1] && a.name.Contains("取水")).sensors.Split(',').Contains(bp.指标名称));
                    var supplyWaters = value.Where(bp =>
                        indicators.First(a => a.name == bIndicators[2] && a.name.Contains("供水")).sensors.Split(',').Contains(bp.指标名称));
                    Nullable<double> takeWats = null;
                    Nullable<double> supplyWats = null;
                    Nullable<double> cubage = null;
                    Nullable<double> cubageDiff = null;
                    if (reservoirWaters.Any() && level.HasValue && level != 0 && volume.HasValue)
                    {
                        // Storage at this time is the summed level values converted with the
                        // waterworks ratio: levels 2 and 3 with total level 10 and total volume
                        // 4000 give 2000.
                        var dlevel = reservoirWaters.Sum(y => y.统计值) / level;
                        takeWats = (volume * dlevel).ToDouble();
                    }
                    if (supplyWaters.Any())
                    {
                        supplyWats = supplyWaters.Sum(y => y.统计值).ToDouble();
                    }
                    if (takesWaters.Any())
                    {
                        cubage = takesWaters.Sum(y => y.统计值).ToDouble();
                    }
                    if (cubage.HasValue)
                    {
                        // Loss at a time point is intake minus supply minus storage. It is
                        // computed only when intake exists, and the lifted subtraction is null
                        // when supply or storage is missing.
                        cubageDiff = (cubage - supplyWats - takeWats).ToDouble();
                    }
                    item.datas.Add(new detailM() { name = "清水池储水量", value = takeWats, unit = "m³" });
                    item.datas.Add(new detailM() { name = "供水总量", value = supplyWats, unit = "m³" });
                    item.datas.Add(new detailM() { name = "取水总量", value = cubage, unit = "m³" });
                    item.datas.Add(new detailM() { name = "水量耗损", value = cubageDiff, unit = "m³" });
                }
                return item;
            }).ToList();
            //同比
            var tqData = infos.Where(x => x.统计值.HasValue && indicators.First(a => a.name == bIndicators[2]).sensors.Split(',').Contains(x.指标名称));
            // Earlier-period totals are set only when the matching current total exists; otherwise
            // they stay null, and so does the loss comparison below.
            Nullable<double> lastSupply = null;//上期供水量
            Nullable<double> lastIntak = null;//上期取水量
            if (tqData != null && tqData.Count() > 0)
            {
                if (result.totalWaterSupply.HasValue)
                {
                    lastSupply = tqData.Sum(x => x.统计值);
                    // Relative change against the earlier period: 1100 now against 1000 before
                    // gives 0.1.
                    result.supplyYOY = ((result.totalWaterSupply - lastSupply) / lastSupply).ToDouble();
                }
            }
            tqData = infos.Where(x => x.统计值.HasValue && indicators.First(a => a.name == bIndicators[1]).sensors.Split(',').Contains(x.指标名称));
            if (tqData != null && tqData.Count() > 0)
            {
                if (result.totalWaterIntak.HasValue)
                {
                    lastIntak = tqData.Sum(x => x.统计值);
                    result.intakYOY = ((result.totalWaterIntak - lastIntak) / lastIntak).ToDouble();
                }
            }


            if (result.totalWaterIntak.HasValue)
            {
                // Loss is intake minus supply minus reservoir change; a null supply or reservoir
                // change makes the lifted result null.
                result.totalLoss = (result.totalWaterIntak - result.totalWaterSupply - result.reservoirChange).ToDoubleNull();
            }
            if (result.totalWaterIntak.HasValue && result.totalWaterIntak.Value > 0)
            {
                // Loss rate is the loss as a share of intake: a loss of 50 on an intake of 1000
                // gives 0.05.
                result.lossRate = (result.totalLoss / result.totalWaterIntak).ToDoubleNull();
            }
            //同比计算
            var wats = infos.Where(x =>
                         indicators.First(a => a.name == bIndicators[0]).sensors.Split(',').Contains(x.指标名称));

            // The earlier level rows must sum to a positive value, and the current total level
            // must be positive, before the loss comparison runs.
            if (wats != null)
            {
                var tt = wats.Sum(s => s.统计值);
                if (tt.HasValue && tt.Value > 0 && level.HasValue && level.Value > 0 && tt.Value > 0)
                {
                    if (result.totalLoss.HasValue)
                    {
                        // The earlier loss is built as totalLoss is: previous intake − supply −
                        // reservoir change (each tank's last level minus its first), converted with
                        // the current period's total level and total volume.
                        Nullable<double> t = lastIntak - lastSupply - wats.OrderBy(x => x.统计时间).GroupBy(x => x.指标名称).Sum(x => x.Last().统计值 - x.First().统计值) * volume / level;
                        // lossYOY is the relative change of the loss: 50 now against 40 before
                        // gives 0.25.
                        result.lossYOY = ((result.totalLoss - t) / t).ToDouble();
                    }
                }
            }
            return result;
        }
    }
}
