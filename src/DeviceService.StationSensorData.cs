/*
 * Loads historical sensor series for a set of stations, one request entry at a time, and returns
 * one SensorsDataModel per station and sensor. SensorsDataForStation reads each entry's device
 * type config and then takes one of two paths. The first queries the type's wide history table
 * directly, where each sensor is a column. The vertical path fetches per-sensor SCADA history
 * through GetScadaHistoryNew and pads gaps at the type's collection frequency. Both paths attach
 * past alarms from GetAlarmData and, when the type name contains 机组, relabel equipment through
 * GetJzSql; series from all entries accumulate in one returned list.
 */
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备服务层
    /// </summary>
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        ///拆线数据
        public async Task<List<SensorsDataModel>> SensorsDataForStation(Q_SensorsData query)
        {
            // Accumulates series across every entry in query.stream; a series is identified by
            // station code plus sensor name.
            List<SensorsDataModel> result = new List<SensorsDataModel>();
            // Holds per-station averages, deviations and quartile fences, used only when
            // ignoreOutliers is set to sort readings into normal and abnormal lists.
            List<SensorsDataModel> NormalResult = new List<SensorsDataModel>();
            string sql = "";
            string timeSql = "";
            foreach (var s in query.stream)
            {
                timeSql = "";
                // An entry missing any of the four fields throws, so the whole call fails and
                // results gathered from earlier entries are lost.
                if (string.IsNullOrEmpty(s.stationCode) || string.IsNullOrEmpty(s.sensors) || string.IsNullOrEmpty(s.dateFrom) || string.IsNullOrEmpty(s.dateTo))
                    throw (new Exception("请传入stationCode、sensors、dateFrom、dateTo"));
                
                // Supplies the history, account, real-time and parent type table names used by
                // both paths.
                IotDeviceTypeConfig config = await _businessService.GetSelfDeviceTypeConfig(s.pointVersions, "");

                string[] sensors = s.sensors.Split(',');
                // Both bounds are normalised to yyyy-MM-dd HH:mm:ss text before being placed in
                // SQL; an unparsable date throws here.
                var time1 = Convert.ToDateTime(s.dateFrom).ToString("yyyy-MM-dd HH:mm:ss");
                var time2 = Convert.ToDateTime(s.dateTo).ToString("yyyy-MM-dd HH:mm:ss");
                // The comma lists become arrays so they can be bound to the "in @stations" and "in
                // @sensorStr" list parameters.
                var param = new { stations = DBTool.ToStringArray(s.stationCode), sensorStr = DBTool.ToStringArray(s.sensors) };
                if (!query.isVertical)
                {
                    //判断列是否都存在 
                    foreach (var item in sensors)
                    {
                        // Each sensor must be a column of the history table, checked on its
                        // trimmed name; the first missing one throws with the table and column
                        // named.
                        if (!await _dapperService.ExistColumn(config.HistoryTableName, item.Trim()))
                        {
                            throw new Exception("表:" + config.HistoryTableName + " 不存在列:" + item);
                        }
                    }
                    string Columns = s.sensors;
                    // The key columns are added only when not already requested, because both are
                    // needed later to group and time each reading.
                    if (!sensors.Contains("设备编码"))
                    {
                        Columns += ",设备编码";
                    }
                    if (!sensors.Contains("采集时间"))
                    {
                        Columns += ",采集时间";
                    }
                    // Brackets each name, e.g. "压力,流量" becomes "[压力],[流量],[设备编码],[采集时间]".
                    Columns = "[" + Columns.Replace(",", "],[") + "]";
                    if (!string.IsNullOrWhiteSpace(s.HourPartFrom) && !string.IsNullOrWhiteSpace(s.HourPartTo))
                    {
                        // Limits rows to an hour-of-day window whose start is inclusive and end
                        // exclusive, e.g. 8 and 18 keeps readings from 08:00 to 17:59 on every
                        // day.
                        if (ConfigHelper.WorkflowDbType == DBType.SqlServer)
                            timeSql += string.Format(" and DATEPART(hh,采集时间)>={0} and DATEPART(hh,采集时间)< {1}", Convert.ToInt32(s.HourPartFrom), Convert.ToInt32(s.HourPartTo));
                        else
                            timeSql += string.Format(" and DATE_FORMAT(采集时间,'%H')>={0} and DATE_FORMAT(采集时间,'%H')< {1}", Convert.ToInt32(s.HourPartFrom), Convert.ToInt32(s.HourPartTo));
                    }
                    string whereSql = "设备编码 in @stations AND 采集时间 >= '" + time1 + "' AND 采集时间 < '" + time2 + "' " + timeSql;

                    sql = DeviceSql.Get_DeviceHistory(Columns, config.HistoryTableName, whereSql);
                    // An entry with no history rows in range is skipped without error.
                    int allCount = await _dapperService.QueryCountAsync(sql, param);
                    if (allCount == 0)
                        continue;
                    // Zoom thins the series; a non-numeric zoom leaves every row in place.
                    if (!string.IsNullOrEmpty(query.zoom) && int.TryParse(query.zoom, out int zoomValue))
                    {
                        int stepMinutes = 5;
                        switch (query.unit)
                        {
                            case "h":
                                // Hours are turned into minutes, e.g. zoom 2 with unit h gives a
                                // 120-minute step; an unknown unit uses 5 minutes regardless of
                                // zoom.
                                stepMinutes = zoomValue * 60;
                                break;
                            case "min":
                                stepMinutes = zoomValue;
                                break;
                            default:
                                stepMinutes = 5;
                                break;
                        }
                        sql = DeviceSql.Get_DeviceHistory("MAX(采集时间) PTMax", config.HistoryTableName, whereSql);
                        // The newest timestamp in range is the anchor that the sampling grid
                        // counts back from.
                        var latestTime = await _dapperService.ExecuteScalarAsync<DateTime>(sql, param);
                        var latestTimeText = latestTime.ToString("yyyy-MM-dd HH:mm:ss");
                        // Keeps rows whose minute distance from the anchor is a multiple of the
                        // step, e.g. anchor 10:00 with step 120 keeps 08:00 and 06:00.
                        var paramSql = string.Format("and datediff(MINUTE,采集时间,'{0}')%'{1}'=0", latestTimeText, stepMinutes);
                        if (ConfigHelper.WorkflowDbType == DBType.MySql)
                            paramSql = paramSql.Replace("datediff", "timestampdiff", true, null);
                        sql = DeviceSql.Get_DeviceHistory(Columns, config.HistoryTableName, " " + whereSql + " " + paramSql);
                    }

                    // The points give each series its decimal places, unit and equipment name; an
                    // entry without points is skipped.
                    string indicatorSql = DeviceSql.Get_DeviceIndicator(s.pointVersions);
                    var points = await _dapperService.QueryAsync<PointAddressM>(indicatorSql, param);
                    if (!points.Any())
                        continue;
                    // The order is appended after any zoom filter so rows arrive grouped by
                    // station and then by time, which sets the order of each series.
                    sql += " ORDER BY [设备编码],采集时间";
                    var historyRows = await _dapperService.QueryAsync(sql, param);
                    if (historyRows == null)
                        continue;
                    //获取new机组的parentName
                    if (s.pointVersions.Contains("机组"))
                    {
                        // Runs before series are built so the combined parent-child label lands in
                        // point.Name and then in EquipmentName.
                        await GetJzSql(config, s.stationCode, points, null);
                    }
                    //历史报警数据
                    var alarm = await GetAlarmData(s.stationCode, s.sensors, time2, time1);
                    List<AlarmHisList> alarmList = new List<AlarmHisList>();
                    foreach (var item in alarm)
                    {
                        // Keeps alarms that are still open or that end after the window start,
                        // e.g. an alarm ending before dateFrom is dropped.
                        if (string.IsNullOrEmpty(item.结束时间) || DateTime.Parse(item.结束时间, CultureInfo.InvariantCulture) > DateTime.Parse(time1, CultureInfo.InvariantCulture))
                        {
                            AlarmHisList alarmItem = new AlarmHisList();
                            alarmItem.StationCode = item.Code;
                            alarmItem.SensorName = item.Name;
                            alarmItem.AlarmInfo = item.报警内容;
                            alarmItem.StartTime = item.开始时间;
                            alarmItem.EndTime = item.结束时间;
                            alarmList.Add(alarmItem);
                        }
                    }
                    // Orders the alarms by the text of their start time, so each series receives
                    // them in that order.
                    alarmList.Sort(delegate (AlarmHisList x, AlarmHisList y)
                    {
                        return x.StartTime.CompareTo(y.StartTime);
                    });
                    if (query.ignoreOutliers)
                    {
                        // Rebuilt without the zoom filter so statistics come from every row in
                        // range, not only the sampled ones.
                        sql = DeviceSql.Get_DeviceHistory(Columns, config.HistoryTableName, " 设备编码 in @stations AND 采集时间 >= '" + time1 + "' AND 采集时间 < '" + time2 + "' " + timeSql);
                        string fields = " 设备编码,COUNT(设备编码) num,";
                        for (int i = 0; i < sensors.Length; i++)
                        {
                            string item = sensors[i];
                            // Each sensor adds an average and a deviation column, e.g. 压力 gives
                            // "AVG(压力) 压力1,STDEV(压力) 压力2".
                            fields += " AVG(" + item + ") " + item + "1,STDEV(" + item + ") " + item + "2,";
                        }
                        //获取正常值
                        var sqlstr = "SELECT " + fields.Trim(',') + " FROM (" + sql + ") t GROUP BY 设备编码";
                        DataTable normalRows = await _dapperService.QueryAsync(sqlstr, param);
                        if (normalRows == null || normalRows.Rows.Count == 0)
                        {
                            // Outlier mode needs statistics, so an empty result here aborts the
                            // call.
                            throw (new Exception("未查询到历史数据！"));
                        }
                        foreach (DataRow dr in normalRows.Rows)
                        {
                            SensorsDataModel SensorsDataModel = new SensorsDataModel();
                            SensorsDataModel.stationCode = DBTool.ToString(dr["设备编码"]);
                            // The first point whose code matches sets the rounding for this
                            // station's statistics; with no match it stays 0.
                            foreach (var k in points)
                            {
                                if (k.CODE == DBTool.ToString(dr["设备编码"]))
                                {
                                    SensorsDataModel.decimalPoint = k.DecimalPoint ?? 0;
                                    break;
                                }
                            }
                            for (int i = 0; i < sensors.Length; i++)
                            {
                                string item = sensors[i];
                                NormalData NormalData = new NormalData();
                                NormalData.SensorName = item;
                                NormalData.AVGData = Math.Round(DBTool.ToDouble(dr[item + "1"], 0), SensorsDataModel.decimalPoint);
                                NormalData.StandardDeviationData = Math.Round(DBTool.ToDouble(dr[item + "2"], 0), SensorsDataModel.decimalPoint);
                                // Row positions used as the low and high percentiles, e.g. num 200
                                // gives rows 6 and 194 of the values ordered ascending.
                                int lowerRowIndex = (int)Math.Ceiling(DBTool.ToInt(dr["num"]) * 3 / 100.0);
                                int upperRowIndex = (int)Math.Ceiling(DBTool.ToInt(dr["num"]) * 97 / 100.0);
                                var q1q3sql = string.Format(@"SELECT {0} FROM (					
                        select distinct {1}, ROW_NUMBER() OVER(ORDER BY {2}) AS Row_Index from {3}  
                        where 设备编码 = @stationCode AND 采集时间 >= '{4}' AND 采集时间 < '{5}' {6}
                        ) t WHERE Row_Index in ({7}, {8}) order by Row_Index", item, item, item, config.HistoryTableName, time1, time2, timeSql, lowerRowIndex, upperRowIndex);
                                //获取q1q3
                                DataTable quartileRows = await _dapperService.QueryAsync(q1q3sql, new { stationCode = SensorsDataModel.stationCode });
                                double q1, q3, iqr;
                                // Both percentile rows are needed; the first is the low value, the
                                // second the high one, as ordered by Row_Index.
                                if (quartileRows != null && quartileRows.Rows.Count >= 2)
                                {
                                    q1 = Math.Round(DBTool.ToDouble(quartileRows.Rows[0][item], 0), SensorsDataModel.decimalPoint);
                                    q3 = Math.Round(DBTool.ToDouble(quartileRows.Rows[1][item], 0), SensorsDataModel.decimalPoint);
                                    iqr = Math.Round(q3 - q1, SensorsDataModel.decimalPoint);
                                    // Fences lie 1.5 spreads beyond the percentiles, e.g. q1 8 and
                                    // q3 12 give a spread of 4 and fences 2 and 18; a zero spread
                                    // sets both fences to 0.
                                    NormalData.QuarterData = iqr == 0 ? 0 : q1 - 1.5 * iqr;
                                    NormalData.HQuarterData = iqr == 0 ? 0 : q3 + 1.5 * iqr;
                                }
                                else
                                {
                                    // With fewer than two rows both fences equal the average, so
                                    // the later range test treats them as absent and only the
                                    // deviation test applies.
                                    NormalData.QuarterData = NormalData.AVGData;
                                    NormalData.HQuarterData = NormalData.AVGData;
                                }
                                SensorsDataModel.normalData.Add(NormalData);
                            }
                            NormalResult.Add(SensorsDataModel);
                        }
                    }
                    // Sensors form the outer loop, so each series receives its readings in the
                    // query's station-then-time order.
                    for (int k = 0; k < sensors.Length; k++)
                    {
                        var sensorOne = sensors[k];
                        foreach (DataRow historyRow in historyRows.Rows)
                        {

                            // A row whose cell for this sensor is empty adds no reading to that
                            // series.
                            if (!string.IsNullOrEmpty(DBTool.ToString(historyRow[sensorOne])))
                            {
                                string sCode = DBTool.ToString(historyRow["设备编码"]);
                                // The series is created on first sight of a station and sensor
                                // pair, taking its matching alarms at that moment.
                                SensorsDataModel sensorData = result.Find(a => a.stationCode == sCode && a.sensorName == sensorOne);
                                if (sensorData == null)
                                {
                                    sensorData = new SensorsDataModel();
                                    sensorData.stationCode = sCode;
                                    sensorData.sensorName = sensorOne;
                                    var alarmsensor = alarmList.FindAll(a => a.StationCode == sCode && a.SensorName == sensorOne);
                                    if (alarmsensor.Count > 0)
                                    {
                                        foreach (var item in alarmsensor)
                                        {
                                            sensorData.alarmHisList.Add(item);
                                        }
                                    }
                                    // Both tests run for every point without stopping, so the last
                                    // matching point sets the decimals, unit and name; decimals
                                    // default to 2 here.
                                    foreach (var point in points)
                                    {
                                        if (point.PointAddressName == sensorOne)
                                        {
                                            sensorData.decimalPoint = point.DecimalPoint ?? 2;
                                            sensorData.unit = point.Unit;
                                        }
                                        if (point.CODE == sCode)
                                        {
                                            sensorData.EquipmentName = point.Name;
                                        }
                                    }
                                    result.Add(sensorData);
                                }
                                DataModel dataModel = new DataModel();
                                dataModel.PT = DBTool.ToDateString(historyRow["采集时间"], "yyyy-MM-dd HH:mm:ss");
                                dataModel.PV = DBTool.ToDoubleNull(historyRow[sensorOne], 2);

                                if (query.ignoreOutliers)
                                {
                                    //判断异常值
                                    NormalData sensorNormal = NormalResult.Find(a => a.stationCode == sCode).normalData.Find(a => a.SensorName == sensorOne);
                                    // A reading is normal when its absolute value lies within two
                                    // deviations of the absolute average and, unless the fences
                                    // are equal, between them; e.g. average 10, deviation 1 and
                                    // reading 12.5 differ by 2.5, which exceeds 2, so it is
                                    // abnormal.
                                    if (Math.Abs(Math.Abs(dataModel.PV ?? 0) - Math.Abs(sensorNormal.AVGData)) <= Math.Abs(sensorNormal.StandardDeviationData) * 2 && (sensorNormal.HQuarterData == sensorNormal.QuarterData || dataModel.PV <= sensorNormal.HQuarterData && dataModel.PV >= sensorNormal.QuarterData))
                                    {
                                        sensorData.dataModel.Add(dataModel);
                                    }
                                    else
                                    {
                                        sensorData.dataModelAbnormal.Add(dataModel);
                                    }
                                }
                                else
                                {
                                    sensorData.dataModel.Add(dataModel);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Vertical mode reads SCADA sensor IDs for the stations and sensors instead of
                    // columns of a wide history table.
                    sql = DeviceSql.Get_ScadaSensorId();
                    var scadaSensors = await _dapperService.QueryAsync<SensorM>(sql, param);
                    if (!scadaSensors.Any())
                        throw (new Exception("获取sensorID失败"));
                    string sensorIdList = string.Join(",", scadaSensors.Select(x => x.ID).Distinct().ToList());
                    // Readings come back already split into normal and abnormal lists, so they are
                    // only copied here.
                    var his = await GetScadaHistoryNew(sensorIdList, time1, time2, query.zoom, query.ignoreOutliers);
                    foreach (var item in his)
                    {
                        SensorsDataModel sensorData = new SensorsDataModel();
                        sensorData.EquipmentName = item.stationName;
                        sensorData.sensorName = item.sensorName;
                        sensorData.stationCode = item.stationCode;
                        sensorData.unit = item.unit;
                        sensorData.decimalPoint = item.decimalPoint;
                        foreach (var d in item.sensorValue)
                        {
                            DataModel dataPoint = new DataModel();
                            dataPoint.PT = d.PT;
                            dataPoint.PV = d.PV;
                            sensorData.dataModel.Add(dataPoint);
                        }
                        foreach (var dat in item.sensorAbnormal)
                        {
                            DataModel dataPoint = new DataModel();
                            dataPoint.PT = dat.PT;
                            dataPoint.PV = dat.PV;
                            sensorData.dataModelAbnormal.Add(dataPoint);
                        }
                        // Statistics are attached only in outlier mode, one entry per series.
                        if (query.ignoreOutliers)
                        {
                            NormalData normalSensor = new NormalData();
                            normalSensor.SensorName = item.sensorName;
                            normalSensor.AVGData = item.AVGData;
                            normalSensor.HQuarterData = item.HQuarterData;
                            normalSensor.QuarterData = item.QuarterData;
                            normalSensor.StandardDeviationData = item.StandardDeviationData;
                            sensorData.normalData.Add(normalSensor);
                        }
                        result.Add(sensorData);
                    }
                    //历史报警数据
                    var scadaAlarm = await GetAlarmData(s.stationCode, s.sensors, time2, time1, 1);
                    List<AlarmHisList> scadaAlarmList = new List<AlarmHisList>();
                    foreach (var item in scadaAlarm)
                    {
                        if (string.IsNullOrEmpty(item.结束时间) || DateTime.Parse(item.结束时间, CultureInfo.InvariantCulture) > DateTime.Parse(time1, CultureInfo.InvariantCulture))
                        {
                            AlarmHisList alarmItem = new AlarmHisList();

                            alarmItem.StationCode = item.Code;
                            alarmItem.SensorName = item.Name;
                            alarmItem.AlarmInfo = item.报警内容;
                            alarmItem.StartTime = item.开始时间;
                            alarmItem.EndTime = item.结束时间;
                            scadaAlarmList.Add(alarmItem);
                        }
                    }
                    // Each series takes every filtered alarm whose station code and sensor name
                    // both match.
                    foreach (var item in result)
                    {
                        foreach (var item2 in scadaAlarmList)
                        {
                            if (item.stationCode == item2.StationCode && item.sensorName == item2.SensorName)
                            {
                                item.alarmHisList.Add(item2);
                            }
                        }
                    }

                    //机组处理
                    if (s.pointVersions.Contains("机组"))
                    {
                        // Passing null points makes GetJzSql relabel the built series instead of
                        // the points.
                        await GetJzSql(config, s.stationCode, null, result);
                    }

                    sql = " select 采集频率 PV from 配置_物联设备类型配置表 where 设备类型=@pointVersions";
                    // The value is compared with gaps in seconds, so it is treated as a number of
                    // seconds.
                    var freq = await _dapperService.ExecuteScalarAsync<double>(sql, new { pointVersions = s.pointVersions });
                    if (freq == 0)
                    {
                        // The frequency is a divisor in the padding below, so zero aborts the
                        // call.
                        throw new Exception("采集频率不能为0");
                    }
                    //按采集频率补齐缺失数据
                    foreach (var item in result)
                    {
                        for (int j = 1; j < item.dataModel.Count; j++)
                        {
                            var time = DateTime.Parse(item.dataModel[j].PT);
                            var gap = time.Subtract(DateTime.Parse(item.dataModel[j - 1].PT));
                            double gapSeconds = gap.TotalSeconds;
                            // Only gaps longer than one frequency step are padded; each filler
                            // repeats the previous reading's value.
                            if (gapSeconds > freq)
                            {
                                // Convert.ToInt32 rounds to the nearest even integer on a half,
                                // e.g. a 150-second gap with a 60-second frequency gives 2 fillers
                                // at +60 and +120.
                                int missingCount = Convert.ToInt32((gapSeconds / freq));
                                for (int t = 0; t < missingCount; t++)
                                {
                                    DataModel d = new DataModel();
                                    d.PT = DateTime.Parse(item.dataModel[j - 1].PT).AddSeconds(freq * (t + 1)).ToString("yyyy-MM-dd HH:mm:ss");
                                    d.PV = item.dataModel[j - 1].PV;
                                    // A filler is skipped when its time already exists, e.g. a
                                    // 120-second gap yields +120, which equals the next real
                                    // reading and is not added.
                                    if (!item.dataModel.Any(w => w.PT == d.PT))
                                    {
                                        item.dataModel.Add(d);
                                    }
                                }

                            }
                        }
                        // Fillers were appended at the end, so the series is reordered by time
                        // text, which sorts correctly in the yyyy-MM-dd HH:mm:ss format.
                        item.dataModel.Sort(delegate (DataModel x, DataModel y)
                        {
                            return x.PT.CompareTo(y.PT);
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Relabels equipment as "parent-child" for the given station codes, updating points when
        /// that argument is not null and otherwise updating sensorsDatas.
        /// </summary>
        public async Task GetJzSql(IotDeviceTypeConfig config, string stations, IEnumerable<PointAddressM> points, List<SensorsDataModel> sensorsDatas)
        {
            // The parent type config supplies the account table that holds the parent devices'
            // names.
            IotDeviceTypeConfig pConfig = await _businessService.GetSelfDeviceTypeConfig(config.ParentDeviceType, ConfigHelper.WorkflowConnectionString);
            // Each child name uses its short name when present, otherwise its full name, and the
            // same applies to the parent; deleted children and parents are excluded.
            string newJzSql = @"select ISNULL(a.设备简称,a.设备名称) ChildDeviceName,ISNULL(b.设备简称,b.设备名称) ParentDeviceName,a.编码 ChildCode from " + config.AccountTableName + @" a
                            left join " + pConfig.AccountTableName + @" b on b.编码 = a.父设备编码
                            where " + SqlFunctionHelper.ISNULL("a.是否删除", "0") + @" = 0 and  " + SqlFunctionHelper.ISNULL("b.是否删除", "0") + " = 0 and a.编码 in @stations";
            var newJZTemp = await _dapperService.QueryAsync<TempTable>(newJzSql, new { stations = stations.Split(',') });
            //获取机组的parentName
            foreach (var item in newJZTemp)
            {
                // A child whose name already contains the parent name is left unchanged, as is one
                // with no parent, since every name contains the empty string; e.g. parent 泵房 and
                // child 机组A give 泵房-机组A.
                if (!item.ChildDeviceName.Contains(item.ParentDeviceName ?? ""))
                {
                    if (points != null)
                    {
                        foreach (var point in points)
                        {
                            if (point.CODE == item.ChildCode)
                            {
                                point.Name = item.ParentDeviceName + "-" + item.ChildDeviceName;
                            }
                        }
                        continue;
                    }
                    else
                    {
                        foreach (var sensor in sensorsDatas)
                        {
                            if (sensor.stationCode == item.ChildCode)
                            {
                                sensor.EquipmentName = item.ParentDeviceName + "-" + item.ChildDeviceName;
                            }
                        }
                    }
                }
            }
        }

        public async Task<IEnumerable<HisAlarmM>> GetAlarmData(string stations, string sensorStr, string time2, string time1, int type = 0)
        {
            // The system setting 报警版本 chooses the alarm SQL; only the exact value "3.0" selects
            // the version-3 query.
            var bjVersion = await _businessService.GetSysConfigurateValue("报警版本", "");
            string sql = "";
            if (bjVersion == "3.0")
            {
                sql = AlarmSql.Get_AlarmVersion3();
                // Type 1 appends an order by start time; the default type leaves the SQL
                // unordered.
                if (type==1)
                {
                    sql += " order by ah.StartTime";
                }
            }
            else
            {
                sql = AlarmSql.Get_AlarmData();
                if (type == 1)
                {
                    sql += "  order by his.开始时间";
                }
            }
            // Both window bounds and the split station and sensor lists are bound as parameters
            // rather than placed into the SQL text.
            var alarm = await _dapperService.QueryAsync<HisAlarmM>(sql, new { time1, time2, stations = DBTool.ToStringArray(stations), sensorStr = DBTool.ToStringArray(sensorStr) });
            if (alarm == null)
            {
                // A null result throws, so callers can iterate the returned alarms without a null
                // check.
                throw (new Exception("获取报警数据失败"));
            }

            return alarm;
        }
    }
}
