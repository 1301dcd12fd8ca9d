/*
 * Serves device monitoring screens by reading SQL Server tables whose names come from a
 * per-device-type configuration record, then shaping the rows into DTOs. Each public method loads
 * that configuration through _business first and throws if it is missing. It then builds SQL text,
 * with identifiers bracket-quoted by QuoteName and filter values bound as parameters, and runs it
 * through _dapperService. Some queries are sent as one multi-statement batch and come back as a
 * tuple of result sets. The results are post-processed in memory: status labels, rounding to the
 * sensor's decimal places, and grouping per device code.
 */
using ICSharpCode.SharpZipLib.Zip;
using Panda.Common;
using Spire.Xls;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Holds no state beyond the two injected services, so calls do not depend on each other or on
    /// their order.
    /// </summary>
    public class PredictionService : IPredictionService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// Runs the SQL text built here and maps result columns to DTO properties by their aliases,
        /// such as time, max and realValue.
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// Supplies device type configuration, system configuration values and the user permission
        /// subquery.
        /// </summary>
        private readonly IBusinessService _business;

        public PredictionService(IDapperService dapperService, IBusinessService business)
        {
            _dapperService = dapperService;
            _business = business;
        }

        /// <summary>
        /// Sensor names and the derived prediction table name go straight into SQL text, so they
        /// are wrapped in brackets with any ']' doubled; for example, a]b becomes [a]]b], and null
        /// becomes [].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// 获取智能预测信息（预测值集合、实际值）
        /// </summary>
        /// <param name="q">查询条件</param>
        /// <returns>预测值集合</returns>
        public async Task<PredictIntelligent> GetIntelligentPredict(Q_Predict q)
        {
            // Only config.HistoryTableName is used here; the prediction table name is built from
            // the device type itself.
            var config = await _business.GetSelfDeviceTypeConfig(q.deviceType);
            if (config == null)
            {
                throw new Exception("获取[配置_物联设备类型配置表]数据失败！");
            }

            // Extends the end by the length of the requested span, so the forecast window matches
            // the history window. For example, dateFrom 08:00 and dateTo 10:00 give a 120-minute
            // span, so predictions are read from 10:00 to 12:00.
            DateTime dateTo = q.dateTo.AddMinutes((q.dateTo - q.dateFrom).TotalMinutes);
            // Time bounds are inlined as Unix seconds, and the other values are parameters.
            // CONVERT style 20 returns the time as 'yyyy-mm-dd hh:mi:ss' text.
            var sql = $@"select  CONVERT(varchar(100), 预测时间, 20)  time, 最大值 max, 最小值 min, 平均值 avg from {QuoteName("数据_智能_预测_" + q.deviceType)} 
                        where 设备编码 = @code  and 预测时间戳 >= {DBTool.ToUnixTimeSeconds(q.dateTo)}
                        and 预测时间戳 <= {DBTool.ToUnixTimeSeconds(dateTo)} and 指标名称 = @sensorName and 预测周期 = @staticCycle
                        order by 预测时间";
            //预测值
            var info = new PredictIntelligent();
            // staticCycle is sent as a string to match the 预测周期 comparison. Both timestamp bounds
            // are inclusive.
            info.predicts = await _dapperService.QueryAsync<PredictResult>(sql, new { code = q.deviceCode, sensorName = q.sensorName, staticCycle = Convert.ToString(q.staticCycle) });

            // The sensor name is used as the column name. The cast to decimal(18,2) fixes actual
            // values at two decimals, whatever the sensor's configured precision.
            sql = @$"select  CONVERT(varchar(100), 采集时间, 20) time, convert(decimal(18,2),{QuoteName(q.sensorName)}) value from {config.HistoryTableName} where 设备编码 = @code  
                     and 采集时间 >= '{ DBTool.ToDateString(q.dateFrom, "yyyy-MM-dd HH:mm:ss")}'  and 采集时间 <= '{DBTool.ToDateString(q.dateTo, "yyyy-MM-dd HH:mm:ss")}' 
                     order by 采集时间";
            //实际值
            info.hisDatas = await _dapperService.QueryAsync<HisDatas>(sql, new { code = q.deviceCode });

            // Either list can be empty; no check is made that any rows were found.
            return info;
        }

        /// <summary>
        /// 获取多个设备实时数据
        /// </summary>
        public async Task<IEnumerable<RealDeviceM>> GetRealDeviceList(string deviceType, string sensorName, int userId, bool userAccess, string deviceName, string status)
        {
            // When this value is "离线", offline status outranks alarm; otherwise alarm outranks
            // offline. The SQL filters below and the status labels further down both follow this
            // rule, so a filtered list agrees with the labels it shows.
            string priority = await _business.GetSysConfigurateValue("设备状态优先级");
            string wheresql = "";
            // An empty or unrecognised status leaves wheresql empty, so no status filter is
            // applied.
            if (!string.IsNullOrWhiteSpace(status))
            {
                switch (status)
                {
                    // A null online flag counts as online here. A device also needs at least one
                    // sample and no active alarm.
                    case "正常":
                        wheresql = " and (是否在线=1 or 是否在线 is null) and ISNULL(是否报警,0) != 1 and 采集时间 is not null";
                        break;
                    case "报警":
                        // With offline priority, an alarming device only shows as alarm while
                        // online, so offline alarming devices are left out.
                        if (priority == "离线")
                        {
                            wheresql = " and ISNULL(是否报警,0)=1 and (是否在线=1 or 是否在线 is null) and 采集时间 is not null";
                        }
                        else
                        {
                            wheresql = " and 是否报警=1";
                        }
                        break;
                    case "离线":
                        // With offline priority, every offline device or device with no sample
                        // matches, alarm or not. Otherwise offline devices that are alarming are
                        // left out, because they display as alarm.
                        if (priority == "离线")
                        {
                            wheresql = " and (是否在线=0 or 采集时间 is null)";
                        }
                        else
                        {
                            wheresql = " and ((是否在线=0 and ISNULL(是否报警,0) != 1) or 采集时间 is null)";
                        }
                        break;
                    // The attention join is restricted to the user, so userId 0 follows nothing.
                    case "关注":
                        wheresql = "  and att.Id is not null";
                        break;
                }
            }
            var config = await _business.GetSelfDeviceTypeConfig(deviceType);
            if (config == null)
            {
                throw new Exception("获取[配置_物联设备类型配置表]数据失败！");
            }
            // Permission filtering applies only for a positive userId with userAccess set. An
            // empty permission subquery leaves the list unrestricted, and the subquery must return
            // device codes.
            if (userId > 0 && userAccess)
            {
                var userSQL = await _business.GetPermissionSql(userId, "");
                if (!string.IsNullOrWhiteSpace(userSQL))
                {
                    wheresql = wheresql + $" and a.编码 in ({userSQL})";
                }
            }

            // Matches deviceName as a substring of either the full or the short name. The value is
            // bound as a parameter, not inlined.
            string nameSQL = !string.IsNullOrWhiteSpace(deviceName) ? " AND (设备名称 like '%' + @deviceName + '%' OR 设备简称 like '%' + @deviceName + '%') " : "";
            // The user filter sits in the LEFT JOIN condition rather than WHERE, so devices
            // without attention still appear with isFocus 0; with no user (0) nothing is followed.
            string attentionSQL = $" AND att.UserId={userId}";

            string sql = "";
            // A device type with a parent type prefixes each name with the parent's name and '_',
            // so parent P and device D give P_D. ISNULL keeps the bare name when there is no
            // parent row.
            if (!string.IsNullOrWhiteSpace(config.ParentDeviceType))
            {
                var pconfigMin = await _business.GetSelfDeviceTypeConfig(config.ParentDeviceType);
                if (pconfigMin == null)
                {
                    throw new Exception("获取[配置_物联设备类型配置表]数据失败！");
                }
                // The inner joins drop devices that lack a SCADA_Station row or a real-time row.
                // The display name prefers the short name when it is not empty.
                sql = $@"SELECT ISNULL(psta.设备名称+'_','')+ a.设备名称 AS sName, b.{QuoteName(sensorName)} realValue, 
                            b.更新时间 realTime, ISNULL(b.是否在线,0) AS isOnline, a.编码 code,
                            ISNULL(b.是否报警,0) AS isAlarm,CASE WHEN att.ID IS NULL THEN 0 ELSE 1 END AS isFocus 
                            FROM (SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM {config.AccountTableName} WHERE ISNULL(是否删除,0)=0 {nameSQL}) a
                            INNER JOIN SCADA_Station sta ON a.编码 = sta.code
                            LEFT JOIN (SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM {pconfigMin.AccountTableName} WHERE ISNULL(是否删除,0)=0) psta ON a.父设备编码 = psta.编码
                            LEFT JOIN SCADA_StationAttention att ON sta.Id = att.StationID {attentionSQL} 
                            INNER JOIN {config.RealTimeTableName} b ON a.编码 = b.设备编码
                            WHERE 1=1 
                            {wheresql}
                            order by b.更新时间 desc ";
            }
            else
            {
                sql = $@"SELECT a.设备名称 AS sName, b.{QuoteName(sensorName)} realValue, 
                            b.更新时间 realTime, ISNULL(b.是否在线,0) AS isOnline, a.编码 code,
                            ISNULL(b.是否报警,0) AS isAlarm,CASE WHEN att.ID IS NULL THEN 0 ELSE 1 END AS isFocus 
                            FROM (SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM {config.AccountTableName} WHERE ISNULL(是否删除,0)=0 {nameSQL}) a
                            INNER JOIN SCADA_Station sta ON a.编码 = sta.code
                            LEFT JOIN SCADA_StationAttention att ON sta.Id = att.StationID {attentionSQL} 
                            INNER JOIN {config.RealTimeTableName} b ON a.编码 = b.设备编码
                            WHERE 1=1 
                            {wheresql}
                            order by b.更新时间 desc ";
            }

            // Looks up the unit and decimal places for this sensor name under the device type's
            // active, undeleted address scheme.
            var sql1 = $@"SELECT type.Name, type.DecimalPoint, type.Unit FROM 配置_物联设备类型配置表 config
                                INNER JOIN pointAddress pa ON pa.FName = config.地址方案名
                                INNER JOIN pointAddressEntry pae ON pae.版本ID = pa.ID
                                INNER JOIN SCADA_SensorType type ON pae.[传感器类型ID] = type.ID
                                WHERE 是否激活=1 AND FIsDelete=0
                                AND ISNULL(pae.是否删除, 0) =0  AND 设备类型 = @deviceType AND 名称= @sensorName";

            // Both statements travel in one batch: the first result set maps to RealDeviceM
            // (Item1) and the second to SensorTypeM (Item2). deviceName is always passed, even
            // when nameSQL does not use it.
            var t = await _dapperService.QueryMultipeAsync<RealDeviceM, SensorTypeM>(sql + "; \r\n" + sql1, new { deviceName, deviceType, sensorName });

            var info = t.Item1;
            // Only the first metadata row is used. With none, the unit stays null and values are
            // rounded to 2 places.
            var dunit = t.Item2.FirstOrDefault();
            if (dunit == null)
            {
                dunit = new SensorTypeM()
                {
                    DecimalPoint = 2
                };
            }

            foreach (var item in info)
            {
                // Offline priority orders the labels offline, alarm, then "在线"; the other setting
                // orders them alarm, "在线", then offline.
                if (priority == "离线")
                {
                    item.status = !item.isOnline ? "离线" : (item.isAlarm ? "报警" : "在线");
                }
                else
                {
                    item.status = item.isAlarm ? "报警" : (item.isOnline ? "在线" : "离线");
                }


                item.unit = dunit.Unit;
                if (item.realValue != null)
                {
                    // Math.Round's default midpoint rule rounds ties to the even digit.
                    item.realValue = Math.Round(item.realValue.Value, dunit.DecimalPoint);
                }
            }

            return info;
        }

        /// <summary>
        /// 获取预测曲线（历史统计、极值、报警、预测值）
        /// </summary>
        /// <param name="q">查询条件</param>
        /// <returns>各设备预测曲线</returns>
        public async Task<List<PredictDto>> GetPredictCurve(Q_PredictCurve q)
        {
            // Only the statistic and history table names from this configuration are used; the
            // prediction table is named from deviceType.
            var dconfig = await _business.GetSelfDeviceTypeConfig(q.deviceType);
            if (dconfig == null)
            {
                throw new Exception("获取[配置_物联设备类型配置表]数据失败！");
            }

            // One captured "now" anchors every window below, so all five queries cover the same
            // instant.
            var t = System.DateTime.Now;
            var ut = new DateTimeOffset(t).ToUnixTimeSeconds();
            // Any timeType without "天" counts as hours. The number comes from stripping both unit
            // words, so "3天" gives 3 days and "6小时" gives 6 hours. Text that does not parse leaves
            // val at 0.
            var reptype = q.timeType.Contains("天") ? "天" : "小时";
            int.TryParse(q.timeType.Replace("小时", "").Replace("天", ""), out int val);
            // A zero or unparsable count falls back to 12 units, so a bare "天" means 12 days.
            if (val == 0)
            {
                val = 12;
            }
            string s1 = "";
            string s2 = "";
            DateTime date;
            var sensorColumn = QuoteName(q.sensorName);

            // History, statistics and alarms look back [t - val, t], while predictions look ahead
            // [t, t + val] in Unix seconds. For example, "2天" reads daily statistics dated from
            // two days ago through today, and predictions up to two days ahead.
            if (reptype == "天")
            {
                date = t.AddDays(-val);
                var ut2 = new DateTimeOffset(t.AddDays(val)).ToUnixTimeSeconds();
                s1 = $" and 统计时间 >= '{date.ToString("yyyy-MM-dd")}' and 统计时间 <= '{t.ToString("yyyy-MM-dd")}' and 统计周期 = '日'";
                s2 = $@" and 预测时间戳 between {ut} and  {ut2}";
            }
            else
            {
                date = t.AddHours(-val);
                var ut2 = new DateTimeOffset(t.AddHours(val)).ToUnixTimeSeconds();
                // Hourly statistics are bounded at hour precision ('yyyy-MM-dd HH'), and daily
                // ones at date precision.
                s1 = $" and 统计时间 >= '{date.ToString("yyyy-MM-dd HH")}' and 统计时间 <= '{t.ToString("yyyy-MM-dd HH")}'  and 统计周期 = '小时' ";
                s2 = $@"  and 预测时间戳 between {ut} and  {ut2}";
            }

            // Each statistic row carries one 统计类型, so the CASE puts its value in exactly one of
            // the three columns and leaves the others null. Rows are not merged, so one time can
            // appear up to three times.
            var sql1 = $@"select  设备编码 code, 统计时间 time,
                                    case 统计类型 when 'Avg' then 统计值 else null end avgValue, 
                                    case 统计类型 when 'Max' then 统计值 else null end maxValue,
                                    case 统计类型 when 'Min' then 统计值 else null end minValue
                                    from {dconfig.StatisticTableName}  where 设备编码 in @codes 
                                    and 指标名称=@sensorName  and 统计类型 in ('Max','Avg','Min') {s1}  order by 更新时间  ; ";

            // Reads every prediction cycle; only rows whose cycle is 60 are used later.
            string sql = $@"select 设备编码 code, 预测时间 time, 预测周期值 cycle, 平均值 avgValue, 最大值 maxValue, 最小值 minValue  from {QuoteName("数据_智能_预测_" + q.deviceType)} 
                                    where  设备编码 in @codes  
                                    and 指标名称=@sensorName   {s2}";

            //最高最低统计
            var sql2 = $@"select 1 type, 设备编码 code,采集时间 time, {sensorColumn} value from (
                            select row_number() over(partition by 设备编码 order by {sensorColumn} desc) as num, 设备编码,采集时间, {sensorColumn} from  {dconfig.HistoryTableName} 
                            where  设备编码 in @codes and 采集时间 >= '{Tools.ToTimeString(date, "yyyy-MM-dd HH:mm:ss")}' and 采集时间 <= '{Tools.ToTimeString(t, "yyyy-MM-dd HH:mm:ss")}' and {sensorColumn} is not null
                        ) t where t.num = 1
			                        union all
				                        select 2 type, 设备编码 code,采集时间 time, {sensorColumn} value from (
                            select row_number() over(partition by 设备编码 order by {sensorColumn} asc) as num, 设备编码,采集时间, {sensorColumn} from  {dconfig.HistoryTableName} 
                            where  设备编码 in @codes and 采集时间 >= '{Tools.ToTimeString(date, "yyyy-MM-dd HH:mm:ss")}' and 采集时间 <= '{Tools.ToTimeString(t, "yyyy-MM-dd HH:mm:ss")}' and {sensorColumn} is not null
                        ) t where t.num = 1 
                        union all
                            select 3 type, 设备编码 code,null time, Avg({sensorColumn}) from  {dconfig.HistoryTableName} 
                            where  设备编码 in @codes and 采集时间 >= '{Tools.ToTimeString(date, "yyyy-MM-dd HH:mm:ss")}' and 采集时间 <= '{Tools.ToTimeString(t, "yyyy-MM-dd HH:mm:ss")}' and {sensorColumn} is not null
                             group by 设备编码";
            // This is the same sensor metadata lookup used for the real-time list.
            var sql3 = $@"select type.Name, type.DecimalPoint, type.Unit from 配置_物联设备类型配置表 config
                                inner join pointAddress pa on pa.FName = config.地址方案名
                                inner join pointAddressEntry pae on pae.版本ID = pa.ID
                                inner join SCADA_SensorType type on pae.[传感器类型ID] = type.ID
                                where 是否激活=1 and FIsDelete=0
                                and isnull(pae.是否删除, 0) =0  and 设备类型 = @deviceType and 名称= @sensorName";

            //标准值预警统计
            var sql4 = $@"select x.code, x.sensorID, x.alarmLowLimit, x.alarmHighLimit, k.开始时间 startTime,k.结束时间 endTime, k.报警值 value from  (								
	                                            select distinct sta.code , sen.Id sensorId,c.报警低限 AlarmLowLimit,c.报警高限 AlarmHighLimit from SCADA_Station sta 
	                                            inner join SCADA_Sensor sen on sta.ID = sen.StationID
	                                            inner join 配置_物联设备类型配置表 config on sta.LedgerID = config.ID
	                                            inner join 报警_方案配置表 info on info.设备类型 = config.设备类型
	                                            join
		                                            ( select 方案ID,ID 配置ID,取值方式 ,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限,标签名 sensor from 报警_设备类型配置表 where 是否删除=0 
			                                            union
			                                            select 方案ID,ID 配置ID,取值方式,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限,convert(varchar(50),pointAddressEntryID) sensor from 报警_地址方案配置表 where 是否删除=0 
			                                            union
			                                            select 方案ID,ID 配置ID,取值方式,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限,convert(varchar(50),sensorid) sensor from 报警_传感器配置表 where 是否删除=0 
		                                            )c 
	                                            on c.方案ID = info.ID  and ((c.sensor =@sensorName ) OR (c.sensor=convert(varchar(50),sen.ID)) OR (convert(varchar(50),sen.PointAddressID)=c.sensor))
	                                            where config.设备类型=@deviceType and sta.code in @codes and sen.Name= @sensorName
                                            ) x
                                            left join
                                            (
                                                 select SensorID,Code,开始时间,结束时间,报警值 from 报警_记录表 
                                                  where code in @codes and 开始时间 >= '{Tools.ToTimeString(date, "yyyy-MM-dd HH:mm:ss")}' and 结束时间 <= '{Tools.ToTimeString(t, "yyyy-MM-dd HH:mm:ss")}'
                                                 union all
                                                 select SensorID,Code,开始时间,结束时间,报警值 from 报警_记录表_实时表
                                                 where code in @codes  and 开始时间 >= '{Tools.ToTimeString(date, "yyyy-MM-dd HH:mm:ss")}'
                                            )k on x.code = k.code and x.SensorID = k.SensorID";
            // The five statements run as one batch, and the result sets map in order to Item1
            // through Item5. The concatenation order must match the type arguments.
            var res = await _dapperService.QueryMultipeAsync<PredicTempM, PredicTempM, MaxMinTimeM, SensorTypeM, AlarmM>(
                    sql1 + "; \r\n" + $"{sql}" + "; \r\n" + $"{sql2}" + "; \r\n" + $"{sql3}" + "; \r\n" + $"{sql4}",
                    new { codes = q.deviceCodes, sensorName = q.sensorName, deviceType = q.deviceType }
                );

            var actuals = res.Item1;
            var predicts = res.Item2;
            // Rows tagged type 1 are each device's highest sample with its time (row_number
            // descending, first row), type 2 the lowest, and type 3 the average with a null time.
            // All cover the look-back window and skip null samples; ties pick any one row.
            var statics = res.Item3;

            // As in the real-time list, a missing metadata row means a null unit and 2 decimal
            // places.
            var dunit = res.Item4.FirstOrDefault();
            if (dunit == null)
            {
                dunit = new SensorTypeM()
                {
                    DecimalPoint = 2
                };
            }
            var ares = new List<PredictDto>();
            // Output follows the requested codes one for one, including codes with no data or
            // repeated codes.
            foreach (var code in q.deviceCodes)
            {
                // 实际数据 

                var x = new PredictDto()
                {
                    code = code,
                    unit = dunit.Unit,
                };

                //报警
                var alarm = res.Item5 == null ? null : res.Item5.FirstOrDefault(x => x.code == code);
                // The alarm query left-joins matched alarm configurations to alarm records, so a
                // code with limits but no records still yields one row, with a null value. The
                // limits come from the first row for the code.
                x.alarmHighLimit = alarm?.alarmHighLimit;
                x.alarmLowLimit = alarm?.alarmLowLimit;

                // Only rows with an alarm value become alarm history, which drops configuration
                // rows that had no matching record. The value passes 0 where other conversions
                // pass the sensor's decimal places.
                var alarmList = res.Item5?.Where(x => x.code == code && x.value != null)
                    .Select(x => new AlarmM()
                    {
                        startTime = Tools.ToTimeString(x.startTime, "yyyy-MM-dd HH:mm:ss"),
                        endTime = Tools.ToTimeString(x.endTime, "yyyy-MM-dd HH:mm:ss"),
                        value = DBTool.ToDoubleNull(x.value, 0),
                    }).ToList();
                x.hisAlarms = alarmList;
                //历史曲线
                var subActual = actuals == null ? null : actuals.Where(x => x.code == code);

                // hisDetail keeps the statistics query order (更新时间) and is left unset when the
                // code has no statistic rows.
                if (subActual.Any())
                {
                    x.hisDetail = subActual.Select(x => new PredictResult()
                    {
                        time = x.time,
                        Avg = DBTool.ToDoubleNull(x.avgValue, dunit.DecimalPoint),
                        Max = DBTool.ToDoubleNull(x.maxValue, dunit.DecimalPoint),
                        Min = DBTool.ToDoubleNull(x.minValue, dunit.DecimalPoint),
                    }).ToList();

                }

                //极值统计
                var sm = statics == null ? null : statics.Where(x => x.code == code && x.type == 1).FirstOrDefault();
                // Max, Min and Avg are always added in that order. When no row exists for the
                // code, val and time stay null.
                x.his.Add(new MaxDto()
                {
                    type = "Max",
                    val = sm == null ? null : DBTool.ToDoubleNull(sm.value, dunit.DecimalPoint),
                    time = sm == null ? null : Tools.ToTimeString(sm.time, "yyyy-MM-dd HH:mm:ss")
                });

                sm = statics == null ? null : statics.Where(x => x.code == code && x.type == 2).FirstOrDefault();
                x.his.Add(new MaxDto()
                {
                    type = "Min",
                    val = sm == null ? null : DBTool.ToDoubleNull(sm.value, dunit.DecimalPoint),
                    time = sm == null ? null : Tools.ToTimeString(sm.time, "yyyy-MM-dd HH:mm:ss")
                });

                //平均值
                sm = statics == null ? null : statics.Where(x => x.code == code && x.type == 3).FirstOrDefault();
                x.his.Add(new MaxDto()
                {
                    type = "Avg",
                    val = sm == null ? null : DBTool.ToDoubleNull(sm.value, dunit.DecimalPoint),
                });

                //预测值

                var subPredicts = predicts == null ? null : predicts.Where(x => x.code == code && x.cycle == 60);

                if (subPredicts.Any())
                {
                    // Sorted by prediction time, while the extremes below are searched in query
                    // order.
                    x.futureDetail = subPredicts.OrderBy(x => x.time).Select(x => new PredictResult()
                    {
                        time = DBTool.ToDateString(x.time, "yyyy-MM-dd HH:mm:ss"),
                        Avg = DBTool.ToDoubleNull(x.avgValue, dunit.DecimalPoint),
                        Max = DBTool.ToDoubleNull(x.maxValue, dunit.DecimalPoint),
                        Min = DBTool.ToDoubleNull(x.minValue, dunit.DecimalPoint),
                    }).ToList();

                    // Takes the first row whose maxValue equals the overall maximum, so ties
                    // resolve to the earliest row in query order, not by time. Because subPredicts
                    // is a deferred query, Max is re-evaluated for each candidate.
                    var m = subPredicts.First(x => x.maxValue == subPredicts.Max(y => y.maxValue));
                    x.future.Add(new MaxDto()
                    {
                        type = "Max",
                        val = DBTool.ToDoubleNull(m.maxValue, dunit.DecimalPoint),
                        time = Tools.ToTimeString(m.time, "yyyy-MM-dd HH:mm:ss")
                    });
                    // The minimum uses the same first-match rule over minValue.
                    m = subPredicts.First(x => x.minValue == subPredicts.Min(y => y.minValue));
                    x.future.Add(new MaxDto()
                    {
                        type = "Min",
                        val = DBTool.ToDoubleNull(m.minValue, dunit.DecimalPoint),
                        time = Tools.ToTimeString(m.time, "yyyy-MM-dd HH:mm:ss")
                    });
                    // The future average is the mean of the per-row averages, with no time
                    // attached.
                    x.future.Add(new MaxDto()
                    {
                        type = "Avg",
                        val = DBTool.ToDoubleNull(subPredicts.Average(x => x.avgValue), dunit.DecimalPoint),
                    });
                }

                // A code with no 60-cycle predictions is still added, with only its history parts
                // filled.
                ares.Add(x);
            }

            // The list holds one entry per requested code, in request order.
            return ares;
        }
    }
}
