/*
 * Builds SQL Server reports of water and electricity use per device: overall totals and their
 * ratio (DSDH), a distribution of devices over DSDH bands, a paged ranking, per-period series, a
 * paged run-situation list with alarm counts and run hours, and per-device series for a given list
 * of codes. Most public methods get the device type's account and statistic tables through
 * GetSelfDeviceTypeConfig, add permission, search and period filters to SQL text, pivot the
 * indicator rows into water and electricity columns, and run the statement through IDapperService.
 * Results are then rounded to decimal places that are either read per sensor type or passed in.
 * The names argument carries the water indicator first and the electricity indicator second. No
 * state is kept between calls beyond the injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using System.Collections;
using SqlSugar;
using DbType = Panda.ConfCenter.DBType;
using Panda.Monitor.ApplicationCore;
using System.Data;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Holds only the four injected services in readonly fields. Every method builds its own SQL
    /// and its own parameter object per call.
    /// </summary>
    public class WaterElecUsedService : IWaterElecUsedService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// Source of decimal places per sensor type name. The list and rank methods use it to round
        /// water and electricity totals.
        /// </summary>
        private readonly IScadaSensorTypeRepository _scadaSensorTypeRepository;
        /// <summary>
        /// Supplies the per-device-type configuration (account table, statistic table, parent
        /// device type) and the permission SQL fragment for a user.
        /// </summary>
        private readonly IBusinessService _businessService;
        /// <summary>
        /// Runs every SQL statement in this class. It also does the column-existence checks and
        /// wraps queries for paging.
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// Consulted only when WaterElectUsedInfos receives no indicator names, to find the
        /// configured water and electricity indicators for the device type.
        /// </summary>
        private readonly IDeviceIndicatorConfigService _deviceIndicatorConfigService;
        public WaterElecUsedService(IDapperService dapperService, IBusinessService businessService,
            IScadaSensorTypeRepository scadaSensorTypeRepository, IDeviceIndicatorConfigService deviceIndicatorConfigService)
        {
            _dapperService = dapperService;
            _businessService = businessService;
            _scadaSensorTypeRepository = scadaSensorTypeRepository;
            _deviceIndicatorConfigService = deviceIndicatorConfigService;
        }
        /// <summary>
        /// 获取水电耗统计
        /// </summary>
        public async Task<DeviceDataSum> GetWaterElectUsedSum(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys,string names)
        {
            // Reuses the per-device list, so the totals add values that were already rounded to
            // each sensor's decimal places, with negative statistics already clamped to 0.
            var data = await GetWaterElecUsedList(deviceType, dateType, dateFrom, dateTo, userID, userAccess, querys, names);
            var deviceDataSum = new DeviceDataSum();
            deviceDataSum.WaterSum = data.Sum(s => s.WaterUsed);
            deviceDataSum.ElectSum = data.Sum(s => s.ElecUsed);
            // The ratio is total electricity over total water to 4 places; for example, ElectSum
            // 50 and WaterSum 200 give 0.25. A zero water total skips the division and leaves DSDH
            // at its default.
            if (deviceDataSum.WaterSum != 0)
                deviceDataSum.DSDH = Math.Round((double)deviceDataSum.ElectSum / (double)deviceDataSum.WaterSum, 4);
            return deviceDataSum;
        }
        /// <summary>
        /// 获取水电耗列表
        /// </summary>
        private async Task<IEnumerable<WaterElecStatic>> GetWaterElecUsedList(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names)
        {
            // names must be "water,electricity" in that order. A value without a comma makes the
            // second index throw.
            var waterSensorName = names.Split(',')[0];
            var elecSensorName = names.Split(',')[1];
            string q = "", filter = "";
            // Permission filtering applies only for a positive user with userAccess set. The
            // returned fragment is placed inside IN (...) and matches either the device code or
            // its parent code. An empty fragment adds no restriction.
            if (userID > 0 & userAccess == true)
            {
                var queryStr = await _businessService.GetPermissionSql(userID);
                if (queryStr != "")
                {
                    q += " and (编码 in (" + queryStr + ") or 父设备编码 in (" + queryStr + "))";
                }
            }
            // The like pattern is wrapped in % when the parameters are built below, so the search
            // text matches anywhere in the full name or the short name.
            if (!string.IsNullOrWhiteSpace(querys))
                q += " and (设备名称 like @querys or 设备简称 like @querys)";

            // Limits statistic rows to the two indicators and to 'Sub' rows. Dapper expands @names
            // from the array passed below.
            filter += " and 指标名称 in @names and 统计类型='Sub'";
            // dateType picks the statistic period and cuts both bounds to the text form of 统计时间 so
            // the string BETWEEN compares like with like. 'year' reads monthly rows as yyyy-MM,
            // 'day' reads hourly rows as yyyy-MM-dd HH, and any other value reads daily rows as
            // yyyy-MM-dd. Convert.ToDateTime throws on text it cannot parse.
            switch (dateType)
            {
                case "year":
                    filter += " and 统计周期 = '月'";
                    dateFrom = Convert.ToDateTime(dateFrom).ToString("yyyy-MM");
                    dateTo = Convert.ToDateTime(dateTo).ToString("yyyy-MM");
                    break;
                case "day":
                    filter += " and 统计周期='小时'";
                    dateFrom = Convert.ToDateTime(dateFrom).ToString("yyyy-MM-dd HH");
                    dateTo = Convert.ToDateTime(dateTo).ToString("yyyy-MM-dd HH");
                    break;
                default:
                    filter += " and 统计周期='日'";
                    dateFrom = Convert.ToDateTime(dateFrom).ToString("yyyy-MM-dd");
                    dateTo = Convert.ToDateTime(dateTo).ToString("yyyy-MM-dd");
                    break;
            }
            var config = await _businessService.GetSelfDeviceTypeConfig(deviceType);
            // The inner query yields one row per device, indicator and period, with negative
            // statistic values turned into 0 before summing. The left join keeps devices that have
            // no statistic rows; their indicator values are null. Deleted devices and deleted
            // stations are excluded by the join conditions.
            string sql = "select 编码,指标名称,统计时间,(case when 统计值  < 0 then 0 else 统计值 end) 统计值 " +
            "from " + config.AccountTableName + " m JOIN SCADA_STATION st ON m.编码 = st.CODE and ISNULL(m.是否删除,0)=0 and ISNULL(st.是否删除,0)=0 " +
                        "left join (select * from " + config.StatisticTableName + " where 1=1 " + filter + " and 统计时间 between '" + dateFrom + "' and '" + dateTo + "') s on s.设备编码 = m.编码 where 1=1 " + q;
            // PIVOT turns the two indicator names into columns holding summed values. GROUP BY
            // then collapses the periods, so each device gets one row with total water and
            // electricity. QuoteName brackets the names because they become column identifiers.
            string strSql = "SELECT 编码 as DeviceCode,SUM(" + QuoteName(waterSensorName) + ") as WaterUsed,SUM(" + QuoteName(elecSensorName) + ") as ElecUsed FROM " +
                    "(" + sql + ")P " + "" +
                    "PIVOT  " +
                    "( " +
                    "SUM(统计值) FOR" +
                    " p.指标名称 IN (" + QuoteName(waterSensorName) + "," + QuoteName(elecSensorName) + "))T" +
                    " GROUP BY 编码";
            // querys is sent as %querys%. When querys is blank, the clause that uses it is not
            // added, so the parameter has no effect.
            var dt = await _dapperService.QueryAsync<WaterElecStatic>(strSql, new { querys = "%" + querys + "%", names = new[] { waterSensorName, elecSensorName } });
            // A sensor that is missing, or that has no DecimalPoint, rounds to 0 places.
            var sensorDecimal = await _scadaSensorTypeRepository.QuerySensorDecimalAsync(new[] { waterSensorName, elecSensorName });
            int waterDecimal = 0, elecDecimal = 0;
            var waterSensor = sensorDecimal.FirstOrDefault(s => s.Name == waterSensorName);
            if (waterSensor != null && waterSensor.DecimalPoint.HasValue)
                waterDecimal = sensorDecimal.FirstOrDefault(s => s.Name == waterSensorName)?.DecimalPoint ?? 0;
            var elecSensor = sensorDecimal.FirstOrDefault(s => s.Name == elecSensorName);
            if (elecSensor != null && elecSensor.DecimalPoint.HasValue)
                elecDecimal = sensorDecimal.FirstOrDefault(s => s.Name == elecSensorName)?.DecimalPoint ?? 0;

            // Null rows are dropped before the rounding loop.
            dt = dt.Where(s => s != null);
            foreach (var item in dt)
            {
                // Null sums, which come from devices with no statistics, become 0 here, so callers
                // get numbers. DSDH per device is electricity over water to 3 places; for example,
                // 50 and 200 give 0.25. Zero water leaves DSDH unset.
                item.WaterUsed = Math.Round(item.WaterUsed ?? 0, waterDecimal);
                item.ElecUsed = Math.Round(item.ElecUsed ?? 0, elecDecimal);
                if (item.WaterUsed != 0)
                    item.DSDH = Math.Round((double)item.ElecUsed / (double)item.WaterUsed, 3);
            }
            return dt;
        }

        /// <summary>
        /// 获取地电耗分布
        /// </summary>
        public async Task<List<EnergySection>> GetDeviceEnergyType(string deviceType, float[] energyType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys,string names)
        {
            //获取单耗
            var info = await GetWaterElecUsedList(deviceType, dateType, dateFrom, dateTo, userID, userAccess, querys, names);
            //对区间数组排序
            energyType = energyType.OrderBy(e => e).ToArray();
            //转化为区间描述
            var rangArr = TransformToScope(energyType);
            // Pairs each device's DSDH with the label of the band it falls in. The labels are
            // built exactly as TransformToScope builds them, so the two can be matched by string
            // below.
            List<EnergySection> list = new List<EnergySection>();
            //获取单耗的区间
            foreach (var item in info)
            {
                string scope = "";
                double avgEnergy = (double)item.DSDH;
                // With bounds [1,2,3]: DSDH 0.5 gives -1 and an empty label; exactly 1 gives index
                // 0 and label "1"; 1.5 gives index 1 and label "1-2"; 2.5 gives "2-3"; 5 gives
                // int.MaxValue and label "3". An empty label matches no band, so such devices are
                // left out of the counts.
                var index = GetMaxIndex(energyType, avgEnergy);
                switch (index)
                {
                    case -1:
                        scope = "";
                        break;
                    case 0:
                        scope = energyType[0].ToString();
                        break;
                    case int.MaxValue:
                        scope = energyType.Last().ToString();
                        break;
                    default:
                        scope = energyType[index - 1].ToString() + "-" + energyType[index].ToString();
                        break;
                }
                list.Add(new EnergySection()
                {
                    Section = scope,
                    AvgEnergy = avgEnergy
                });
            }
            //分成统计
            var energySection = new List<EnergySection>();
            // Produces one entry per band label in ascending order, including bands that no device
            // falls in. Those keep the default Num and AvgEnergy.
            for (int i = 0; i < rangArr.Length; i++)
            {
                string scope = rangArr[i];
                EnergySection energy = new EnergySection();
                energy.Section = scope;
                if (list.Any(e => e.Section == scope))
                {
                    // Num counts the devices in the band. AvgEnergy is their mean DSDH to 3
                    // places, with halves rounded away from zero. For example, 1.5 and 1.8 in band
                    // "1-2" give Num 2 and AvgEnergy 1.65.
                    energy.Num = list.Count(e => e.Section == scope);
                    energy.AvgEnergy = Math.Round(list.Where(e => e.Section == scope).Average(e => e.AvgEnergy), 3, MidpointRounding.AwayFromZero);
                }
                energySection.Add(energy);
            }
            return energySection;
        }
        /// <summary>
        /// 获取值在区间的下标
        /// </summary>
        /// <param name="sortedArray">区间数组(必须排序)</param>
        /// <param name="num">值</param>
        private int GetMaxIndex(float[] sortedArray, double num)
        {
            // Returns -1 below the first bound, the first index whose bound is at least num, or
            // int.MaxValue above the last bound. The array must be sorted ascending and must not
            // be empty, because sortedArray[0] is read first.
            float minValue = sortedArray[0];
            if (num < minValue)
            {
                return -1;
            }

            for (int i = 0; i < sortedArray.Length; i++)
            {
                float currentMin = sortedArray[i];
                // Bands are closed on the upper side: a value equal to a bound lands in the band
                // that ends at that bound.
                if (num <= currentMin)
                {
                    return i;
                }
            }
            return int.MaxValue;
        }
        /// <summary>
        /// 将区间数组转化为区间
        /// </summary>
        /// <param name="sortedArray">排序后的区间数组</param>
        private string[] TransformToScope(float[] sortedArray)
        {
            // Produces length+1 labels: the first bound alone, each adjacent pair as "a-b", and
            // the last bound alone for values above it. For [1,2,3] the result is "1", "1-2",
            // "2-3", "3".
            int length = sortedArray.Length;
            string[] rangArr = new string[length + 1];
            for (int i = 0; i < length; i++)
            {
                if (i == 0)
                {
                    rangArr[i] = sortedArray[i].ToString();
                }
                else if (i == length - 1)
                {
                    // On the last bound the loop also writes the extra trailing label, which is
                    // why the array has one more slot than there are bounds.
                    rangArr[i] = sortedArray[i - 1].ToString() + "-" + sortedArray[i].ToString();
                    rangArr[i + 1] = sortedArray[i].ToString();
                }
                else
                {
                    rangArr[i] = sortedArray[i - 1].ToString() + "-" + sortedArray[i].ToString();
                }
            }
            return rangArr;
        }
        private static string QuoteName(string name)
        {
            // Bracket-quotes a SQL Server identifier and doubles any ']' inside it, so the name
            // stays one identifier; for example, a]b becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }
        private static string ToOrderBy(string sortInfo)
        {
            // Turns a comma-separated sort spec into a quoted ORDER BY list. Each part is a
            // column, optionally dotted, followed by an optional asc or desc; "DeviceName desc,
            // T.Code" becomes "[DeviceName] desc,[T].[Code]". A part with three or more words, or
            // with a second word other than asc or desc, throws. Blank parts are skipped, so a
            // spec of only blanks yields an empty string.
            var items = new List<string>();
            foreach (var part in sortInfo.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var tokens = part.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                    continue;
                if (tokens.Length > 2 || (tokens.Length == 2 && !tokens[1].Equals("asc", StringComparison.OrdinalIgnoreCase) && !tokens[1].Equals("desc", StringComparison.OrdinalIgnoreCase)))
                    throw new Exception("排序参数错误");
                var column = string.Join(".", tokens[0].Split('.').Select(QuoteName));
                // The direction word is kept as typed, in any letter case.
                items.Add(tokens.Length == 2 ? column + " " + tokens[1] : column);
            }
            return string.Join(",", items);
        }
        public async Task<PagedList<WaterElectUsedInfo>> GetWaterElectRankReport(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode,
            string queryInfo, string sortInfo, string fields, int pageIndex, int pageSize,string names)
        {
            // names is split as in GetWaterElecUsedList: water first, electricity second, and a
            // value without a comma throws.
            var waterSensorName = names.Split(',')[0];
            var elecSensorName = names.Split(',')[1];
            int totalRcdNum = 0;
            List<WaterElectUsedInfo> infos = new List<WaterElectUsedInfo>();
            // All four of these must be non-blank before any database call is made.
            if (string.IsNullOrWhiteSpace(deviceType) || string.IsNullOrWhiteSpace(dateType) || string.IsNullOrWhiteSpace(dateFrom) || string.IsNullOrWhiteSpace(dateTo))
                throw new Exception("请输入正确的参数!");
            string sql = "", sql1 = "", filter = "", filter1 = "";
            var config = await _businessService.GetSelfDeviceTypeConfig(deviceType);

            //判断是否有厂家字段
            bool producerExist = await _dapperService.ExistColumn(config.AccountTableName, "厂家");
            //自定义字段
            var fieldsList = new List<string>();
            if (!string.IsNullOrEmpty(fields))
            {
                // Any names that appear in the string returned by ExistColumns are removed from
                // fields. Only the remaining names are selected as extra columns and reported in
                // Info.
                var noCol = await _dapperService.ExistColumns(config.AccountTableName, fields, true);
                var noColList = string.IsNullOrEmpty(noCol) ? new List<string>() : noCol.Split(',').ToList();
                fieldsList = fields.Split(',').ToList().Where(c => !noColList.Contains(c)).ToList();

            }
            if (userID > 0 & userAccess == true)
            {
                var queryStr = await _businessService.GetPermissionSql(userID);
                if (queryStr != "")
                {
                    // Without a parent device type the permission fragment filters on the device
                    // code; with one it filters on the parent device code.
                    filter += string.IsNullOrWhiteSpace(config.ParentDeviceType) ? " and 编码 in (" + queryStr + ") " : " and  父设备编码 in (" + queryStr + ")";
                }
            }
            if (!string.IsNullOrWhiteSpace(deviceCode))
            {
                // deviceCode is passed as the array DBTool.ToStringArray makes from it, and Dapper
                // expands that array for the IN clause.
                filter += " and 编码 in @deviceCode";
            }
            if (!string.IsNullOrWhiteSpace(queryInfo))
            {
                if (producerExist)
                    filter += " and (设备名称 like @queryInfo or 设备简称 like  @queryInfo or 厂家 like  @queryInfo)";
                else
                    filter += " and (设备名称 like @queryInfo or 设备简称 like  @queryInfo)";
            }
            // The total for paging is counted separately, from the account table with the same
            // device filters.
            sql = "select 编码  from " + config.AccountTableName + " where ISNULL(是否删除,0)=0 " + filter;
            // One parameter object serves both the count query and the data query.
            var sqlParam = new { deviceCode = DBTool.ToStringArray(deviceCode), queryInfo = "%" + queryInfo + "%", dateFrom, dateTo, names = new[] { waterSensorName, elecSensorName } };
            totalRcdNum = await _dapperService.QueryCountAsync(sql, sqlParam);

            //过滤条件
            filter1 += " and 指标名称 in @names and 统计类型='Sub'";
            // For each dateType, the statistic filter keeps rows between the bounds cut to the
            // period's text length: 7 characters for yyyy-mm, 13 for yyyy-mm-dd hh, 10 for
            // yyyy-mm-dd. sql becomes a period generator: DATEADD steps from @dateFrom by month,
            // hour or day using the numbers of master..spt_values rows of type 'P', while the
            // result stays at or before @dateTo. The CONVERT style 120 text is cut to the same
            // length, so it equals 统计时间.
            switch (dateType)
            {
                case "year":
                    filter1 += " and 统计周期 = '月' and 统计时间 >= SUBSTRING(@dateFrom,1,7) and 统计时间 <= SUBSTRING(@dateTo,1,7)";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@dateFrom),120),1,7) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@dateFrom) <= @dateTo";
                    break;
                case "day":
                    filter1 += " and 统计周期='小时' and 统计时间 >= SUBSTRING(@dateFrom,1,13) and 统计时间 <= SUBSTRING(@dateTo,1,13)";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@dateFrom),120),1,13) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR,number,@dateFrom) <= @dateTo";
                    break;
                default:
                    filter1 += " and 统计周期='日' and 统计时间 >= SUBSTRING(@dateFrom,1,10) and 统计时间 <= SUBSTRING(@dateTo,1,10)";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@dateFrom),120),1,10) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@dateFrom) <= @dateTo";
                    break;
            }
            // Reads the raw statistic rows; the pivot built below turns them into one column per
            // indicator.
            sql1 = "select 设备编码,指标名称,统计时间,统计值 from " + config.StatisticTableName + " where 1=1 " + filter1;

            // Is either empty or starts with a comma, so it can be appended to any select list;
            // for example, fields A,B give ",[A],[B]".
            string extraCols = fieldsList.Count > 0 ? "," + string.Join(",", fieldsList.Select(QuoteName)) : "";
            // Supplies the 厂家 column of the inner select, either the real column or an
            // empty-string literal, followed by the extra columns.
            string producer = producerExist ? ",厂家 " + extraCols : ",'' 厂家 " + extraCols;
            string waterCol = QuoteName(waterSensorName), elecCol = QuoteName(elecSensorName);
            // Reading from inner to outer: period rows crossed with the filtered account table
            // give one row per device per period. The station join drops devices without a live
            // station. Pivoted statistics attach by device and period text. The grouping sums
            // water and electricity per device, and the outer select derives Energy. Energy is
            // elect/water to 3 places when water is non-zero and electricity is present, null when
            // both are null, and 0 otherwise; for example, water 200 and elect 50 give 0.250. The
            // Replace call prefixes the extra columns with T1, as in ",T1.[A]".
            sql = "select 编码 as DeviceCode,设备名称 as DeviceName,设备简称 as ShortName,厂家 as Producer,Water " + extraCols + ",Elect,case when water is null and elect is not null then 0\r\n                    when water is null and elect is null then null \r\n                    when water is not null and water != 0 and elect is not null then cast(elect/water as decimal(18,3)) \r\n                    when water is not null and water != 0 and elect is null then 0 when water=0 then 0 end Energy from (\r\n                    select 编码,设备名称,设备简称,厂家 " + extraCols + ",SUM(" + waterCol + ") water,SUM(" + elecCol + ") elect from (\r\n                    select 日期,编码,设备名称,设备简称,厂家 " + extraCols.Replace(",", ",T1.") + ",统计时间," + waterCol + "," + elecCol + "\r\n                    from (\r\n                    select 日期,编码,设备名称,设备简称" + producer + " from (" + sql + ") t1," + config.AccountTableName +
@" where ISNULL(是否删除,0)=0 " + filter + ") T1\r\n                    JOIN SCADA_Station T3 on T1.编码 = T3.CODE and ISNULL(是否删除,0)=0\r\n                    left join (SELECT * FROM (" + sql1 + ") AS P\r\n                    PIVOT \r\n                    (\r\n                        SUM(统计值) FOR \r\n                        p.指标名称 IN (" + waterCol + "," + elecCol + @")
                    ) AS T) T2 
                    on T1.编码 = T2.设备编码 and T1.日期 = T2.统计时间
                    )T group by 编码,设备名称,设备简称,厂家 " + extraCols + ")A";
            var dt1 = new DataTable();
            // Paging applies only when both pageIndex and pageSize are positive. A blank sortInfo
            // sorts by DeviceCode; any other spec goes through ToOrderBy quoting. Without paging,
            // the statement runs with no ORDER BY.
            if (pageIndex > 0 && pageSize > 0)
            {
                string s = string.IsNullOrWhiteSpace(sortInfo) ? "DeviceCode asc" : ToOrderBy(sortInfo);
                dt1 = await _dapperService.QueryAsync(_dapperService.GetPageSql(sql,s, pageIndex, pageSize), sqlParam);
            }
            else
                dt1 = await _dapperService.QueryAsync(sql, sqlParam);

            // Decimal places for both sensors; a sensor that is missing, or that has no
            // DecimalPoint, rounds to 0 places.
            var sensorDecimal = await _scadaSensorTypeRepository.QuerySensorDecimalAsync(new[] { waterSensorName, elecSensorName });

            int waterDecimal = 0, elecDecimal = 0;
            var waterSensor = sensorDecimal.FirstOrDefault(s => s.Name == waterSensorName);
            if (waterSensor != null && waterSensor.DecimalPoint.HasValue)
                waterDecimal = sensorDecimal.FirstOrDefault(s => s.Name == waterSensorName)?.DecimalPoint ?? 0;
            var elecSensor = sensorDecimal.FirstOrDefault(s => s.Name == elecSensorName);
            if (elecSensor != null && elecSensor.DecimalPoint.HasValue)
                elecDecimal = sensorDecimal.FirstOrDefault(s => s.Name == elecSensorName)?.DecimalPoint ?? 0;



            // Each row becomes a WaterElectUsedInfo entry keyed by device code. A repeated code
            // keeps its first row, and rows with an empty code are skipped.
            foreach (DataRow dr in dt1.Rows)
            {
                string code = DBTool.ToString(dr["DeviceCode"]);
                WaterElectUsedInfo item = infos.Find(a => a.DeviceCode == code);
                if (item == null && code != "")
                {
                    item = new WaterElectUsedInfo();
                    item.DeviceCode = DBTool.ToString(dr["DeviceCode"]);
                    item.DeviceName = DBTool.ToString(dr["DeviceName"]);
                    // A blank ShortName falls back to DeviceName.
                    item.DeviceShortName = !string.IsNullOrWhiteSpace(DBTool.ToString(dr["ShortName"])) ? DBTool.ToString(dr["ShortName"]) : DBTool.ToString(dr["DeviceName"]);
                    item.Producer = DBTool.ToString(dr["Producer"]);
                    item.WaterDecimal = waterDecimal;
                    item.ElectDecimal = elecDecimal;
                    item.Info = new Dictionary<string, string>();
                    // Info holds each surviving extra field as text under its own name. This works
                    // because QuoteName makes the selected column carry that same name.
                    fieldsList.ForEach(col =>
                    {
                        item.Info.Add(col, DBTool.ToString(dr[col]));
                    });
                    // Water and electricity are set only when the cell holds a value, so devices
                    // without statistics keep null usage.
                    if (DBTool.ToDoubleNull(dr["Water"],0).HasValue)
                        item.WaterUsed = Math.Round(DBTool.ToDouble(dr["Water"],0), waterDecimal);
                    if (DBTool.ToDoubleNull(dr["Elect"],0).HasValue)
                        item.ElectUsed = Math.Round(DBTool.ToDouble(dr["Elect"],0), elecDecimal);
                    // A negative Energy value is reported as 0; any other value is rounded to 3
                    // places.
                    if ((DBTool.ToDoubleNull(dr["Energy"],0)).HasValue)
                        item.DSDH = (DBTool.ToDoubleNull(dr["Energy"],0)).Value < 0 ? 0 : Math.Round((double)(DBTool.ToDoubleNull(dr["Energy"],0)).Value, 3);
                    infos.Add(item);
                }
            }

            // The page carries the separately counted total, not the number of entries in infos.
            return new PagedList<WaterElectUsedInfo>(infos, pageIndex, pageSize, totalRcdNum);
        }
        public async Task<Dictionary<string, int>> GetSensorDecimal()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            // Looks up decimal places for two fixed sensor-type names and returns them keyed by
            // name. A name with no row is absent from the result.
            var sql = @"select Name,DecimalPoint from SCADA_SensorType where Name in ('出水累计流量','累计电量')";
            var resultList = await _dapperService.QueryAsync<SensorTypeM>(sql);
            foreach (var item in resultList)
            {
                var sensorName = item.Name;
                var decimalPoint = item.DecimalPoint;
                if (sensorName.Equals("出水累计流量"))
                {
                    // Dictionary.Add throws if the table has two rows with the same name.
                    result.Add("出水累计流量", decimalPoint);
                }
                else if (sensorName.Equals("累计电量"))
                {
                    result.Add("累计电量", decimalPoint);
                }
            }
            return result;
        }
        /// <summary>
        /// 获取累计水电耗信息
        /// </summary>
        public async Task<List<WaterElectUsedInfo>> WaterElectUsedInfos(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo,string names)
        {
            List<WaterElectUsedInfo> infos = new List<WaterElectUsedInfo>();
            string sql = "", sql1 = "", filter = "", filter1 = "";
            var config = await _businessService.GetSelfDeviceTypeConfig(deviceType);

            // When names is blank, the first indicator configured as 累流指标 and the first configured
            // as 累电指标 for this device type are used, with the literal names below as fallbacks.
            // Only the text before the first comma of each is kept.
            if (String.IsNullOrWhiteSpace(names))
            {
                List<DeviceIndicatorConfig> deviceIndicatorConfigs = _deviceIndicatorConfigService.GetDeviceIndicatorConfigs(deviceType, 1, 20).Result.list;

                var waterSensorNames = deviceIndicatorConfigs.Where(a => a.BusinessIndicator.Equals("累流指标")).Select(a=>a.IndicatorName).FirstOrDefault();
                var elecSensorNames = deviceIndicatorConfigs.Where(a => a.BusinessIndicator.Equals("累电指标")).Select(a=>a.IndicatorName).FirstOrDefault();
                if (string.IsNullOrWhiteSpace(elecSensorNames))
                {
                    elecSensorNames = "累计电量";
                }
                if (string.IsNullOrWhiteSpace(waterSensorNames))
                {
                    waterSensorNames = "出水累计流量";
                }
                names = waterSensorNames.Split(',')[0] + "," + elecSensorNames.Split(',')[0];//默认 出水累计流量,累计电量
            }

            // names must yield exactly two entries, water then electricity, or the method throws.
            string[] nameArr = DBTool.ToStringArray(names);
            if (nameArr == null || nameArr.Length != 2)
            {
                throw new Exception("names参数错误");
            }

            if (userID > 0 & userAccess == true)
            {
                var queryStr = await _businessService.GetPermissionSql(userID);
                if (queryStr != "")
                {
                    // Same permission rule as the rank report: filter on the device code without a
                    // parent type, on the parent code with one.
                    filter += string.IsNullOrWhiteSpace(config.ParentDeviceType) ? " and 编码 in (" + queryStr + ") " : " and  父设备编码 in (" + queryStr + ")";
                }
            }
            if (!string.IsNullOrWhiteSpace(deviceCode))
            {
                filter += " and 编码 in @deviceCode";
            }
            if (!string.IsNullOrWhiteSpace(queryInfo))
            {
                filter += " and (设备名称 like @queryInfo or 设备简称 like @queryInfo)";
            }



            // Unlike the rank report, the statistic rows are not cut to the date range here. The
            // join on 日期 = 统计时间 keeps only the periods that the generator produced.
            filter1 += " and 指标名称 in @names and 统计类型='Sub'";
            switch (dateType)
            {
                case "year":
                    filter1 += " and 统计周期 = '月'";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@dateFrom),120),1,7) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@dateFrom) <= @dateTo";
                    break;
                case "day":
                    filter1 += " and 统计周期='小时'";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@dateFrom),120),1,13) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR,number,@dateFrom) <=  @dateTo";
                    break;
                default:
                    filter1 += " and 统计周期='日'";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@dateFrom),120),1,10) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@dateFrom) <=  @dateTo";
                    break;
            }
            sql1 = "select 设备编码,指标名称,统计时间,统计值 from " + config.StatisticTableName + " where 1=1 " + filter1;
            // If the account table lacks 厂家, an empty-string column stands in for it, so Producer
            // is always selected.
            string producer = await _dapperService.ExistColumn(config.AccountTableName ?? "", "厂家") ? ",厂家" : ",'' 厂家";
            // Returns one row per device per generated period, ordered by device and then by
            // period. Periods with no statistics come back with null StatisticDate, water and
            // elect.
            sql = "select 日期 as Date,编码 as DeviceCode,设备名称 as DeviceName,设备简称 as ShortName,厂家 as Producer,统计时间 as StatisticDate," + QuoteName(nameArr[0]) + " water," + QuoteName(nameArr[1]) + @" elect from 
                    (select 日期,编码,设备名称,设备简称" + producer + " from (" + sql + ") t1," + config.AccountTableName + " where 1=1 and ISNULL(是否删除,0)=0 " + filter + @") T1
                    left join (SELECT * FROM (" + sql1 + @") AS P
                    PIVOT 
                    (
                        SUM(统计值) FOR 
                        p.指标名称 IN (" + string.Join(",", nameArr.Select(QuoteName)) + @")
                    ) AS T) T2 on T1.编码 = T2.设备编码 and T1.日期 = T2.统计时间
                    order by DeviceCode,Date";
            var dt = await _dapperService.QueryAsync<WaterElectUsedM>(sql, new { deviceCode = DBTool.ToStringArray(deviceCode), queryInfo = "%" + queryInfo + "%", dateFrom, dateTo, names = nameArr });
            var indicators = names.Split(',');
            // Decimal places come from sensors with these names through their sensor type,
            // skipping types without a DecimalPoint. FirstOrDefault takes the first match for each
            // name.
            var sensorDecimal = await _dapperService.QueryAsync<ScadaSensorType>(@" select distinct sType.DataKindID,sType.DecimalPoint,sType.Unit,sensor.Name
                                                    from scada_sensor sensor
                                                    left join SCADA_SensorType sType
                                                    on sensor.SensorTypeID = sType.ID
                                                    where sensor.Name in @indicators and sType.decimalPoint is not null", new { indicators });
            int waterDecimal = 0, elecDecimal = 0;
            var waterSensor = sensorDecimal.FirstOrDefault(s => s.Name == indicators[0]);
            if (waterSensor != null)
            {
                waterDecimal = waterSensor.DecimalPoint ?? 0;
            }
            var elecSensor = sensorDecimal.FirstOrDefault(s => s.Name == indicators[1]);
            if (elecSensor != null)
            {
                elecDecimal = elecSensor.DecimalPoint ?? 0;
            }
            //对象赋值
            foreach (var dr in dt)
            {
                var item = infos.Find(a => a.DeviceCode == dr.DeviceCode);
                if (item == null)
                {
                    item = new WaterElectUsedInfo();
                    item.DeviceCode = dr.DeviceCode;
                    item.DeviceName = dr.DeviceName;
                    item.DeviceShortName = string.IsNullOrWhiteSpace(dr.ShortName) ? dr.DeviceName : dr.ShortName;
                    item.Producer = dr.Producer;
                    item.WaterDecimal = waterDecimal;
                    item.ElectDecimal = elecDecimal;
                    // A row with no statistic time is a period without data. A NameData with only
                    // Time is added, and that same instance goes into both lists.
                    if (string.IsNullOrWhiteSpace(dr.StatisticDate))
                    {
                        NameData water = new NameData();
                        water.Time = dr.Date;
                        item.WaterList.Add(water);
                        item.ElectList.Add(water);
                    }
                    else
                    {
                        NameData water = new NameData();
                        water.Time = dr.Date;
                        if (dr.Water != null)
                        {
                            water.Value = Math.Round((double)dr.Water, waterDecimal); //已有数据
                            // Totals are sums of per-period values that were already rounded to
                            // the sensor's decimals. A device with no data keeps null totals.
                            item.WaterUsed = (item.WaterUsed ?? 0) + water.Value;
                        }
                        item.WaterList.Add(water); //水量为对的小时以及天已存在
                        NameData elect = new NameData();
                        elect.Time = dr.Date;
                        if (dr.Elect != null)
                        {
                            elect.Value = Math.Round((double)dr.Elect, elecDecimal);
                            item.ElectUsed = (item.ElectUsed ?? 0) + elect.Value;
                        }
                        item.ElectList.Add(elect);
                    }
                    infos.Add(item);
                }
                else
                {
                    string date = dr.Date;
                    NameData water = item.WaterList.Find(a => a.Time == date);
                    // An empty period text adds nothing to either list.
                    if (water == null && date != "")
                    {
                        if (string.IsNullOrWhiteSpace(dr.StatisticDate))
                        {
                            water = new NameData();
                            water.Time = date;
                            item.WaterList.Add(water);
                        }
                        else
                        {
                            water = new NameData();
                            water.Time = dr.Date;
                            if (dr.Water != null)
                            {
                                water.Value = Math.Round((double)dr.Water, waterDecimal); //已有数据
                                item.WaterUsed = (item.WaterUsed ?? 0) + water.Value;
                            }
                            item.WaterList.Add(water);
                        }
                    }

                    NameData elect = item.ElectList.Find(a => a.Time == date);
                    if (elect == null && date != "")
                    {
                        if (string.IsNullOrWhiteSpace(dr.StatisticDate))
                        {
                            elect = new NameData();
                            elect.Time = date;
                            item.ElectList.Add(elect);
                        }
                        else
                        {
                            elect = new NameData();
                            elect.Time = dr.Date;
                            if (dr.Elect != null)
                            {
                                elect.Value = Math.Round((double)dr.Elect, elecDecimal);
                                item.ElectUsed = (item.ElectUsed ?? 0) + elect.Value;
                            }
                            item.ElectList.Add(elect);
                        }
                    }
                }
            }
            // Rounding again after summing removes floating-point drift from adding rounded
            // values; for example, 0.1 plus 0.2 at 1 decimal gives 0.3.
            foreach (WaterElectUsedInfo item in infos)
            {
                if (item.WaterUsed != null)
                {
                    item.WaterUsed = Math.Round((double)item.WaterUsed, item.WaterDecimal);
                }
                if (item.ElectUsed != null)
                {
                    item.ElectUsed = Math.Round((double)item.ElectUsed, item.ElectDecimal);
                }
                // DSDH is electricity over water to 3 places, and 0 when water is null or not
                // positive. A null electricity total converts to 0, which gives DSDH 0. For
                // example, water 200 and electricity 50 give 0.25.
                item.DSDH = item.WaterUsed == null || item.WaterUsed <= 0 ? 0 : Math.Round(Convert.ToDouble(item.ElectUsed) / Convert.ToDouble(item.WaterUsed), 3);
                //异常数据过滤
                item.DSDH = item.DSDH < 0 ? 0 : item.DSDH;
            }
            return infos;
        }

        public async Task<PagedList<RunSituation>> GetRunSituationInfo(RunSituationParam param)
        {
            int totalRcdNum = 0;
            List<RunSituation> response = new List<RunSituation>();
            string alarmFilter = "", filter = "";
            var config = await _businessService.GetSelfDeviceTypeConfig(param.deviceType);
            // The base device query covers the non-deleted rows of the type's account table; the
            // search and permission filters are appended to it below.
            var sql = "select ID,编码,设备名称,设备简称 from " + config.AccountTableName + " where ISNULL(是否删除,0)=0";
            if(!string.IsNullOrWhiteSpace(param.dateFrom) && !string.IsNullOrWhiteSpace(param.dateTo))
            {
                // An alarm is counted when it starts or ends inside the range. Without both
                // bounds, no time filter is applied to alarms.
                alarmFilter += " and ((ah.开始时间>=@dateFrom and ah.开始时间 <= @dateTo) or (ah.结束时间 >= @dateFrom and ah.结束时间 <= @dateTo))";
            }
            // Picks the period and range as in the rank report. The result is used only by the
            // water and electricity query that is added when the sort needs it.
            switch (param.dateType)
            {
                case "year":
                    filter += " and 统计周期 = '月' and 统计时间 >= SUBSTRING(@dateFrom,1,7) and 统计时间 <= SUBSTRING(@dateTo,1,7) and 统计类型 = 'Sub'";
                    break;
                case "day":
                    filter += " and 统计周期='小时' and 统计时间 >= SUBSTRING(@dateFrom,1,13) and 统计时间 <= SUBSTRING(@dateTo,1,13) and 统计类型 = 'Sub'";
                    break;
                default:
                    filter += " and 统计周期='日' and 统计时间 >= SUBSTRING(@dateFrom,1,10) and 统计时间 <= SUBSTRING(@dateTo,1,10) and 统计类型 = 'Sub'";
                    break;
            }
            if (!string.IsNullOrWhiteSpace(param.queryInfo))
            {
                //判断是否有厂家字段
                bool producerExist = await _dapperService.ExistColumn(config.AccountTableName, "厂家");
                // Here the search also matches the device code, and matches 厂家 only when that
                // column exists.
                sql += " and (编码 like @queryInfo or 设备名称 like @queryInfo or 设备简称 like @queryInfo " + (producerExist ? "or 厂家  like @queryInfo " : "") + ")";
            }
            if (param.userID > 0 & param.userAccess == true)
            {
                var queryStr = await _businessService.GetPermissionSql(param.userID);
                if (queryStr != "")
                {
                    sql += string.IsNullOrWhiteSpace(config.ParentDeviceType) ? " and 编码 in (" + queryStr + ") " : " and  父设备编码 in (" + queryStr + ")";
                }
            }
            // Joins the filtered devices to live stations and to per-code alarm counts. The first
            // union branch counts alarms on sensors of the station itself, the second counts
            // alarms on sensors of its child stations (matched through PID), and the outer group
            // adds the two. An alarm record counts only if it is not deleted, has null 反馈ID and
            // 备注, belongs to an enabled scheme, and has a config ID and scheme found in one of the
            // three config tables. Devices with no alarms get a null AlarmNum.
            var alarmsql = @"select 编码 as DeviceCode,设备名称 as DeviceName,设备简称 as DeviceShortName,Num as AlarmNum  from (" + sql + @") Device 
                   join SCADA_Station st on Device.编码 = st.CODE and ISNULL(是否删除,0)=0
                    left join
                    (
                      select Code,Sum(Num) Num from (
                      select sta.Code,count(ah.ID) Num from SCADA_Station sta 
                      left join SCADA_Sensor sen on sta.ID = sen.stationID
                      left join 报警_记录表 ah on sen.ID = ah.SensorID
                      join 报警_方案配置表 b on ah.方案ID = b.ID  
                     join (select ID,方案ID from 报警_设备类型配置表 where ISNULL(是否删除,0)=0 union
                     select ID,方案ID from 报警_地址方案配置表 where ISNULL(是否删除,0)=0 union
                     select ID,方案ID from 报警_传感器配置表 where ISNULL(是否删除,0)=0) c on ah.配置ID=c.ID and ah.方案ID=c.方案ID
                      where ISNULL(sta.是否删除,0)=0 and ISNULL(sen.是否删除,0)=0 and sta.LedgerTable='" + config.AccountTableName + @"'
                      and ISNULL(ah.是否删除,0)=0 and ah.反馈ID is null and ah.备注 is null and ISNULL(b.是否删除,0)=0 and b.是否启用=1
                      " + alarmFilter + @" group by sta.Code
                      union all
                     select sta.Code,count(ah.ID) Num from SCADA_Station sta 
                      left join SCADA_Station staS on sta.ID = staS.PID
                      left join SCADA_Sensor sen on staS.ID = sen.stationID
                      left join 报警_记录表 ah on sen.ID = ah.SensorID
                      join 报警_方案配置表 b on ah.方案ID = b.ID  
                     join (select ID,方案ID from 报警_设备类型配置表 where ISNULL(是否删除,0)=0 union
                     select ID,方案ID from 报警_地址方案配置表 where ISNULL(是否删除,0)=0 union
                     select ID,方案ID from 报警_传感器配置表 where ISNULL(是否删除,0)=0) c on ah.配置ID=c.ID and ah.方案ID=c.方案ID
                      where ISNULL(sta.是否删除,0)=0 and ISNULL(staS.是否删除,0)=0 and ISNULL(sen.是否删除,0)=0 and sta.LedgerTable='" + config.AccountTableName + @"'
                      and ISNULL(ah.是否删除,0)=0 and ah.反馈ID is null and ah.备注 is null and ISNULL(b.是否删除,0)=0 and b.是否启用=1
                     " + alarmFilter + @" group by sta.Code
                     ) T group by Code
                    ) Alarm on Device.编码 = Alarm.Code ";
            // param.names is split without checks; the first entry is treated as water and the
            // second as electricity.
            string[] indicators = param.names.Split(',');
            var sql1 = "";
            // A blank sort orders by device code.
            var sortInfo = string.IsNullOrWhiteSpace(param.sortInfo) ? "DeviceCode asc" : param.sortInfo;

            // Water, electricity and DSDH columns are joined in only when the sort text contains
            // one of these names, as a case-sensitive substring. Otherwise the rows carry only
            // device and alarm data.
            if (new string[] { "waterUsed", "electUsed", "DSDH", "DeviceName" }.Any(x => sortInfo.Contains(x)))
            {
                // Uses the same Energy rule as the rank report, but the pivot input has no 统计时间,
                // so statistics are summed per device directly over the filtered range.
                sql1 = @"select 编码 as DeviceCode,Water,Elect,case when water is null and elect is not null then 0
                    when water is null and elect is null then null 
                    when water is not null and water != 0 and elect is not null then cast(elect/water as decimal(18,3)) 
                    when water is not null and water != 0 and elect is null then 0 when water=0 then 0 end Energy from (
                    select 编码,SUM(" + QuoteName(indicators[0]) + ") water,SUM(" + QuoteName(indicators[1]) + ") elect from (\r\n                    select 编码," + QuoteName(indicators[0]) + "," + QuoteName(indicators[1]) + @"
                    from (  " + sql + @") T1 join SCADA_Station st on T1.编码 = st.CODE and ISNULL(是否删除,0)=0
                    left join (SELECT * FROM ( select 设备编码,指标名称,统计值 from " + config.StatisticTableName + @" where 指标名称 in @names " + filter + @") AS P
                    PIVOT 
                    (
                        SUM(统计值) FOR 
                        p.指标名称 IN (" + QuoteName(indicators[0]) + "," + QuoteName(indicators[1]) + @")
                    ) AS T) T2 
                    on T1.编码 = T2.设备编码 
                    )T group by 编码)A ";
                // Wraps the alarm query so that each device row also gets WaterUsed, ElectUsed and
                // DSDH.
                alarmsql = @"select b1.*, a1.Water WaterUsed,a1.Elect ElectUsed, a1.Energy DSDH from  (" + sql1 + @")a1,( " + alarmsql +
                     " )b1  where a1.DeviceCode =b1.DeviceCode";
            }
            var sqlParam = new { queryInfo = "%" + param.queryInfo + "%", dateFrom = param.dateFrom,dateTo=param.dateTo,names = DBTool.ToStringArray(param.names)};
            // Counts the full result before paging. A count of zero returns an empty page without
            // querying any rows.
            totalRcdNum = await _dapperService.QueryCountAsync(alarmsql, sqlParam);
            if (totalRcdNum == 0)
                return new PagedList<RunSituation>(response, param.pageIndex, param.pageSize, totalRcdNum);

            // Both branches pass the sort through ToOrderBy, so sort names must be result aliases
            // such as DeviceCode or WaterUsed.
            if (param.pageIndex > 0 && param.pageSize > 0)
                alarmsql = _dapperService.GetPageSql(alarmsql, ToOrderBy(sortInfo), param.pageIndex, param.pageSize);
            else
                alarmsql = alarmsql + " order by " + ToOrderBy(sortInfo);
            var dt = await _dapperService.QueryAsync<RunSituation>(alarmsql, sqlParam);
            // An empty row set after a non-zero count raises this exception.
            if (!dt.Any())
                throw new Exception("当前设备类型暂无设备数据！");
            response = dt.ToList();
            response.ForEach(x =>
            {
                if (string.IsNullOrWhiteSpace(x.DeviceShortName))
                    x.DeviceShortName = x.DeviceName;
            });

            // Run time is added only when both bounds and runTimeIndic are given. Trigger
            // intervals for the listed devices, with 实时值 = 0 for that indicator and overlapping
            // the range, are summed in hours per device.
            if (!string.IsNullOrWhiteSpace(param.dateFrom) && !string.IsNullOrWhiteSpace(param.dateTo) && !string.IsNullOrWhiteSpace(param.runTimeIndic))
            {
                var startTime = DateTime.Parse(param.dateFrom);
                var endTime = DateTime.Parse(param.dateTo);
                var deviceCodes = response.Select(x=>x.DeviceCode).Where(x=>!string.IsNullOrWhiteSpace(x)).ToList();
                var runTimeParam = new { dateFrom = param.dateFrom, dateTo = param.dateTo, runTimeindic = param.runTimeIndic, codes = deviceCodes.ToArray() };
                // Together the four OR cases select every interval that overlaps the range: one
                // inside it, one starting in it, one ending in it, or one covering it.
                var sql2 = @" select 设备编码,开始时间,结束时间 from 数据_触发_数据表 where  设备编码 in @codes and 实时值 = 0 and 指标名称 = @runTimeindic and
                                   ((开始时间 >= @dateFrom and 结束时间  <= @dateTo ) OR 
                                   (开始时间 >= @dateFrom and 开始时间  <= @dateTo ) OR
                                   (结束时间 >= @dateFrom and 结束时间  <=  @dateTo ) OR
                                   (开始时间 <= @dateFrom and 结束时间  >= @dateTo )) ";
                var runTimeList = await _dapperService.QueryAsync(sql2, runTimeParam);
                foreach (DataRow item in runTimeList.Rows)
                {
                    var itemStartTime = DateTime.Parse(DBTool.ToDateString(item["开始时间"]));
                    var itemEndTime = DateTime.Parse(DBTool.ToDateString(item["结束时间"]));
                    string _code = DBTool.ToString(item["设备编码"]);
                    // Intervals are clipped to the range before they are measured. With a range of
                    // 08:00–18:00: 06:00–10:00 becomes 08:00–10:00 (2 h); 16:00–20:00 becomes
                    // 16:00–18:00 (2 h); 06:00–20:00 becomes the whole range (10 h); an interval
                    // fully inside is kept as is.
                    if (itemStartTime.CompareTo(startTime) <= 0 && itemEndTime.CompareTo(endTime) <= 0)
                    {
                        itemStartTime = startTime;
                    }
                    if (itemStartTime.CompareTo(startTime) >= 0 && itemEndTime.CompareTo(endTime) >= 0)
                    {
                        itemEndTime = endTime;
                    }
                    if (itemStartTime.CompareTo(startTime) <= 0 && itemEndTime.CompareTo(endTime) >= 0)
                    {
                        itemStartTime = startTime;
                        itemEndTime = endTime;
                    }
                    // The codes come from the current page, so each interval maps to a row in
                    // response, and several intervals for one device add up.
                    var item1 = response.Where(x=>x.DeviceCode.Equals(_code)).FirstOrDefault();
                    var Timespan = ((TimeSpan)(itemEndTime - itemStartTime));
                    var runTimes = Timespan.TotalHours;

                    if (item1.RunTime != null)
                    {
                        item1.RunTime = item1.RunTime + runTimes;
                    }
                    else
                    {
                        item1.RunTime = runTimes;
                    }
                }

            }

            // Decimal places for the two indicator names, read through each sensor's type; types
            // without a DecimalPoint are skipped.
            var sensorDecimal = await _dapperService.QueryAsync<ScadaSensorType>(@" select distinct sType.DataKindID,sType.DecimalPoint,sType.Unit,sensor.Name
                                                    from scada_sensor sensor
                                                    left join SCADA_SensorType sType
                                                    on sensor.SensorTypeID = sType.ID
                                                    where sensor.Name in @indicators and sType.decimalPoint is not null", new { indicators = indicators });

            int waterDecimal = 0, elecDecimal = 0;
            var waterSensor = sensorDecimal.FirstOrDefault(s => s.Name == indicators[0]);
            if (waterSensor != null)
            {
                waterDecimal = waterSensor.DecimalPoint.HasValue ? waterSensor.DecimalPoint.Value : 0;
            }
            var elecSensor = sensorDecimal.FirstOrDefault(s => s.Name == indicators[1]);
            if (elecSensor != null)
            {
                elecDecimal = elecSensor.DecimalPoint.HasValue ? elecSensor.DecimalPoint.Value : 0;
            }
            foreach (var item in response)
            {
                if (item.WaterUsed != null)
                    item.WaterUsed = Math.Round((double)item.WaterUsed, waterDecimal);
                if (item.ElectUsed != null)
                    item.ElectUsed = Math.Round((double)item.ElectUsed, elecDecimal);
                // DSDH is recomputed from the rounded totals when water is positive. Otherwise the
                // Energy value from SQL stays, and a negative value becomes 0.
                if (item.ElectUsed != null && item.WaterUsed != null)
                {
                    if (item.WaterUsed > 0)
                    {
                        item.DSDH = Math.Round((double)item.ElectUsed / (double)item.WaterUsed, 3);
                    }
                }
                if (item.DSDH != null)
                {
                    if (item.DSDH < 0)
                        item.DSDH = 0;
                }
            }
            response.ForEach(x => {
                x.RunTime = DBTool.ToDoubleNull(x.RunTime, 2);
            });
            return new PagedList<RunSituation>(response, param.pageIndex, param.pageSize, totalRcdNum);
        }
        /// <summary>
        /// 获取地图统计信息
        /// </summary>
        public async Task<List<RunSituationStaticResult>> GetRunSituationStaticResult(RunSituationStaticParam param)
        {
            List<RunSituationStaticResult> result = new List<RunSituationStaticResult>();
            string filter = "";
            string dateStr = "";
            // Uses the same period filter and period generator as the other methods; dateStr
            // yields one row per month, hour or day.
            switch (param.dateType)
            {
                case "year":
                    filter += " and 统计周期 = '月' and 统计时间 >= SUBSTRING(@dateFrom,1,7) and 统计时间 <= SUBSTRING(@dateTo,1,7) and 统计类型 = 'Sub'";
                    dateStr = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@dateFrom),120),1,7) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@dateFrom) <= @dateTo";
                    break;
                case "day":
                    filter += " and 统计周期='小时' and 统计时间 >= SUBSTRING(@dateFrom,1,13) and 统计时间 <= SUBSTRING(@dateTo,1,13) and 统计类型 = 'Sub'";
                    dateStr = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@dateFrom),120),1,13) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR,number,@dateFrom) <=  @dateTo";
                    break;
                default:
                    filter += " and 统计周期='日' and 统计时间 >= SUBSTRING(@dateFrom,1,10) and 统计时间 <= SUBSTRING(@dateTo,1,10) and 统计类型 = 'Sub'";
                    dateStr = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@dateFrom),120),1,10) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@dateFrom) <=  @dateTo";
                    break;
            }
            var config = await _businessService.GetSelfDeviceTypeConfig(param.deviceType);
            // Each names entry may carry ':' followed by more text, and only the part before the
            // first ':' is kept; for example, "A:x,B:y" becomes A and B. The first two entries are
            // selected as water and elect.
            string[] indicators = param.names.Split(',');
            for (int i = 0; i < indicators.Count(); i++)
            {
                indicators[i] = indicators[i].Split(':')[0];
            }
            // Returns one row per requested device per period, limited to param.codes, with null
            // water and elect where no statistics exist, ordered by device and then by period.
            var sql1 = "select 日期 as Date,编码 as DeviceCode, 统计时间 as StatisticDate," + QuoteName(indicators[0].Split(":")[0]) + " water," + QuoteName(indicators[1].Split(":")[0]) + @" elect from 
                     (select 日期,编码 from (" + dateStr + ") t1, " + config.AccountTableName + @" where 编码 in @codes ) T1
                     left join (SELECT * FROM ( select 设备编码,指标名称,统计时间,统计值 from " + config.StatisticTableName + @" where 指标名称 in @names " + filter + @") AS P
                     PIVOT 
                     ( 
                        SUM(统计值) FOR 
                        p.指标名称 IN (" + string.Join(",", indicators.Select(QuoteName)) + @") 
                     ) AS T) T2 on T1.编码 = T2.设备编码 and T1.日期 = T2.统计时间
                     order by DeviceCode,Date";
            var dt = await _dapperService.QueryAsync<WaterElectUsedM>(sql1, new { dateFrom = param.dateFrom, dateTo = param.dateTo, codes = param.codes.ToArray(), names = indicators });
            // Produces one result per requested code, in request order. A code with no rows gets
            // empty lists, and a repeated code repeats its result.
            foreach (var code in param.codes)
            {
                var item = dt.Where(x => x.DeviceCode == code);
                RunSituationStaticResult res = new RunSituationStaticResult();
                res.DeviceCode = code;
                res.ElectList = item.Select(x => {
                    NameData d = new NameData() { Time = x.Date };
                    // Rounding uses the decimal places passed in param rather than a sensor-type
                    // lookup. Null values leave Value unset.
                    if (x.Elect != null)
                        d.Value = Math.Round((double)x.Elect, param.elecDecimal);
                    return d;
                }).ToList();
                res.WaterList = item.Select(x => {
                    NameData d = new NameData() { Time = x.Date };
                    if (x.Water != null)
                        d.Value = Math.Round((double)x.Water, param.waterDecimal);
                    return d;
                }).ToList();
                result.Add(res);
            }
           
            return result;
        }
    }
}
