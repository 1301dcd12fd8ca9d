/*
 * Serves pipe-pressure monitoring screens through three async queries. Each query first resolves
 * the device type's configuration and throws when there is none, because that configuration
 * supplies the table names spliced into the SQL. GetRealPressureInfo pages the latest reading per
 * device and merges alarm totals and limits from a second query. GetRealPressureStaticResult
 * aggregates raw history per device in memory and builds an hourly trend. GetPressureStaticList
 * joins current readings with stored day, month or year statistics and compares successive
 * periods, and both reading queries derive a display status whose precedence comes from the
 * status-priority system setting.
 */
using Gridify;
using Panda.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 管道压力实时监测业务服务类
    /// </summary>
    public class PipeManageService : IPipeManageService, Panda.Common.IScopedAutoDIable, Panda.Common.IAutoDIable
    {

        /// <summary>
        /// Runs all the SQL built below, including paging, counting and plain queries.
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// Supplies the device-type configuration, the status-priority setting and the per-user
        /// permission SQL fragment.
        /// </summary>
        private readonly Panda.Common.IBusinessService _businessService;
        public PipeManageService(IDapperService dapperService, Panda.Common.IBusinessService businessService)
        {
            _dapperService = dapperService;
            _businessService = businessService;
        }

        /// <summary>
        /// 获取管道压力实时最新数据
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public async Task<PagedList<RealPressure>> GetRealPressureInfo(Q_Pressure query)
        {
            List<RealPressure> response = new List<RealPressure>();
            int total = 0;
            // The returned configuration's AccountTableName and RealTimeTableName become the FROM
            // table and the data join target below. A null result stops the call before any SQL is
            // built.
            var config = await _businessService.GetSelfDeviceTypeConfig(query.deviceType, "");
            if (config == null)
            {
                throw new Exception("当前设备类型不存在");
            }
            // Collects extra WHERE conditions in this order: code filter, status filter, then
            // permission filter. The whole text is inserted as placeholder {3}.
            StringBuilder statusBuilder = new StringBuilder();
            // The matching @deviceCode parameter is supplied from
            // DBTool.ToStringArray(query.deviceCode) in the paging call below.
            if (!string.IsNullOrWhiteSpace(query.deviceCode))
            {
                //站点编码过滤
                statusBuilder.Append(" and Device.编码 in @deviceCode ");
            }
            //设备状态优先级
            string priority = await _businessService.GetSysConfigurateValue("设备状态优先级", "");
            // The status condition depends on the priority value read just above, so that read
            // must come first.
            statusBuilder.Append(DeviceSql.GetDeviceStatus(query.status, priority));
            // Goes last in the WHERE clause. @query is always bound with surrounding % wildcards,
            // so the search matches any substring of the name or code.
            string querySql = string.IsNullOrEmpty(query.query) ? string.Empty : " and (Device.设备名称 like @query or Device.编码 like @query)";
            // Permission filtering applies only with a positive userID and userAccess set. A blank
            // fragment from GetPermissionSql leaves the device list unrestricted.
            if (query.userID > 0 && query.userAccess)
            {
                var sql = await _businessService.GetPermissionSql(query.userID);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    statusBuilder.Append($" and Device.编码 in ({sql})");
                }
            }
            // Placeholder {0} is the sensor column, wrapped in brackets with any ']' doubled so it
            // stays one identifier; sensorName 'P]1' becomes '[P]]1]'. The attention join on
            // @userID marks devices this user follows. The al subquery takes the highest level
            // among open, undeleted alarms per code; levels 1 and 2 map to text labels, and
            // anything else gives '正常'.
            string sqlStr = string.Format(@"select Device.设备名称,Device.设备简称,Device.编码 设备编码 ,data.{0} 实时数据,data.采集时间,是否报警,是否在线,Staatt.ID StaAttID 
                                ,case when al.Level = 1 then '普通' when al.Level = 2 then '紧急' else '正常' end as Level
                            from {1} Device
                            join SCADA_Station B on Device.编码 = B.CODE
                            left join  SCADA_StationAttention Staatt on Staatt.StationID = B.ID and UserID = @userID
                            left join {2} data with(nolock) on Device.编码 = data.设备编码
                            left join (
                                select Code, max(报警等级) as level from 报警_记录表_实时表 where ISNULL(是否删除,0)=0 and 结束时间 is null  group by Code
                            ) al on Device.编码 = al.Code
                            where  ISNULL(Device.是否删除,0)=0 {3} {4}", "[" + query.sensorName?.Replace("]", "]]") + "]", config.AccountTableName, config.RealTimeTableName, statusBuilder, querySql);
            // The Dapper service does the paging, ordered by collection time descending. pageIndex
            // and pageSize pass through unchanged.
            var pages = await _dapperService.QueryPageAsync<T_Device_Dto>(sqlStr, "采集时间 desc", query.pageIndex, query.pageSize, new
            {
                deviceCode = DBTool.ToStringArray(query.deviceCode),
                userID = query.userID,
                query = $"%{query.query}%"
            });
            // An empty result returns an empty PagedList without running the alarm query.
            if (pages.TotalCount == 0)
            {
                return new PagedList<RealPressure>();
            }
            total = pages.TotalCount;
            // Alarm details are fetched only for devices on this page whose collection time is at
            // or after dateFrom. A device with a null time fails the lifted comparison and is left
            // out.
            var allDeviceIDs = pages.list.Where(x => x.采集时间 >= query.dateFrom).Select(x => x.设备编码)?.ToList();
            IEnumerable<T_Alarm_Dto> alarmInfo = null;
            if (allDeviceIDs != null && allDeviceIDs.Count > 0)
            {
                // Both ends of the window are passed as strings with second precision.
                string dateTo = query.dateTo.ToString("yyyy-MM-dd HH:mm:ss");
                string dateFrom = query.dateFrom.ToString("yyyy-MM-dd HH:mm:ss");
                // Filters the alarm SQL by the page's qualifying codes, the date window and
                // sensorName.
                alarmInfo = await _dapperService.QueryAsync<T_Alarm_Dto>(AlarmSql.GetAlarmByDeviceCode(), new { codes = allDeviceIDs, dateTo, dateFrom, query.sensorName });
            }
            foreach (var item in pages.list)
            {
                RealPressure model = new RealPressure();
                model.ShortName = item.设备简称;
                model.AName = item.设备名称;
                model.Code = item.设备编码;
                model.RealValue = item.实时数据;
                model.Level = item.Level;
                model.UpdateDate = item.采集时间?.ToString("yyyy-MM-dd HH:mm:ss");
                if (alarmInfo != null && alarmInfo.Count() > 0)
                {
                    // Matches alarm rows to devices by code and uses only the first match. Devices
                    // without a match keep the default AlarmCount and limits.
                    var currentAlarm = alarmInfo.FirstOrDefault(x => x.Code == item.设备编码);
                    if (currentAlarm != null)
                    {
                        model.AlarmCount = currentAlarm.AlarmCount;
                        model.LowerLimit = currentAlarm.LowerLimit;
                        model.LowLowerLimit = currentAlarm.LowLowerLimit;
                        model.UpperLimit = currentAlarm.UpperLimit;
                        model.UpUpperLimit = currentAlarm.UpUpperLimit;
                    }
                }
                var updateDate = model.UpdateDate;
                // With priority '离线', offline wins: a device with 是否在线 '0' or an empty UpdateDate
                // shows '离线' even when 是否报警 is '1'. Under any other priority, alarm wins and that
                // same device shows '报警'.
                if (priority == "离线")
                {
                    model.Status = (item.是否在线 == "0" || string.IsNullOrEmpty(updateDate)) ? "离线" : (item.是否报警 == "1" ? "报警" : "在线");
                }
                else
                {
                    model.Status = item.是否报警 == "1" ? "报警" : ((item.是否在线 != "0" && !string.IsNullOrEmpty(updateDate)) ? "在线" : "离线");
                }
                // True only when the alarm flag is '1' and the online flag is anything but '0'. It
                // ignores both the priority setting and UpdateDate.
                model.IsAlarmOffLine = item.是否报警 == "1" && item.是否在线 != "0";
                // A non-blank StaAttID means the attention join found a row for @userID.
                model.IsFocus = string.IsNullOrWhiteSpace(item.StaAttID) ? false : true;
                response.Add(model);
            }
            // total is the full match count from the paging query, not the number of items in
            // response.
            return new PagedList<RealPressure>(response, query.pageIndex, query.pageSize, total);
        }

        /// <summary>
        /// 获取管道压力历史数据统计结果
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public async Task<List<PressureStaticResult>> GetRealPressureStaticResult(RealPressureParam query)
        {
            List<PressureStaticResult> response = new List<PressureStaticResult>();
            var config = await _businessService.GetSelfDeviceTypeConfig(query.deviceType, "");
            if (config == null)
            {
                throw new Exception("当前设备类型不存在");
            }
            // Without codes no SQL runs and an empty list is returned, though the device type has
            // already been validated.
            if (query.codes != null && query.codes.Count > 0)
            {
                string dateTo = query.dateTo.ToString("yyyy-MM-dd HH:mm:ss");
                string dateFrom = query.dateFrom.ToString("yyyy-MM-dd HH:mm:ss");
                // The sensor column is bracket-quoted with ']' doubled, as in GetRealPressureInfo,
                // and aliased to sensor for HisD. The date range includes both ends.
                string sqlStr = $@"select 设备编码 DeviceCode,采集时间 as Date,[{query.sensorName?.Replace("]", "]]")}] as sensor
                                from  {config.HistoryTableName} with(nolock) 
                                WHERE [设备编码] in @codes  AND 采集时间 >= @dateFrom AND 采集时间 <= @dateTo ";
                var allHistory = await _dapperService.QueryAsync<HisD>(sqlStr, new { codes = query.codes, dateTo, dateFrom });
                // Groups by deviceCode in memory over the whole window, so devices with no history
                // rows get no entry. The average passes through ToDecimal with 3.
                response = (from w in allHistory
                            group w by w.deviceCode into g
                            select new PressureStaticResult
                            {
                                Code = g.Key,
                                AvgPressure = g.Average(s => s.sensor).ToDecimal(3),
                                HistoryCount = g.Count(),
                                MaxPressure = g.Max(s => s.sensor),
                                MinPressure = g.Min(s => s.sensor)
                            })?.ToList();
                // zoom sets the sampling step in minutes. Unit 'h' multiplies it by 60 and 'min'
                // uses it as is, so zoom '2' with 'h' gives delta 120; any other unit keeps 5. If
                // zoom does not parse, no sampling happens at all.
                bool success = int.TryParse(query.zoom, out int value);
                int delta = 5;
                if (success)
                {

                    switch (query.unit)
                    {
                        case "h":
                            delta = value * 60;
                            break;
                        case "min":
                            delta = value;
                            break;
                        default:
                            delta = 5;
                            break;
                    }

                }
                foreach (var item in response)
                {
                    // Sorting each device's rows by time means the first reading equal to the
                    // maximum or minimum gives the earliest time that value occurred.
                    var gourpByPT = allHistory.Where(w => w.deviceCode == item.Code).OrderBy(w => w.date).ToList();
                    item.MaxPressureTime = gourpByPT.FirstOrDefault(w => w.sensor == item.MaxPressure)?.date.ToString("yyyy-MM-dd HH:mm:ss");
                    item.MinPressureTime = gourpByPT.FirstOrDefault(w => w.sensor == item.MinPressure)?.date.ToString("yyyy-MM-dd HH:mm:ss");
                    if (success)
                    {
                        // Sampling counts back from the latest reading: a row stays when its
                        // minute distance from maxDate, converted with ToInt64, is a multiple of
                        // delta. With delta 5 and maxDate 10:20, rows at 10:20, 10:15 and 10:10
                        // stay and 10:17 is dropped.
                        var maxDate = gourpByPT.Max(w => w.date);
                        gourpByPT = gourpByPT.Where(w => (maxDate - w.date).TotalMinutes.ToInt64() % delta == 0).ToList();
                    }
                    item.HistoryInfo = (from w in gourpByPT
                                        select new { data = w.date.ToString("yyyy-MM-dd HH"), value = w.sensor } into w
                                        group w by w.data into g
                                        select new HistoryInfo
                                        {
                                            PT = g.Key,
                                            PV = g.Average(s => s.value).ToDouble(Precison: 3)
                                        }).ToList();
                }
            }
            return response;

        }

        /// <summary>
        /// 获取管道压力统计数据结果集
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        public async Task<PagedList<PressureStaticM>> GetPressureStaticList(Q_PressureStatic q)
        {
            // The configuration supplies the account, real-time and statistic tables used below.
            // Without it the call throws.
            var config = await _businessService.GetSelfDeviceTypeConfig(q.DeviceType, "");
            if (config == null)
            {
                throw new Exception("请先配置设备类型台账！");
            }
            string dateFrom, dateTo, staticStr;
            //设备状态优先级
            string priority = await _businessService.GetSysConfigurateValue("设备状态优先级", "");

            #region 查询设备状态
            // whereStr is appended to the end of mainSql, so its status, name, code and permission
            // conditions filter device rows before any paging.
            string whereStr = DeviceSql.GetDeviceStatus(q.Status, priority);
            if (!string.IsNullOrWhiteSpace(q.DeviceName))
            {
                // Name and code match by substring. Their parameters are always bound as
                // '%value%', even when unused.
                whereStr += $" and a.设备名称 like @DeviceName";
            }

            if (!string.IsNullOrWhiteSpace(q.DeviceCode))
            {
                whereStr += $" and a.编码 like @DeviceCode";
            }

            if (q.UserID > 0 && q.userAccess)
            {
                var sql = await _businessService.GetPermissionSql(q.UserID);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    whereStr = whereStr + $" and a.编码 in ({sql})";
                }
            }
            #endregion

            #region 压力统计
            // Limits the statistic join to Max, Min and Avg rows of the chosen sensor, over a
            // three-period window ending at CurrentTime.
            staticStr = " and 统计类型 in ('Max', 'Min', 'Avg')  and 指标名称 = @SensorName ";
            // For 'month', a CurrentTime in month M gives the text range M-2 through M in
            // 'yyyy-MM' form. 'year' works the same way with years, and any other DateType falls
            // back to days.
            switch (q.DateType)
            {
                case "year":
                    dateFrom = q.CurrentTime.AddYears(-2).ToString("yyyy");
                    dateTo = q.CurrentTime.ToString("yyyy");
                    staticStr += $" and 统计周期 = '年'  and 统计时间 >= '{dateFrom}' and  统计时间 <= '{dateTo}' ";
                    break;
                case "month":
                    dateFrom = q.CurrentTime.AddMonths(-2).ToString("yyyy-MM");
                    dateTo = q.CurrentTime.ToString("yyyy-MM");
                    staticStr += $" and 统计周期='月'  and 统计时间 >= '{dateFrom}' and  统计时间 <= '{dateTo}' ";
                    break;
                default:
                    dateFrom = q.CurrentTime.AddDays(-2).ToString("yyyy-MM-dd");
                    dateTo = q.CurrentTime.ToString("yyyy-MM-dd");
                    staticStr += $" and 统计周期='日'  and 统计时间 >= '{dateFrom}' and  统计时间 <= '{dateTo}' ";
                    break;
            }
            #endregion

            #region 查询当前监测指标
            // The row_number subquery keeps only each device's newest real-time row, and the
            // sensor column is bracket-quoted with ']' doubled. DeviceName falls back to 设备名称 when
            // 设备简称 is null. IsFocus is 1 when the user has an attention row for the station.
            string mainSql = $@"select case when a.设备简称 is null then a.设备名称 else  a.设备简称 end as DeviceName, a.编码 Code, d.[{q.SensorName?.Replace("]", "]]")}] RealValue,DecimalPoint,
                                            d.采集时间 UpdateTime, case when Staatt.UserId is null then 0 else 1 end as  IsFocus , a.编码, d.是否报警, d.是否在线 from {config.AccountTableName}  a
                                            left join SCADA_Station B on a.编码 = B.CODE
                                            left join SCADA_Sensor sen on B.ID = sen.StationId  and sen.Name = @SensorName
											left join SCADA_SensorType t on sen.SensorTypeId = t.ID
                                            left join SCADA_StationAttention Staatt on Staatt.StationID = B.ID and Staatt.UserID = @UserID
                                             left join (
		                                            select * from (select row_number() over(partition by 设备编码 order by 采集时间 desc) as num, * from {config.RealTimeTableName} ) t where t.num = 1
	                                            ) d on a.编码 = d.设备编码 
                                            where isnull(a.是否删除,0)=0 {whereStr}";
            int total = 0;
            // With positive PageIndex and PageSize, total comes from a count over the unpaged
            // query and mainSql is swapped for its paged form. Otherwise every row is kept and r
            // is numbered by UpdateTime descending.
            if (q.PageIndex > 0 && q.PageSize > 0)
            {
                total = await _dapperService.QueryCountAsync(mainSql, new { UserID = q.UserID, DeviceName = $"%{q.DeviceName}%", DeviceCode = $"%{q.DeviceCode}%", SensorName = q.SensorName });
                mainSql = _dapperService.GetPageSql(mainSql, " UpdateTime desc", q.PageIndex, q.PageSize);
            }
            else
            {
                mainSql = " select ROW_NUMBER() OVER(ORDER BY UpdateTime desc)  as r, * from (" + mainSql + ") k";
            };
            #endregion

            // The statistic join repeats each device row once per matching period row. Grouping by
            // the main columns plus 统计时间 merges one period's Max, Min and Avg rows into a single
            // row, where the CASE yields 0 for the other two types so max picks the stored value.
            var sqlStr = $@"select main.* ,s.统计时间 StaticTime, max(case 统计类型 when 'Max' then 统计值 else 0 end) as CurrentMaxValue ,
                                    max(case 统计类型 when 'Min' then 统计值 else 0 end) as CurrentMinValue ,
                                    max(case 统计类型 when 'Avg' then 统计值 else 0 end) as CurrentAvgValue 
                                    from (   " + mainSql + $@"  )main  
                                    left join {config.StatisticTableName} s on s.设备编码 = main.编码 {staticStr} 
                                    GROUP BY main.DeviceName,  main.Code, main.RealValue, main.UpdateTime, main.IsFocus, s.统计时间,  main.编码  ,main.r, main.是否报警,main.是否在线, DecimalPoint
                                    order by main.UpdateTime desc";
            var list = await _dapperService.QueryAsync<PressureStaticM>(sqlStr, new { UserID = q.UserID, DeviceName = $"%{q.DeviceName}%", DeviceCode = $"%{q.DeviceCode}%", SensorName = q.SensorName });
            List<PressureStaticM> seeb = new List<PressureStaticM>();
            // Regrouping by the device columns gathers one device's period rows into one output
            // row. A device with no statistic rows still forms a group from its single left-joined
            // row.
            var result = list.GroupBy(x => new { x.DeviceName, x.Code, x.RealValue, x.UpdateTime, x.IsFocus, x.r, x.是否报警, x.是否在线, x.DecimalPoint });
            foreach (var item in result)
            {
                PressureStaticM dataModel = new PressureStaticM();
                dataModel.DeviceName = item.Key.DeviceName;
                dataModel.Code = item.Key.Code;
                dataModel.RealValue = item.Key.RealValue;
                dataModel.UpdateTime = item.Key.UpdateTime;
                dataModel.IsFocus = item.Key.IsFocus;
                dataModel.r = item.Key.r;
                dataModel.是否报警 = item.Key.是否报警;
                dataModel.是否在线 = item.Key.是否在线;
                dataModel.DecimalPoint = item.Key.DecimalPoint;
                // Rounding to DecimalPoint applies only when it is positive; zero leaves values as
                // stored.
                if (dataModel.RealValue.HasValue && dataModel.DecimalPoint > 0)
                {
                    dataModel.RealValue = Math.Round(dataModel.RealValue.Value, dataModel.DecimalPoint);
                }
                // Same precedence rules as GetRealPressureInfo, but here the flags are numeric and
                // a null UpdateTime counts as missing data.
                if (priority == "离线")
                {
                    dataModel.Status = (dataModel.是否在线 == 0 || !dataModel.UpdateTime.HasValue) ? "离线" : (dataModel.是否报警 == 1 ? "报警" : "在线");
                }
                else
                {
                    dataModel.Status = dataModel.是否报警 == 1 ? "报警" : ((dataModel.是否在线 == 0 || !dataModel.UpdateTime.HasValue) ? "离线" : "在线");
                }
                // Drops rows without 统计时间, which are the unmatched left-join rows. Sorting
                // descending as text puts the current period first, the previous second and the
                // one before third, given the fixed formats used in the filter.
                List<PressureStaticM> staticInfo = item.Where(x => !string.IsNullOrWhiteSpace(x.StaticTime))?.OrderByDescending(x => x.StaticTime)?.ToList();
                if (staticInfo != null && staticInfo.Count > 0)
                {
                    dataModel.CurrentAvgValue = staticInfo[0].CurrentAvgValue;
                    dataModel.CurrentMaxValue = staticInfo[0].CurrentMaxValue;
                    dataModel.CurrentMinValue = staticInfo[0].CurrentMinValue;
                    if (staticInfo.Count > 1)
                    {
                        dataModel.PreviousAvgValue = staticInfo[1].CurrentAvgValue;
                        dataModel.PreviousMaxValue = staticInfo[1].CurrentMaxValue;
                        dataModel.PreviousMinValue = staticInfo[1].CurrentMinValue;
                        if (dataModel.PreviousAvgValue != null && dataModel.PreviousAvgValue.Value != 0)
                        {
                            if (dataModel.CurrentAvgValue != null && dataModel.CurrentAvgValue.Value != 0)
                            {
                                // The relative change of the average against the previous period,
                                // rounded to 2 places: current 1.10 and previous 1.00 give 0.10.
                                // It stays unset when either average is null or zero.
                                dataModel.CurrentAmplitude = Math.Round((dataModel.CurrentAvgValue.Value - dataModel.PreviousAvgValue.Value) / dataModel.PreviousAvgValue.Value, 2);
                            }
                        }

                    }

                    if (staticInfo.Count > 2)
                    {
                        if (dataModel.PreviousAvgValue != null && dataModel.PreviousAvgValue.Value != 0)
                        {
                            if (staticInfo[2].CurrentAvgValue != null && staticInfo[2].CurrentAvgValue.Value != 0)
                            {
                                // Compares the previous period with the one before it, under the
                                // same null and zero guards.
                                dataModel.PreviousAmplitude = Math.Round((dataModel.PreviousAvgValue.Value - staticInfo[2].CurrentAvgValue.Value) / staticInfo[2].CurrentAvgValue.Value, 2);
                            }
                        }
                    }
                    // SensorName and the rounding below are set only for devices with at least one
                    // statistic period.
                    dataModel.SensorName = q.SensorName;
                    // Runs after the amplitude calculations, so the amplitudes use unrounded
                    // averages.
                    if (dataModel.DecimalPoint > 0)
                    {
                        if (dataModel.CurrentAvgValue.HasValue) dataModel.CurrentAvgValue = Math.Round(dataModel.CurrentAvgValue.Value, dataModel.DecimalPoint);
                        if (dataModel.CurrentMinValue.HasValue) dataModel.CurrentMinValue = Math.Round(dataModel.CurrentMinValue.Value, dataModel.DecimalPoint);
                        if (dataModel.CurrentMaxValue.HasValue) dataModel.CurrentMaxValue = Math.Round(dataModel.CurrentMaxValue.Value, dataModel.DecimalPoint);
                        if (dataModel.PreviousAvgValue.HasValue) dataModel.PreviousAvgValue = Math.Round(dataModel.PreviousAvgValue.Value, dataModel.DecimalPoint);
                        if (dataModel.PreviousMaxValue.HasValue) dataModel.PreviousMaxValue = Math.Round(dataModel.PreviousMaxValue.Value, dataModel.DecimalPoint);
                        if (dataModel.PreviousMinValue.HasValue) dataModel.PreviousMinValue = Math.Round(dataModel.PreviousMinValue.Value, dataModel.DecimalPoint);
                    }
                }
                seeb.Add(dataModel);
            }
            // Unpaged calls leave total at 0, so the number of built rows is used instead.
            if (total == 0)
            {
                total = seeb.Count;
            }
            if (total > 0)
            {
                // Sorting by r restores the row numbering assigned in SQL.
                seeb = seeb.OrderBy(x => x.r).ToList();
            }
            // PageIndex and PageSize are passed as given, including non-positive values on unpaged
            // calls.
            return new PagedList<PressureStaticM>(seeb, q.PageIndex, q.PageSize, total);
        }


    }
}
