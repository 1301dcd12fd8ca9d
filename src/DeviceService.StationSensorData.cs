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
            List<SensorsDataModel> result = new List<SensorsDataModel>();
            List<SensorsDataModel> NormalResult = new List<SensorsDataModel>();
            string sql = "";
            string timeSql = "";
            foreach (var s in query.stream)
            {
                timeSql = "";
                if (string.IsNullOrEmpty(s.stationCode) || string.IsNullOrEmpty(s.sensors) || string.IsNullOrEmpty(s.dateFrom) || string.IsNullOrEmpty(s.dateTo))
                    throw (new Exception("请传入stationCode、sensors、dateFrom、dateTo"));
                
                IotDeviceTypeConfig config = await _businessService.GetSelfDeviceTypeConfig(s.pointVersions, "");

                string[] sensors = s.sensors.Split(',');
                var time1 = Convert.ToDateTime(s.dateFrom).ToString("yyyy-MM-dd HH:mm:ss");
                var time2 = Convert.ToDateTime(s.dateTo).ToString("yyyy-MM-dd HH:mm:ss");
                var param = new { stations = DBTool.ToStringArray(s.stationCode), sensorStr = DBTool.ToStringArray(s.sensors) };
                if (!query.isVertical)
                {
                    //判断列是否都存在 
                    foreach (var item in sensors)
                    {
                        if (!await _dapperService.ExistColumn(config.HistoryTableName, item.Trim()))
                        {
                            throw new Exception("表:" + config.HistoryTableName + " 不存在列:" + item);
                        }
                    }
                    string Columns = s.sensors;
                    if (!sensors.Contains("设备编码"))
                    {
                        Columns += ",设备编码";
                    }
                    if (!sensors.Contains("采集时间"))
                    {
                        Columns += ",采集时间";
                    }
                    Columns = "[" + Columns.Replace(",", "],[") + "]";
                    if (!string.IsNullOrWhiteSpace(s.HourPartFrom) && !string.IsNullOrWhiteSpace(s.HourPartTo))
                    {
                        if (ConfigHelper.WorkflowDbType == DBType.SqlServer)
                            timeSql += string.Format(" and DATEPART(hh,采集时间)>={0} and DATEPART(hh,采集时间)< {1}", Convert.ToInt32(s.HourPartFrom), Convert.ToInt32(s.HourPartTo));
                        else
                            timeSql += string.Format(" and DATE_FORMAT(采集时间,'%H')>={0} and DATE_FORMAT(采集时间,'%H')< {1}", Convert.ToInt32(s.HourPartFrom), Convert.ToInt32(s.HourPartTo));
                    }
                    string ttsql = "设备编码 in @stations AND 采集时间 >= '" + time1 + "' AND 采集时间 < '" + time2 + "' " + timeSql;

                    sql = DeviceSql.Get_DeviceHistory(Columns, config.HistoryTableName, ttsql);
                    int allCount = await _dapperService.QueryCountAsync(sql, param);
                    if (allCount == 0)
                        continue;
                    if (!string.IsNullOrEmpty(query.zoom) && int.TryParse(query.zoom, out int q))
                    {
                        int zoom = 5;
                        switch (query.unit)
                        {
                            case "h":
                                zoom = q * 60;
                                break;
                            case "min":
                                zoom = q;
                                break;
                            default:
                                zoom = 5;
                                break;
                        }
                        sql = DeviceSql.Get_DeviceHistory("MAX(采集时间) PTMax", config.HistoryTableName, ttsql);
                        var ptmax = await _dapperService.ExecuteScalarAsync<DateTime>(sql, param);
                        var pt1 = ptmax.ToString("yyyy-MM-dd HH:mm:ss");
                        var paramSql = string.Format("and datediff(MINUTE,采集时间,'{0}')%'{1}'=0", pt1, zoom);
                        if (ConfigHelper.WorkflowDbType == DBType.MySql)
                            paramSql = paramSql.Replace("datediff", "timestampdiff", true, null);
                        sql = DeviceSql.Get_DeviceHistory(Columns, config.HistoryTableName, " " + ttsql + " " + paramSql);
                    }

                    string indicatorSql = DeviceSql.Get_DeviceIndicator(s.pointVersions);
                    var dd = await _dapperService.QueryAsync<PointAddressM>(indicatorSql, param);
                    if (!dd.Any())
                        break;
                    sql += " ORDER BY [设备编码],采集时间";
                    var dt = await _dapperService.QueryAsync(sql, param);
                    if (dt == null)
                        break;
                    //获取new机组的parentName
                    if (s.pointVersions.Contains("机组"))
                    {
                        await GetJzSql(config, s.stationCode, dd, null);
                    }
                    //历史报警数据
                    var alarm = await GetAlarmData(s.stationCode, s.sensors, time2, time1);
                    List<AlarmHisList> alarmList = new List<AlarmHisList>();
                    foreach (var item in alarm)
                    {
                        if (string.IsNullOrEmpty(item.结束时间) || DateTime.Parse(item.结束时间, CultureInfo.InvariantCulture) > DateTime.Parse(time1, CultureInfo.InvariantCulture))
                        {
                            AlarmHisList aitem = new AlarmHisList();
                            aitem.StationCode = item.Code;
                            aitem.SensorName = item.Name;
                            aitem.AlarmInfo = item.报警内容;
                            aitem.StartTime = item.开始时间;
                            aitem.EndTime = item.结束时间;
                            alarmList.Add(aitem);
                        }
                    }
                    alarmList.Sort(delegate (AlarmHisList x, AlarmHisList y)
                    {
                        return x.StartTime.CompareTo(y.StartTime);
                    });
                    if (query.ignoreOutliers)
                    {
                        sql = DeviceSql.Get_DeviceHistory(Columns, config.HistoryTableName, " 设备编码 in @stations AND 采集时间 >= '" + time1 + "' AND 采集时间 < '" + time2 + "' " + timeSql);
                        string fields = " 设备编码,COUNT(设备编码) num,";
                        for (int i = 0; i < sensors.Length; i++)
                        {
                            string item = sensors[i];
                            fields += " AVG(" + item + ") " + item + "1,STDEV(" + item + ") " + item + "2,";
                        }
                        //获取正常值
                        var sqlstr = "SELECT " + fields.Trim(',') + " FROM (" + sql + ") t GROUP BY 设备编码";
                        DataTable dt1 = await _dapperService.QueryAsync(sqlstr, param);
                        if (dt1 == null || dt1.Rows.Count == 0)
                        {
                            throw (new Exception("未查询到历史数据！"));
                        }
                        foreach (DataRow dr in dt1.Rows)
                        {
                            SensorsDataModel SensorsDataModel = new SensorsDataModel();
                            SensorsDataModel.stationCode = DBTool.ToString(dr["设备编码"]);
                            foreach (var k in dd)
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
                                int num1 = (int)Math.Ceiling(DBTool.ToInt(dr["num"]) * 3 / 100.0);
                                int num2 = (int)Math.Ceiling(DBTool.ToInt(dr["num"]) * 97 / 100.0);
                                var q1q3sql = string.Format(@"SELECT {0} FROM (					
                        select distinct {1}, ROW_NUMBER() OVER(ORDER BY {2}) AS Row_Index from {3}  
                        where 设备编码 = @stationCode AND 采集时间 >= '{4}' AND 采集时间 < '{5}' {6}
                        ) t WHERE Row_Index in ({7}, {8}) order by Row_Index", item, item, item, config.HistoryTableName, time1, time2, timeSql, num1, num2);
                                //获取q1q3
                                DataTable dt2 = await _dapperService.QueryAsync(q1q3sql, new { stationCode = SensorsDataModel.stationCode });
                                double q1, q3, iqr;
                                if (dt2 != null && dt2.Rows.Count >= 2)
                                {
                                    q1 = Math.Round(DBTool.ToDouble(dt2.Rows[0][item], 0), SensorsDataModel.decimalPoint);
                                    q3 = Math.Round(DBTool.ToDouble(dt2.Rows[1][item], 0), SensorsDataModel.decimalPoint);
                                    iqr = Math.Round(q3 - q1, SensorsDataModel.decimalPoint);
                                    NormalData.QuarterData = iqr == 0 ? 0 : q1 - 1.5 * iqr;
                                    NormalData.HQuarterData = iqr == 0 ? 0 : q3 + 1.5 * iqr;
                                }
                                else
                                {
                                    NormalData.QuarterData = NormalData.AVGData;
                                    NormalData.HQuarterData = NormalData.AVGData;
                                }
                                SensorsDataModel.normalData.Add(NormalData);
                            }
                            NormalResult.Add(SensorsDataModel);
                        }
                    }
                    for (int k = 0; k < sensors.Length; k++)
                    {
                        var sensorOne = sensors[k];
                        foreach (DataRow dr1 in dt.Rows)
                        {

                            if (!string.IsNullOrEmpty(DBTool.ToString(dr1[sensorOne])))
                            {
                                string sCode = DBTool.ToString(dr1["设备编码"]);
                                SensorsDataModel alm = result.Find(a => a.stationCode == sCode && a.sensorName == sensorOne);
                                if (alm == null)
                                {
                                    alm = new SensorsDataModel();
                                    alm.stationCode = sCode;
                                    alm.sensorName = sensorOne;
                                    var alarmsensor = alarmList.FindAll(a => a.StationCode == sCode && a.SensorName == sensorOne);
                                    if (alarmsensor.Count > 0)
                                    {
                                        foreach (var item in alarmsensor)
                                        {
                                            alm.alarmHisList.Add(item);
                                        }
                                    }
                                    foreach (var point in dd)
                                    {
                                        if (point.PointAddressName == sensorOne)
                                        {
                                            alm.decimalPoint = point.DecimalPoint ?? 2;
                                            alm.unit = point.Unit;
                                        }
                                        if (point.CODE == sCode)
                                        {
                                            alm.EquipmentName = point.Name;
                                        }
                                    }
                                    result.Add(alm);
                                }
                                DataModel dataModel = new DataModel();
                                dataModel.PT = DBTool.ToDateString(dr1["采集时间"], "yyyy-MM-dd HH:mm:ss");
                                dataModel.PV = DBTool.ToDoubleNull(dr1[sensorOne], 2);

                                if (query.ignoreOutliers)
                                {
                                    //判断异常值
                                    NormalData sensorNormal = NormalResult.Find(a => a.stationCode == sCode).normalData.Find(a => a.SensorName == sensorOne);
                                    if (Math.Abs(Math.Abs(dataModel.PV ?? 0) - Math.Abs(sensorNormal.AVGData)) < Math.Abs(sensorNormal.StandardDeviationData) * 2 && sensorNormal.HQuarterData != sensorNormal.QuarterData && dataModel.PV <= sensorNormal.HQuarterData && dataModel.PV >= sensorNormal.QuarterData)
                                    {
                                        alm.dataModel.Add(dataModel);
                                    }
                                    else
                                    {
                                        alm.dataModelAbnormal.Add(dataModel);
                                    }
                                }
                                else
                                {
                                    alm.dataModel.Add(dataModel);
                                }
                            }
                        }
                    }
                }
                else
                {
                    sql = DeviceSql.Get_ScadaSensorId();
                    var ssq = await _dapperService.QueryAsync<SensorM>(sql, param);
                    if (!ssq.Any())
                        throw (new Exception("获取sensorID失败"));
                    string sensorIdList = string.Join(",", ssq.Select(x => x.ID).Distinct().ToList());
                    var his = await GetScadaHistoryNew(sensorIdList, time1, time2, query.zoom, query.ignoreOutliers);
                    foreach (var item in his)
                    {
                        SensorsDataModel sds = new SensorsDataModel();
                        sds.EquipmentName = item.stationName;
                        sds.sensorName = item.sensorName;
                        sds.stationCode = item.stationCode;
                        sds.unit = item.unit;
                        sds.decimalPoint = item.decimalPoint;
                        foreach (var d in item.sensorValue)
                        {
                            DataModel sdat = new DataModel();
                            sdat.PT = d.PT;
                            sdat.PV = d.PV;
                            sds.dataModel.Add(sdat);
                        }
                        foreach (var dat in item.sensorAbnormal)
                        {
                            DataModel sdat = new DataModel();
                            sdat.PT = dat.PT;
                            sdat.PV = dat.PV;
                            sds.dataModelAbnormal.Add(sdat);
                        }
                        if (query.ignoreOutliers)
                        {
                            NormalData noremalSensor = new NormalData();
                            noremalSensor.SensorName = item.sensorName;
                            noremalSensor.AVGData = item.AVGData;
                            noremalSensor.HQuarterData = item.HQuarterData;
                            noremalSensor.QuarterData = item.QuarterData;
                            noremalSensor.StandardDeviationData = item.StandardDeviationData;
                            sds.normalData.Add(noremalSensor);
                        }
                        result.Add(sds);
                    }
                    //历史报警数据
                    var scadaAlarm = await GetAlarmData(s.stationCode, s.sensors, time2, time1, 1);
                    List<AlarmHisList> scadaAlarmList = new List<AlarmHisList>();
                    foreach (var item in scadaAlarm)
                    {
                        if (string.IsNullOrEmpty(item.结束时间) || DateTime.Parse(item.结束时间, CultureInfo.InvariantCulture) > DateTime.Parse(time1, CultureInfo.InvariantCulture))
                        {
                            AlarmHisList aitem = new AlarmHisList();

                            aitem.StationCode = item.Code;
                            aitem.SensorName = item.Name;
                            aitem.AlarmInfo = item.报警内容;
                            aitem.StartTime = item.开始时间;
                            aitem.EndTime = item.结束时间;
                            scadaAlarmList.Add(aitem);
                        }
                    }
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
                        await GetJzSql(config, s.stationCode, null, result);
                    }

                    sql = " select 采集频率 PV from 配置_物联设备类型配置表 where 设备类型=@pointVersions";
                    var freq = await _dapperService.ExecuteScalarAsync<double>(sql, new { pointVersions = s.pointVersions });
                    if (freq == 0)
                    {
                        throw new Exception("采集频率不能为0");
                    }
                    //按采集频率补齐缺失数据
                    foreach (var item in result)
                    {
                        for (int j = 1; j < item.dataModel.Count; j++)
                        {
                            var t1 = DateTime.Parse(item.dataModel[j].PT);
                            var t2 = t1.Subtract(DateTime.Parse(item.dataModel[j - 1].PT));
                            double count = t2.TotalSeconds;
                            if (count > freq)
                            {
                                int avgCount = Convert.ToInt32((count / freq));
                                for (int t = 0; t < avgCount; t++)
                                {
                                    DataModel d = new DataModel();
                                    d.PT = DateTime.Parse(item.dataModel[j - 1].PT).AddSeconds(freq * (t + 1)).ToString("yyyy-MM-dd HH:mm:ss");
                                    d.PV = item.dataModel[j - 1].PV;
                                    if (!item.dataModel.Any(w => w.PT == d.PT))
                                    {
                                        item.dataModel.Add(d);
                                    }
                                }

                            }
                        }
                        item.dataModel.Sort(delegate (DataModel x, DataModel y)
                        {
                            return x.PT.CompareTo(y.PT);
                        });
                    }
                }
            }
            return result;
        }

        public async Task GetJzSql(IotDeviceTypeConfig config, string stations, IEnumerable<PointAddressM> points, List<SensorsDataModel> sensorsDatas)
        {
            IotDeviceTypeConfig pConfig = await _businessService.GetSelfDeviceTypeConfig(config.ParentDeviceType, ConfigHelper.WorkflowConnectionString);
            string newJzSql = @"select ISNULL(a.设备简称,a.设备名称) ChildDeviceName,ISNULL(b.设备简称,b.设备名称) ParentDeviceName,a.编码 ChildCode from " + config.AccountTableName + @" a
                            left join " + pConfig.AccountTableName + @" b on b.编码 = a.父设备编码
                            where " + SqlFunctionHelper.ISNULL("a.是否删除", "0") + @" = 0 and  " + SqlFunctionHelper.ISNULL("b.是否删除", "0") + " = 0 and a.编码 in @stations";
            var newJZTemp = await _dapperService.QueryAsync<TempTable>(newJzSql, new { stations = stations.Split(',') });
            //获取机组的parentName
            foreach (var item in newJZTemp)
            {
                if (!item.ChildDeviceName.Contains(item.ParentDeviceName))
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
            var bjVersion = await _businessService.GetSysConfigurateValue("报警版本", "");
            string sql = "";
            if (bjVersion == "3.0")
            {
                sql = AlarmSql.Get_AlarmVersion3();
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
            var alarm = await _dapperService.QueryAsync<HisAlarmM>(sql, new { time1, time2, stations = DBTool.ToStringArray(stations), sensorStr = DBTool.ToStringArray(sensorStr) });
            if (alarm == null)
            {
                throw (new Exception("获取报警数据失败"));
            }

            return alarm;
        }
    }
}
