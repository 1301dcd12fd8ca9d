/*
 * Gathers the data behind a device detail panel: live sensor values, an operational summary,
 * current sensor readings with units, a seven-day online, offline and alarm breakdown, fault and
 * repair records, today's alarms, lifecycle events and paged remote-control logs. Most methods
 * first look up table names, either from device-type configuration through _businessService or
 * from configuration and catalog tables through _dapperService. They then build SQL text, often by
 * joining one select per table with union all, run it through _dapperService and reshape the rows
 * into view models. The methods share no state beyond the injected services, and none of them
 * needs another to be called first.
 */
using Panda.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        #region 获取实时数据

        public async Task<List<SensorValueModel>> GetDeivceAllSensorValue(string deviceCode)
        {
            // Rows are added only inside the per-row loop below, so a device with no real-time row
            // gets an empty list instead of an exception.
            List<SensorValueModel> result = new List<SensorValueModel>();
            // 1)获取实时数据表名
            var sql = "SELECT DISTINCT B.实时数据表名 FROM SCADA_STATION A JOIN 配置_物联设备类型配置表 B ON A.LedgerID = B.ID WHERE CODE =@code";
            // Joins the station to its type configuration on LedgerID to find which real-time
            // table holds this device's values.
            var realTableVersionId = await _dapperService.QueryAsync(sql, new { code = deviceCode });
            if(realTableVersionId == null || realTableVersionId.Rows.Count == 0)
            {
                throw new Exception("未获取到实时数据表名!");
            }
            string realTimeTableName = "";
            // If several distinct table names come back, the loop leaves the last one read.
            foreach (DataRow row in realTableVersionId.Rows)
            {
                realTimeTableName = row["实时数据表名"].ToString();
            }
            // 2)获取实时数据表的所有列
            var realTablecolumns = await _dapperService.GetColumns(realTimeTableName);
            // The empty-name test comes after GetColumns, so GetColumns is first called with
            // whatever name the loop left.
            if(realTimeTableName == "" || !realTablecolumns.Any())
            {
                throw new Exception("未获取到实时数据列名!");
            }
            // 3)查询实时数据表数据
            sql = "SELECT * FROM " + realTimeTableName + " WHERE 设备编码=@code";
            // A device with no row here gets no models, because the loops below add one model per
            // row.
            var realTimeDataInfo = await _dapperService.QueryAsync(sql, new { code = deviceCode });
            // 4)构造实时数据返回结果
            string[] noUserColumns = new string[] { "ID", "设备编码", "更新时间", "采集时间", "是否在线", "上线时间", "在线时长", "离线时间", "离线时长", "是否报警", "当前报警", "报警时长" };
            foreach (var item in realTablecolumns)
            {
                // The outer loop is over columns and the inner loop over rows, giving one model
                // per sensor column per matching row. For example, 3 sensor columns and 1 row give
                // 3 models, and 2 rows give 6 models with repeated names.
                if (!noUserColumns.Contains(item.name))
                {
                    foreach (DataRow row in realTimeDataInfo.Rows)
                    {
                        SensorValueModel model = new SensorValueModel();
                        model.sensorName = item.name;
                        if (row[item.name] != DBNull.Value)
                        {
                            model.sensorValue = Convert.ToDouble(row[item.name]);
                        }
                        result.Add(model);
                    }
                }

            }
            return result;
        }

        #endregion

        #region 运行数据

        public async Task<OperationalAnalysis> GetDeviceOperationalAnalysis(string deviceType, string deviceCode)
        {
            var model = new OperationalAnalysis();
            // The list holds deviceType's own configuration and related ones. childConfig is the
            // entry whose parent is deviceType, and nowConfig is deviceType itself; nowConfig is
            // dereferenced below without a null check.
            var typeConfigs = await _businessService.GetParentAndSelfDeviceTypeConfig(deviceType, "");
            var childConfig = typeConfigs.FirstOrDefault(w => w.ParentDeviceType == deviceType);
            var nowConfig = typeConfigs.FirstOrDefault(w => w.DeviceType == deviceType);

            // Pump counting runs only when deviceType has a child type, because the count joins
            // the parent's account table to the child's.
            if (childConfig != null)
            {
                // Finds the data tables whose trigger source matches '泵%状态' for the child device
                // type.
                string sql = @"select distinct 数据表名 
                                   from [dbo].[数据_触发_配置表] 
                                   where 触发数据源 like '泵%状态' and 设备类型名=@deviceType";
                var tables = await _dapperService.QueryAsync<string>(sql, new { deviceType = childConfig.DeviceType });
                List<string> list = new List<string>();
                foreach (string item in tables)
                {
                    // Each table adds a count of pump-state indicator rows for child devices whose
                    // 父设备编码 is the requested code.
                    list.Add(@"select count(1) _count from " + item + @" 
                                 where 指标名称 like '泵%状态' and 设备编码 in (
                                 select jz.编码 from " + nowConfig.AccountTableName + @" bf
                                 inner join " + childConfig.AccountTableName + @" jz on bf.编码= jz.父设备编码
                                 where bf.编码=@code)");
                }
                if (list.Any())
                {
                    // The per-table counts are combined with union all and summed, so tables
                    // counting 3 and 2 give 5.
                    var sqlStr = string.Join(" union all ", list);
                    sql = "select sum(_count) _count from (" + sqlStr + ") temp";
                    // The sum is read as a string and converted with ToInt; when the pump count
                    // does not run, PumpSSTotal keeps its default.
                    var dt = await _dapperService.QueryFirstOrDefaultAsync<string>(sql, new { code = deviceCode });
                    model.PumpSSTotal = dt.ToInt();
                }
            }

            #region 

            // Two one-row derived tables are cross-joined. RealDay is the number of days from the
            // earliest online history record to now. AlarmTotal counts non-deleted alarms in both
            // alarm tables for the device and its direct child stations.
            string sql1 = @"select realDate.RealDay,Alarm.AlarmTotal
                                from(
                                       select DATEDIFF(day, min(采集时间), GETDATE()) RealDay from " + nowConfig.HistoryTableName + @" where 设备编码 = @deviceCode  and 是否在线 =1          
                                )realDate,
                                (
                                   select count(1) as AlarmTotal from (
                                   select code from 报警_记录表 where isnull(是否删除,0)=0
                                   union all
                                   select code from 报警_记录表_实时表 where isnull(是否删除,0)=0)alarm
                                   inner join (
                                      select csta.code from SCADA_Station psta
                                      inner join SCADA_Station csta on psta.id = csta.pid 
                                      where psta.code = @deviceCode
                                      union all
                                      select code from SCADA_Station sta
                                      where sta.code = @deviceCode
                                   ) sta on alarm.code = sta.code
                                )alarm";
            // Only the two columns RealDay and AlarmTotal are copied from this row into model.
            var result = await _dapperService.QueryFirstOrDefaultAsync<OperationalAnalysis>(sql1,
                new { deviceCode = deviceCode, deviceType = deviceType });

            if (result != null)
            {
                model.RealDay = result.RealDay;
                model.AlarmTotal = result.AlarmTotal;
            }

            #endregion

            #region 

            // Collects distinct start and end date pairs from both alarm tables, for this device's
            // own code only and not its children.
            string sqlStr2 = @"select distinct startDate,endDate 
                           from (
                             select cast(开始时间 as date) as startDate,cast(结束时间 as date) as endDate 
                             from [dbo].[报警_记录表] where Code=@deviceCode  and isnull(是否删除,0)=0
                             union all
                             select cast(开始时间 as date) as startDate,cast(结束时间 as date) as endDate 
                             from [dbo].[报警_记录表_实时表] where Code=@deviceCode  and isnull(是否删除,0)=0
                           )alarm order by startDate,endDate";

            var alarmResult = (await _dapperService.QueryAsync<AlarmDate>(sqlStr2,
                new { deviceCode = deviceCode })).ToList();
            var list1 = new List<DateTime>();
            foreach (var item in alarmResult)
            {
                // Day span is inclusive: a start on the 3rd and an end on the 5th gives 5 - 3 + 1
                // = 3 days, and a same-day alarm gives 1.
                var days = (item.endDate - item.startDate).Days + 1;
                for (int i = 0; i < days; i++)
                {
                    var date = item.startDate.AddDays(i);
                    // Each calendar date is added once, so overlapping alarms count a shared day
                    // only once in FailureDay.
                    if (!list1.Contains(date))
                    {
                        list1.Add(date);
                    }
                }
            }
            model.FailureDay = list1.Distinct().Count();
            if (model.RealDay > 0)
                model.SuccessRate = Math.Round((model.RealDay - model.FailureDay) * 1.0f / model.RealDay * 100, 2);

            #endregion

            #region 

            // Maps the three dictionary entries '设备故障', '设备维修' and '水箱清洗' under '二供全生命周期配置关系' to
            // their work-order main tables. The sys.columns join keeps only tables that have a
            // 所属泵房 column, which the per-table filter below uses.
            sqlStr2 = @"select dic.[Name],事件主表 as [Value] 
                    from [dbo].[工单事件配置表] conf
                    inner join (
                      select cd.NODENAME as [Name],cd.NODEVALUE as [Value]
                      from [dbo].[SYSDATADICTIONARY] pd
                      inner join [dbo].[SYSDATADICTIONARY] cd on pd.NodeId = cd.ParentId 
                      where pd.NodeName='二供全生命周期配置关系' and pd.PARENTID=-1
                      and cd.NODENAME in('设备故障','设备维修','水箱清洗')
                    )dic on conf.业务类型 = dic.[Value]
                    inner join sys.columns c on object_id(conf.事件主表) = c.object_id and c.[name]='所属泵房'";
            var strParams = await _dapperService.QueryAsync<ValueName>(sqlStr2);
            if (strParams.Any())
            {
                List<string> list = new List<string>();
                foreach (var item in strParams)
                {
                    // Each record in a table yields one row tagged with the dictionary name, and
                    // the outer query sums these rows per tag.
                    list.Add("select 1 as [count],'" + item.Name + "' as [Type] from " + item.Value + " where 所属泵房 = @deviceCode");
                }
                var sqlStr = "select [Type],sum([count]) as [count] from (" + string.Join(" union all ", list) + ")a group by [Type]";
                var dt = await _dapperService.QueryAsync(sqlStr, new { deviceCode = deviceCode });
                foreach (DataRow item in dt.Rows)
                {
                    // Tags are matched by name into three counters, and unknown tags are ignored.
                    // A type with no records produces no row, so its counter keeps its default.
                    switch (item["Type"].ToString())
                    {
                        case "设备故障":
                            model.FailureTotal = item["count"].ToInt();
                            break;
                        case "设备维修":
                            model.RepairTotal = item["count"].ToInt();
                            break;
                        case "水箱清洗":
                            model.TankCleaningTotal = item["count"].ToInt();
                            break;
                        default:
                            break;
                    }
                }
            }

            #endregion

            #region 

            // Counts completed patrol and maintenance tasks by the business type of their plan
            // template. Only '保养' and '巡检' are mapped below.
            sqlStr2 = @"select 业务类型 as busType,count(1) _count 
                    from [dbo].[设备_巡维保任务表] task
                    inner join 配置_巡维保计划模板表 model on task.模板名称 = model.业务名称
                    where 任务状态='已完成' and 设备编码=@deviceCode
                    group by 业务类型";
            var dt1 = await _dapperService.QueryAsync(sqlStr2, new { deviceCode = deviceCode });
            foreach (DataRow item in dt1.Rows)
            {
                switch (item["busType"].ToString())
                {
                    case "保养":
                        model.MaintainTotal = item["_count"].ToInt();
                        break;
                    case "巡检":
                        model.InspectionTotal = item["_count"].ToInt();
                        break;
                    default:
                        break;
                }
            }

            #endregion

            return model;
        }

        public async Task<List<OperationMonitor>> GetDeviceOperationMonitor(string deviceCode, string deviceType, int versionId)
        {
            // Sensors for the point-table version are ordered by group order, then item order.
            // Unit comes from a left join on sensor type, so it can be null.
            var sql = @"SELECT a.名称 as sensorName,t.unit
                           FROM [dbo].[PointAddressEntry] a 
                           left join 配置_点表分组配置表 b on a.点位分组ID=b.ID 
                           left join SCADA_SensorType t on a.传感器类型ID=t.Id
                           where 1=1 and a.版本ID=@versionId order by 分组排序,排序";
            var sensors = (await _dapperService.QueryAsync<SensorInfo>(sql, new { versionId = versionId })).ToList();
            // '是否在线' is inserted first only when the version lacks it. If it is already present,
            // it keeps its original position.
            if (!sensors.Any(w => w.sensorName == "是否在线"))
            {
                sensors.Insert(0, new SensorInfo { sensorName = "是否在线", unit = "" });
            }
            var config = await _businessService.GetSelfDeviceTypeConfig(deviceType, "");
            // Each sensor name is bracket-quoted and comma-joined, so ["A","B"] becomes "[A],[B]".
            // Every name must be a column of the real-time table.
            var columns = "[" + string.Join("],[", sensors.Select(w => w.sensorName)) + "]";
            sql = @"select " + columns + " from " + config.RealTimeTableName + @" where 设备编码=@deviceCode";
            var datas = await _dapperService.QueryAsync(sql, new { deviceCode = deviceCode });
            List<OperationMonitor> list = new List<OperationMonitor>();
            foreach (var item in sensors)
            {
                var model = new OperationMonitor();
                model.sensorName = item.sensorName;
                model.unit = item.unit;
                // Only the first real-time row is read. With no row, every value stays at its
                // default while names and units are still returned.
                if (datas.Rows.Count > 0)
                {
                    model.value = datas.Rows[0][model.sensorName].ToDecimal();
                }
                list.Add(model);
            }
            return list;
        }

        #endregion


        public async Task<List<OperatingCondition>> GetDeviceOperatingCondition(string deviceCode, string deviceType)
        {
            #region  在离线情况

            var config = await _businessService.GetSelfDeviceTypeConfig(deviceType, "");

            List<OperatingCondition> list = new List<OperatingCondition>();
            // Numbers from master..spt_values with TYPE 'P' are added as day offsets to produce a
            // calendar from @startDate to @endDate. Style 23 formats each date as yyyy-mm-dd to
            // match 统计时间, and the left join keeps days without daily online-hours statistics with
            // a null value.
            var sql = @"select [Date] as [Key],统计值 as [Value] from (
                            SELECT Convert(varchar(10),DATEADD(day,number,@startDate),23) AS [Date]                                                                              
                            FROM master..spt_values WHERE TYPE = 'P' 
                            AND DATEADD(day,number,@startDate) <= @endDate)[Date]
                            left join " + config.StatisticTableName + @" [Data] on 统计时间 = [Date].[Date] 
                            and 设备编码=@code and 指标名称='在线时长' and 统计周期 ='日'";
            // The window is the seven days ending yesterday, so today is excluded.
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now.AddDays(-1);
            var dt = await _dapperService.QueryAsync<KeyValue>(sql, new { code = deviceCode, startDate = startDate.ToString("yyyy-MM-dd"), endDate = endDate.ToString("yyyy-MM-dd") });
            #endregion

            #region 报警
            // Groups non-deleted alarms from both tables by start date, giving each day's earliest
            // start and latest end within the window.
            sql = @"select min(开始时间) as 开始时间,max(结束时间) as 结束时间 
                    from (
                      select convert(date,开始时间,120)[Date],开始时间,结束时间 
                      from [dbo].[报警_记录表] 
                      where Code=@deviceCode and isnull(是否删除,0)=0 and 开始时间 between @startDate and @endDate
                      union all
                      select convert(date,开始时间,120)[Date],开始时间,结束时间 
                      from [dbo].[报警_记录表_实时表] 
                      where Code=@deviceCode and isnull(是否删除,0)=0 and 开始时间 between @startDate and @endDate
                    )A group by [Date]";
            var alarmData = await _dapperService.QueryAsync(sql, new
            {
                deviceCode = deviceCode,
                startDate = startDate.ToString("yyyy-MM-dd 00:00:00"),
                endDate = endDate.ToString("yyyy-MM-dd 23:59:59")
            });
            #endregion
            // The priority value decides which state wins when online and alarm time overlap; only
            // the value '离线' is tested below.
            var priority = await GetPriority();
            foreach (var item in dt)
            {
                var online = Convert.ToDateTime(item.Key);
                var model = new OperatingCondition();
                model.date = online.ToString("MM.dd");
                if (item.Value.HasValue)
                {
                    // Online hours above 23.5 become a full 24, and a missing statistic becomes 0;
                    // for example, 23.7 becomes 24 and 20 stays 20.
                    if (item.Value.Value > 23.5)
                    {
                        model.Online = 24;
                    }
                    else
                    {
                        model.Online = (decimal)item.Value.Value;
                    }
                }
                else
                {
                    model.Online = 0;
                }
                model.Offline = 24 - model.Online;
                // Days are compared by day of month only. This is unambiguous because seven
                // consecutive dates never repeat a day number.
                foreach (DataRow row in alarmData.Rows)
                {
                    DateTime? startTime = row["开始时间"].ToDateTime();
                    DateTime? endTime = row["结束时间"].ToDateTime();
                    // There are three cases. If start and end both fall on this day, the exact
                    // duration is added. If only the start falls on this day, 24 minus the start
                    // hour is added, so an open alarm starting at 22:30 adds 2. If only the end
                    // falls on this day, the end hour is added.
                    if (startTime.Value.Day == online.Day)
                    {
                        if (endTime != null)
                        {
                            if (endTime.Value.Day == online.Day)
                            {
                                model.Alarm = model.Alarm + (decimal)(endTime.Value - startTime.Value).TotalHours;
                                continue;
                            }
                        }
                        model.Alarm = model.Alarm + (decimal)(24 - startTime.Value.Hour);
                    }
                    else
                    {
                        if (endTime != null)
                        {
                            if (endTime.Value.Day == online.Day)
                            {
                                model.Alarm = model.Alarm + endTime.Value.Hour;
                            }
                        }
                    }
                }
                // In '离线' priority, offline hours stay fixed and the alarm is capped at the
                // remaining hours, with online taking what is left. Online 20 with alarm 3 gives
                // online 17; alarm 22 gives online 0 and alarm 20.
                if (priority == "离线")
                {
                    if (24 == model.Offline)
                    {//离线
                        model.Alarm = 0;
                    }
                    else
                    {
                        if (24 - model.Offline >= model.Alarm)// 在线+报警不能超过24小时
                        {
                            model.Online = 24 - model.Offline - model.Alarm;
                        }
                        else
                        {
                            model.Online = 0;
                            model.Alarm = 24 - model.Offline;
                        }
                    }
                }
                else
                {
                    // Otherwise the alarm takes precedence. At 24 or more it fills the day; below
                    // that, offline shrinks if needed. Alarm 5 with offline 4 gives online 15;
                    // alarm 22 with offline 4 gives offline 2 and online 0. In every branch the
                    // three values sum to 24.
                    if (model.Alarm >= 24)
                    {//报警
                        model.Alarm = 24;
                        model.Offline = 0;
                        model.Online = 0;
                    }
                    else
                    {//排除报警
                        if (24 - model.Alarm >= model.Offline)// 在线+报警不能超过24小时
                        {
                            model.Online = 24 - model.Offline - model.Alarm;
                        }
                        else
                        {
                            model.Online = 0;
                            model.Offline = 24 - model.Alarm;
                        }
                    }
                }
                list.Add(model);
            }
            return list;
        }

        public async Task<FaultRepairModel> GetFaultRepairMaintenance(string deviceCode, DateTime? startDate, DateTime? endDate)
        {
            var model = new FaultRepairModel();

            #region  故障信息
            // Finds work-order main tables that have both a 所属泵房 and a 故障类型 column. Column names
            // are unique per table, so _count = 2 means both are present.
            var sql = @"select name from (
                      select t.name,count(1) _count from sys.tables t
                      inner join sys.columns c on t.object_id = c.object_id
                      inner join 工单事件配置表 td on t.name = td.事件主表
                      where c.name in ('所属泵房','故障类型')
                      group by t.name
                    )a where a._count=2";
            var strParams = await _dapperService.QueryAsync<string>(sql);
            if (strParams.Any())
            {
                List<string> list = new List<string>();
                foreach (var item in strParams)
                {
                    // Takes the non-deleted records for this device from each table, and the outer
                    // query counts them per fault type across all tables.
                    list.Add(@"select 故障类型 from " + item + @" where 所属泵房=@deviceCode and isnull(是否删除,0)=0");
                }
                sql = @"select 故障类型 as TypeName,count(1) Total 
                             from (
                              " + string.Join(" union all ", list) + @"
                             )A group by 故障类型";
                var dt = await _dapperService.QueryAsync<FaultType>(sql, new { deviceCode = deviceCode });
                model.FaultTypeTotals = dt.ToList();
            }
            #endregion

            #region  预防性维保相关
            // If either date is missing, both are replaced with the first and last day of the
            // current month.
            if (!startDate.HasValue || !endDate.HasValue)
            {
                startDate = Tools.GetMonthFirstDay(DateTime.Now);
                endDate = Tools.GetMonthLastDay(DateTime.Now);
            }
            // The same catalog check as above, but requiring all four repair columns.
            sql = @"select name from (
                    select t.name,count(1) _count from sys.tables t
                    inner join sys.columns c on t.object_id = c.object_id
                    inner join 工单事件配置表 td on t.name = td.事件主表
                    where c.name in ('所属泵房','维修时间','维修类型','维修内容')
                    group by t.name)a where a._count=4";
            strParams = await _dapperService.QueryAsync<string>(sql);
            if (strParams.Any())
            {
                List<string> list = new List<string>();
                foreach (var item in strParams)
                {
                    list.Add(@"select 维修时间,维修类型,维修内容 from " + item + @" where 所属泵房=@deviceCode and isnull(是否删除,0)=0 and 维修时间 between @startDate and @endDate");
                }
                sql = @"select 维修时间 as RepairDate,维修类型 as RepairType,维修内容 as RepairContent
                             from (
                              " + string.Join(" union all ", list) + @"
                             )A order by 维修时间 desc";
                // The end bound is pushed to 23:59:59 on the last day of endDate's month, so an
                // endDate of the 10th still covers the whole month. The start bound begins at
                // midnight.
                var data = await _dapperService.QueryAsync<RepairModel>(sql, new
                {
                    deviceCode = deviceCode,
                    startDate = startDate.Value.ToString("yyyy-MM-dd 00:00:00"),
                    endDate = Tools.GetMonthLastDay(endDate.Value).ToString("yyyy-MM-dd 23:59:59")
                });
                model.RepairList = data.ToList();
                // Non-blank RepairDate values are reparsed and shortened to MM-dd; a value that
                // cannot be parsed makes Convert.ToDateTime throw.
                model.RepairList.ForEach(w =>
                {
                    if (!string.IsNullOrWhiteSpace(w.RepairDate))
                    {
                        w.RepairDate = Convert.ToDateTime(w.RepairDate).ToString("MM-dd");
                    }
                });
            }
            // Groups completed tasks by device, day and business type. IsOverdue is 1 when
            // completion came after the task's end time, and Max makes a day overdue if any of its
            // tasks was.
            sql = @"select [Date],BusType,Max(IsOverdue) as [Status] from (
                    select 设备编码 as DeviceCode,convert(varchar(10),完成时间,120) as [Date],
                    mode.业务类型 as BusType,case when 结束时间>=完成时间 then 0 else 1 end as IsOverdue 
                    from [dbo].[设备_巡维保任务表] task
                    inner join [配置_巡维保计划模板表] mode on task.模板名称 = mode.业务名称
                    where 任务状态='已完成' and 设备编码=@deviceCode 
                    and 完成时间 between @startDate and @endDate
                    )a group by DeviceCode,[Date],BusType";
            // This query runs whether or not any repair tables were found, using the same
            // month-extended bounds.
            var data1 = await _dapperService.QueryAsync<InspectionMaintenance>(sql, new
            {
                deviceCode = deviceCode,
                startDate = startDate.Value.ToString("yyyy-MM-dd 00:00:00"),
                endDate = Tools.GetMonthLastDay(endDate.Value).ToString("yyyy-MM-dd 23:59:59")
            });
            model.Inspections = data1.ToList();
            #endregion

            return model;
        }

        public async Task<List<AlarmMonitoringModel>> GetDeviceAlarmMonitoring(string deviceType, string deviceCode)
        {
            await _businessService.GetParentAndSelfDeviceTypeConfig(deviceType, "");

            async Task<List<AlarmMonitoringModel>> GetAlarms(string _deviceCode)
            {
                // The CTE finds the station, and the alarms cover it and its direct children.
                // Union removes rows that are identical in both alarm tables, the scheme join
                // supplies the scheme name, and the window is today only.
                var sqlAlaram = @"with GetCode as
                           (
                              select Id,Code from SCADA_Station where Code=@deviceCode
                           )
                           select 
                           scheme.方案名称 as schemeName,开始时间 as startDate,结束时间 as endDate,
                           报警内容 as alarmContent,报警等级 as alarmLevel,反馈Id as feedBackId 
                           from (select sta.Id,sta.Code from SCADA_Station sta 
                           inner join GetCode code on sta.PId = code.Id
                           union all
                           select Id,Code from GetCode) Code
                           inner join 
                           (
                              select 方案Id,开始时间,结束时间,报警内容,报警等级,反馈Id,Code
                              from 报警_记录表_实时表 where 开始时间 between @startDate and @endDate
                              union
                              select 方案Id,开始时间,结束时间,报警内容,报警等级,反馈Id,Code 
                              from 报警_记录表 where 开始时间 between @startDate and @endDate
                           )alarm on Code.Code = alarm.Code
                           inner join 报警_方案配置表 scheme on alarm.方案Id = scheme.Id";

                var resultList = await _dapperService.QueryAsync<AlarmMonitoringDto>(sqlAlaram, new
                {
                    deviceCode = _deviceCode,
                    startDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                    endDate = DateTime.Now.ToString("yyyy-MM-dd 23:59:59")
                });

                // Level 1 maps to '普通' and any other level to '紧急', while a feedback id marks the
                // alarm as handled. Duration is in minutes to one decimal, so 90 seconds gives
                // "1.5分钟", and an open alarm has a blank end and duration. Sorting is on the HH:mm
                // string, which follows time order within one day.
                return resultList.Select(w => new AlarmMonitoringModel
                {
                    startDate = w.startDate.ToString("HH:mm"),
                    endDate = w.endDate == null ? "" : w.endDate.Value.ToString("HH:mm"),
                    alarmContent = w.alarmContent,
                    alarmLevel = w.alarmLevel == 1 ? "普通" : "紧急",
                    alarmProgress = w.feedBackId == null ? "未处理" : "已处理",
                    schemeName = w.schemeName,
                    duration = w.endDate == null ? "" : Math.Round((w.endDate.Value - w.startDate).TotalSeconds / 60, 1) + "分钟",
                }).OrderByDescending(w => w.startDate).ToList();
            }
            return await GetAlarms(deviceCode);
        }

        #region « 监测信息 - 生命周期»

        /// <summary>
        /// 获取【设备生命周期】列表
        /// </summary>
        /// <param name="deviceCode">设备编码</param>
        /// <returns></returns>
        public async Task<List<DeviceLifeCycle>> GetDeviceLifeCycleList(string deviceCode)
        {
            // Merges three sources: device log entries; remote-control logs for the device and its
            // direct children, with Status 1 when the result was '成功'; and only the most recent
            // history alarm, wrapped in a derived table so top 1 and order by can sit inside the
            // union.
            string strSQL = @"select 操作人 as OptionUser,操作时间 as OptionDate,描述 as OptionContent,0 as [Status],操作类型 as OptionType
                           from 设备_日志表 where 设备编码=@deviceCode
                           union all
                           select logs.操作人 as OptionUser,操作时间 as OptionDate,控制点位+' '+目标状态 as OptionContent,
                           case when 控制结果='成功' then 1 else 0 end as [Status],'远程控制' as OptionType
                           from (
                             select csta.code from SCADA_Station sta
                             inner join SCADA_Station csta on sta.id=csta.pid
                             where sta.code=@deviceCode
                             union all
                             select code from SCADA_Station sta 
                             where sta.code=@deviceCode
                           )sta
                           inner join SCADA_远程控制_远程控制操作日志 logs on sta.code =logs.设备编码
                           union all
                           select * from (
                           select top 1 '' as OptionUser,开始时间 as OptionDate,
                           (case when 报警等级=1 then '(普通)' else '(紧急)' end ) + 报警内容+' '+cast(datediff(minute,开始时间,结束时间) as varchar)+'min' as OptionContent, 
                           0 as [Status],'设备报警' as OptionType
                           from 报警_记录表 where Code=@deviceCode order by 开始时间 desc)a";

            var deviceLifeCycles = await _dapperService.QueryAsync<DeviceLifeCycle>(strSQL, new { deviceCode = deviceCode });
            // The database order is not relied on; events are sorted by OptionDate in memory.
            return deviceLifeCycles.OrderBy(w => w.OptionDate).ToList();
        }

        /// <summary>
        /// 获取【远程操作日志】记录
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<PagedList<RemoteOperationLog>> GetRemoteOperationLog(OperationLogSearch search)
        {
            // Each filter is appended only when its search field is non-blank. userName and
            // userTName go to LIKE unchanged, so any wildcards come from the caller.
            string whereSql = "";
            if (!string.IsNullOrWhiteSpace(search.deviceCode))
            {
                whereSql += " AND log.设备编码 = @deviceCode ";
            }
            if (!string.IsNullOrWhiteSpace(search.userName))
            {
                whereSql += " AND log.[操作人] LIKE @userName";
            }
            if (!string.IsNullOrWhiteSpace(search.userTName))
            {
                whereSql += " AND uses.名称 LIKE @userTName";
            }

            // A null configuration list throws; an empty list goes on to build SQL with no account
            // selects.
            var typeConfigs = await GetDeviceTypeConfigList();
            if (typeConfigs == null)
            {
                throw new Exception("请输入正确的DeviceType!");
            }

            List<string> accounts = new List<string>();
            foreach (var item in typeConfigs)
            {
                // Each account table supplies code, display name (the short name when it is
                // non-empty, otherwise the full name) and parent code for non-deleted devices.
                accounts.Add("SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM " + item.AccountTableName + " WHERE 是否删除=0");
            }
            // The union of account tables is used twice, once for the device and once for its
            // parent, giving names like "A_B" for parent A and child B, or just "B" with no
            // parent. The inner join drops log rows whose device is in no account table.
            var strSQL = @"SELECT uses.名称 OpreationCode, account.Name DeviceName, [操作人] OpreationName, [操作时间] OpreationTime,
                           [服务类型] ServiceType, [设备编码] DeviceCode, [控制点位] ControlPoint, [控制结果] ControlResult,
                           [控制等待时间] ControlWatiTime, [初始状态] InitStatus, [目标状态] TargetStatus, [实际状态] RealStatus, 
                           [设备类型名称] DeviceType,[服务返回信息] BackContent 
                           FROM [SCADA_远程控制_远程控制操作日志] log 
                           LEFT JOIN FLOW_USERS uses ON uses.工号 = log.操作人
                           INNER JOIN (
                             SELECT sta.编码 CODE,ISNULL(PSta.设备名称 + '_', '') + sta.设备名称 Name 
                             FROM (" + string.Join(" UNION ", accounts) + @") sta
                             LEFT JOIN (" + string.Join(" UNION ", accounts) + @") pSta ON sta.父设备编码 = pSta.编码
                           ) account ON account.CODE = log.设备编码 
                           WHERE log.操作时间 BETWEEN @startDate AND @endDate" + whereSql;

            // Paging is delegated to QueryPageAsync with newest operations first, and the date
            // bounds are formatted to whole seconds.
            var result = await _dapperService.QueryPageAsync<RemoteOperationLog>(strSQL, "OpreationTime desc", search.pageIndex, search.pageSize, new
            {
                deviceCode = search.deviceCode,
                startDate = search.dateFrom.ToString("yyyy-MM-dd HH:mm:ss"),
                endDate = search.dateTo.ToString("yyyy-MM-dd HH:mm:ss"),
                userName = search.userName,
                userTName = search.userTName
            });
            return result;
        }

        #endregion
    }
}
