/*
 * Two queries over device sensor history, both looking up the device type's table names through
 * _businessService.GetSelfDeviceTypeConfig and adding a permission subquery from GetPermissionSql
 * when the caller asks for access filtering. GetDeviceSensorStatus turns query rows into devices,
 * each holding sensors, each holding time segments. It clips each segment to the requested window
 * and adds its hours to on or off totals. A second pass then pads or trims each sensor's timeline
 * at its ends and sorts it. GetIndexStat checks and normalizes the time range and aggregation
 * names, maps a business indicator to a sensor name, then returns either one aggregate value or
 * the extreme row with its time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore;

public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
{
    /// <summary>
    /// 分析设备sensors状态持续时间
    ///  sensorName 需要统计的指标安逗号隔开
    ///  direction 不为空时按开始时间倒序，否则正序
    ///  startStatus 按起始状态筛选
    /// </summary>
    /// <param name="deviceType"></param>
    /// <param name="deviceCode"></param>
    /// <param name="sensorName"></param>
    /// <param name="dateFrom"></param>
    /// <param name="dateTo"></param>
    /// <param name="direction"></param>
    /// <param name="userID"></param>
    /// <param name="userAccess"></param>
    /// <param name="startStatus"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public async Task<List<DeviceSensorDataAnalysis>> GetDeviceSensorStatus(string deviceType, string deviceCode, string sensorName, string dateFrom, string dateTo, string direction, int userID, bool userAccess, int? startStatus)
    {
        // The SQL pieces are kept apart because SensorSql.Get_SensorStatiscs takes each as its own
        // argument. strWhere and dateWhere filter on alias b, codeStr on alias t and whereSql on
        // alias d.
        string strWhere = "";
        string dateWhere = "";
        var sql = "";
        var codeStr = "";
        string whereSql = "";
        // Date conditions are added only when both bounds are given; with one bound alone there is
        // no date filter at all. Segments must lie fully inside the window, starting at or after
        // dateFrom and ending at or before dateTo.
        if (!string.IsNullOrWhiteSpace(dateFrom) && !string.IsNullOrWhiteSpace(dateTo))
        {
            strWhere += " and b.开始时间 >=@dateFrom " + " and b.结束时间 <= @dateTo";
            dateWhere += " and b.采集时间 >=@dateFrom " + " and b.采集时间 <= @dateTo";
        }

        // The @sensorNames list is bound below from sensorName split on commas, with no trimming,
        // so "a, b" yields " b" as the second name.
        if (!string.IsNullOrWhiteSpace(sensorName))
        {
            strWhere = strWhere + " and b.指标名称 in @sensorNames";
        }

        if (startStatus.HasValue)
        {
            // startStatus is written into the SQL text as an integer literal rather than bound as
            // a parameter.
            strWhere += $" and b.起始状态 = {startStatus.Value}";
        }

        if (!string.IsNullOrWhiteSpace(deviceCode))
        {
            codeStr = codeStr + " and t.编码 in @deviceCodes";
        }

        // Permission filtering applies only when the user id is positive and userAccess is true.
        // An empty permission string adds no condition, so all devices stay visible.
        if (userID > 0 && userAccess)
        {
            var permissionSql = await _businessService.GetPermissionSql(userID, "", 0); if (!string.IsNullOrWhiteSpace(permissionSql))
            {
                whereSql = whereSql + " and d.编码 in (" + permissionSql + ")";
            }
        }

        List<DeviceSensorDataAnalysis> devices = new List<DeviceSensorDataAnalysis>();

        // An unknown device type throws here, before any query runs.
        var config = await _businessService.GetSelfDeviceTypeConfig(deviceType); if (config == null)
        {
            throw new Exception("请输入正确的deviceType");
        }
        sql = SensorSql.Get_SensorStatiscs(config.AccountTableName, config.HistoryTableName, sensorName, strWhere, dateWhere, whereSql, codeStr);
        // When sensorName or deviceCode is empty, an empty array is bound, and the matching IN
        // clause was not added above, so the array goes unused.
        var result = await _dapperService.QueryAsync<SearchDeviceSensorStatus>(sql, new
        {
            dateTo = dateTo,
            dateFrom = dateFrom,
            sensorNames = string.IsNullOrWhiteSpace(sensorName) ? Array.Empty<string>() : sensorName.Split(','),
            deviceCodes = string.IsNullOrWhiteSpace(deviceCode) ? Array.Empty<string>() : deviceCode.Split(',')
        });
        // Rows are grouped into devices by code and then into sensors by name. Both lookups use
        // List.Find, a linear scan for every row.
        foreach (var item in result)
        {
            //参数
            var DeviceName = DBTool.ToString(item.DeviceName);

            var DeviceCode = DBTool.ToString(item.DeviceCode);
            var DateFrom = DBTool.ToDateString(item.DateFrom);
            var DateTo = DBTool.ToDateString(item.DateTo);

            var SensorName = DBTool.ToString(item.SensorName);
            var Value = DBTool.ToDouble(item.Value);
            var Time = DBTool.ToDouble(item.Time);
            var Status = DBTool.ToDouble(item.Status);



            // A device takes its name from the first row that carries its code.
            var _device = devices.Find(a => a.DeviceCode == DeviceCode);
            if (_device == null)
            {
                _device = new DeviceSensorDataAnalysis();
                _device.DeviceName = DeviceName;
                _device.DeviceCode = DeviceCode;
                devices.Add(_device);
            }

            var _sensor = _device.SensorModel.Find(a => a.SensorName == SensorName);
            if (_sensor == null)
            {
                _sensor = new SensorModel();
                _sensor.SensorName = SensorName;
                _device.SensorModel.Add(_sensor);
            }
            // A row with an empty start still creates its device and sensor entries, but it adds
            // no segment and no hours.
            if (DateFrom != "")
            {
                // Bounds are clipped to the request window by string comparison, which only works
                // when both sides use the same timestamp format. For example, a segment from 08:00
                // to 12:00 with a window starting at 09:00 becomes 09:00 to 12:00, with Time 3.0.
                // A null bound makes the comparison false, so that side is not clipped.
                if (dateFrom?.CompareTo(DateFrom) > 0)
                {
                    DateFrom = dateFrom;
                }
                if (dateTo?.CompareTo(DateTo) < 0)
                {
                    DateTo = dateTo;
                }
                //统计每个
                Time = Convert.ToDateTime(DateTo).Subtract(Convert.ToDateTime(DateFrom)).TotalHours;
                // A second row with the same clipped start and end is dropped, so its hours are
                // not counted twice.
                var _sensorValue = _sensor.SensorValue.Find(a => a.DateFrom == DateFrom && a.DateTo == DateTo);

                if (_sensorValue == null)
                {
                    _sensorValue = new SensorValue();
                    _sensorValue.DateFrom = DateFrom;
                    _sensorValue.DateTo = DateTo;
                    _sensorValue.Time = Math.Round(Time, 1);
                    _sensorValue.Value = Value;
                    _sensorValue.Status = Status;
                    _sensor.SensorValue.Add(_sensorValue);
                    //状态： 1 开  0关
                    if (Status == 1)
                    {
                        _sensor.OnTime = _sensor.OnTime + Time;
                    }
                    else
                    {
                        _sensor.OffTime = _sensor.OffTime + Time;
                    }

                }
            }
        }
        // The second pass works per sensor. It finds the latest end and the earliest start, then
        // either trims an open last segment to the present or adds leading and trailing segments.
        foreach (var item in devices)
        {
            // These trackers are reset for each sensor. They hold the latest end and the earliest
            // start of that sensor's segments, with the Value of that segment.
            string? date = null;
            string? dateStart = null;
            double value = -1;
            double valueStart = -1;
            foreach (var _sensor in item.SensorModel)
            {
                date = null;
                dateStart = null;
                value = -1;
                valueStart = -1;
                // Totals are rounded to one decimal here, before the padding below adds more
                // hours.
                _sensor.OnTime = Math.Round(_sensor.OnTime, 1);
                _sensor.OffTime = Math.Round(_sensor.OffTime, 1);
                // The scan keeps the Value of the segment with the latest DateTo and of the one
                // with the earliest DateFrom. On ties the first segment in list order is kept.
                _sensor.SensorValue.ForEach(t =>
                {
                    if (date == null)
                    {
                        date = t.DateTo;
                        value = t.Value;
                    }
                    else
                    {
                        if (date.CompareTo(t.DateTo) < 0)
                        {
                            date = t.DateTo;
                            value = t.Value;
                        }
                    }
                    if (dateStart == null)
                    {
                        dateStart = t.DateFrom;
                        valueStart = t.Value;
                    }
                    else
                    {
                        if (dateStart.CompareTo(t.DateFrom) > 0)
                        {
                            dateStart = t.DateFrom;
                            valueStart = t.Value;
                        }
                    }
                });
                //结束时间大于现在
                if (Convert.ToDateTime(date) > DateTime.Now)
                {
                    // The segment that ends latest is the one found again here by matching its
                    // DateTo.
                    var lastSegment = _sensor.SensorValue.Where(w => w.DateTo == date).FirstOrDefault();

                    //当前最后一条数据 当前状态取反
                    if (lastSegment.Value == lastSegment.Status)
                    {
                        var _oldTime = Convert.ToDateTime(lastSegment.DateTo).Subtract(Convert.ToDateTime(lastSegment.DateFrom)).TotalHours;
                        lastSegment.DateTo = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        var _time = Convert.ToDateTime(lastSegment.DateTo).Subtract(Convert.ToDateTime(lastSegment.DateFrom)).TotalHours;
                        lastSegment.Time = Math.Round(_time, 2);
                        // Only the pairs 0/0 and 1/1 change a total. Other equal pairs get a new
                        // DateTo and Time, but their totals stay the same.
                        if (lastSegment.Status == 0 && lastSegment.Value == 0)
                        {
                            _sensor.OffTime = Math.Round(_sensor.OffTime - _oldTime + _time, 2);
                        }
                        else
                    if (lastSegment.Status == 1 && lastSegment.Value == 1)
                        {
                            _sensor.OnTime = Math.Round(_sensor.OnTime - _oldTime + _time, 2);
                        }

                        // A non-empty direction of any value sorts by start time descending.
                        // Starts are compared as strings.
                        if (!string.IsNullOrWhiteSpace(direction))
                        {
                            _sensor.SensorValue.Sort((x, y) => -(x.DateFrom.CompareTo(y.DateFrom)));
                        }
                        else
                        {
                            _sensor.SensorValue.Sort((x, y) => x.DateFrom.CompareTo(y.DateFrom));
                        }
                    }
                }
                //结束时间小于当前时间
                else
                {
                    //添加第一条数据
                    if (!string.IsNullOrWhiteSpace(dateFrom))
                    {
                    var _sensorValue1 = new SensorValue();
                    _sensorValue1.DateFrom = dateFrom!;
                    _sensorValue1.DateTo = dateStart!;
                    _sensorValue1.Value = valueStart == 0 ? 1 : 0;
                    var _time1 = Convert.ToDateTime(dateStart).Subtract(Convert.ToDateTime(dateFrom)).TotalHours;
                    _sensorValue1.Time = Math.Round(_time1, 1);
                    _sensorValue1.Status = valueStart;
                    _sensor.SensorValue.Add(_sensorValue1);
                    //状态： 1 开  0关
                    if (valueStart == 1)
                    {
                        // These additions are not rounded, unlike the totals rounded earlier in
                        // this pass.
                        _sensor.OnTime = _sensor.OnTime + _time1;
                    }
                    // A valueStart that is neither 0 nor 1 adds the leading hours to neither
                    // total.
                    if (valueStart == 0)
                    {
                        _sensor.OffTime = _sensor.OffTime + _time1;
                    }
                    }
                    //添加最后一条数据
                    var _sensorValue2 = new SensorValue();
                    // A trailing segment is added from the last recorded end up to dateTo, or up to
                    // now when dateTo is later or not given. It is counted in the last segment's state.
                    var _end = DateTime.TryParse(dateTo, out var _to) && _to < DateTime.Now ? _to : DateTime.Now;
                    _sensorValue2.DateFrom = date!;
                    _sensorValue2.DateTo = _end.ToString("yyyy-MM-dd HH:mm:ss");

                    // As with the leading segment, Value is the opposite of the last recorded
                    // Value, and Status keeps that Value.
                    _sensorValue2.Value = value == 0 ? 1 : 0;
                    var _time2 = _end.Subtract(Convert.ToDateTime(date)).TotalHours;
                    _sensorValue2.Time = Math.Round(_time2, 1);
                    _sensorValue2.Status = value;
                    _sensor.SensorValue.Add(_sensorValue2);
                    //状态： 1 开  0关
                    if (value == 1)
                    {
                        _sensor.OnTime = _sensor.OnTime + _time2;
                    }
                    if (value == 0)
                    {
                        _sensor.OffTime = _sensor.OffTime + _time2;
                    }
                    //从大到小 倒序
                    if (!string.IsNullOrWhiteSpace(direction))
                    {
                        _sensor.SensorValue.Sort((x, y) => -(x.DateFrom.CompareTo(y.DateFrom)));
                    }
                    else
                    {
                        _sensor.SensorValue.Sort((x, y) => x.DateFrom.CompareTo(y.DateFrom));
                    }

                }
            }
        }
        // Devices come back in the order their codes first appear in the query result, and sensors
        // in the order their names first appear.
        return devices;
    }

    /// <summary>
    /// 设备指标统计
    ///  BussinessIndicator 对应实配置与设备指标配置表中的业务指标
    ///  computeType 支持Sum,Avg,Max,Min 求和（默认),平均，最大，最小
    ///  startTime 开始时间
    ///  endTime 结束时间 
    ///  dateType 日期类型 小时、日、月
    ///  staticType 统计类型 first，Last，Avg，Sum,Max，Min，Stdev，StdevP，Var，VarP，sub，subH
    /// </summary>
    /// <param name="BussinessIndicator"></param>
    /// <param name="dType"></param>
    /// <param name="deviceCodes"></param>
    /// <param name="computeType"></param>
    /// <param name="startTime"></param>
    /// <param name="endTime"></param>
    /// <param name="dateType"></param>
    /// <param name="staticType"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public async Task<IndexStatSum> GetIndexStat(string BussinessIndicator, string dType, string deviceCodes, string computeType, string startTime, string endTime, string dateType, string staticType, int userID, bool userAccess)
    {

        // When both times are empty, the window runs from one unit before now to now, formatted at
        // the unit's precision. For example, for hours it is the previous hour to the current hour
        // as "yyyy-MM-dd HH". If only one time is given, the empty one reaches ParseExact below,
        // which throws FormatException.
        if (string.IsNullOrWhiteSpace(startTime) && string.IsNullOrWhiteSpace(endTime))
        {
            switch (dateType)
            {
                case "月":
                    startTime = DateTime.Now.AddMonths(-1).ToString("yyyy-MM");
                    endTime = DateTime.Now.ToString("yyyy-MM");
                    break;
                case "日":
                    startTime = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                    endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    break;
                case "小时":
                    startTime = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH");
                    endTime = DateTime.Now.ToString("yyyy-MM-dd HH");
                    break;
                default:
                    throw new Exception("请输入正确的dateType参数值");
            }
        }
        else
        {
            switch (dateType)
            {
                case "月":
                    // Month input in "yyyy-MM" form gets "-01" appended so it can be parsed as a
                    // day, then goes back to "yyyy-MM". This checks the format and normalizes the
                    // value in one step.
                    startTime = DateTime.ParseExact(startTime + "-01", "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM");
                    endTime = DateTime.ParseExact(endTime + "-01", "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM");
                    break;
                case "日":
                    startTime = DateTime.ParseExact(startTime, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd");
                    endTime = DateTime.ParseExact(endTime, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd");
                    break;
                case "小时":
                    startTime = DateTime.ParseExact(startTime, "yyyy-MM-dd HH", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH");
                    endTime = DateTime.ParseExact(endTime, "yyyy-MM-dd HH", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH");
                    break;
                default:
                    throw new Exception("请输入正确的dateType参数值");
            }
        }

        // The switch only checks the value: sum, avg, max and min pass unchanged, and anything
        // else throws. Matching ignores case because of the ToLower call.
        if (string.IsNullOrWhiteSpace(computeType))
        {
            computeType = "sum";
        }
        computeType = computeType.ToLower();
        switch (computeType)
        {
            case "sum":
                break;
            case "avg":
                break;
            case "max":
                break;
            case "min":
                break;
            default:
                throw new Exception("computeType仅支持sum、avg、max、min类型!");
        }

        //计算类型
        staticType = staticType.ToLower();
        switch (staticType)
        {
            case "first":
                break;
            case "last":
                break;
            case "avg":
                break;
            case "sub":
                break;
            case "sum":
                break;
            case "max":
                break;
            case "min":
                break;
            case "stdev":
                break;
            case "stdevp":
                break;
            case "var":
                break;
            case "varp":
                break;
            case "subh":
                break;
            default:
                throw new Exception("staticType仅支持first、last、avg、sum、max、min类型!");
        }
        //先查询设备指标配置表，找到业务指标对应的指标名称
        var tSql = @" SELECT 指标名称 FROM 配置_设备指标配置表 WHERE 设备类型 = @type AND 业务指标 = @name ";
        // The business indicator is mapped to the stored sensor name for this device type. If
        // several rows match, the first one is used.
        var indexName = (await _dapperService.QueryAsync<string>(tSql, new { type = dType, name = BussinessIndicator })).FirstOrDefault();
        if (string.IsNullOrWhiteSpace(indexName))
        {
            throw new Exception($"{BussinessIndicator}业务类型不存在!");
        }
        //查询获取当前设备的类型的设备信息表及历史表表名
        var config = await _businessService.GetSelfDeviceTypeConfig(dType); if (config == null)
        {
            throw new Exception("设备类型不存在!");
        }
        string whereSql = "";
        if (userID > 0 && userAccess)
        {
            var permissionSql = await _businessService.GetPermissionSql(userID, "", 0); if (!string.IsNullOrWhiteSpace(permissionSql))
            {
                // The permission subquery filters on the device code column of whatever SQL
                // SensorSql builds.
                whereSql = whereSql + " AND 设备编码 in (" + permissionSql + ") ";
            }
        }

        var result = new IndexStatSum();
        result.indexName = BussinessIndicator;

        //求和
        if (computeType.Equals("sum") || computeType.Equals("avg"))
        {
            var value = _dapperService.QueryFirstOrDefault<string>(SensorSql.GetIndexStatComputer(config, deviceCodes, whereSql, computeType), new { dateType, deviceCodes = string.IsNullOrEmpty(deviceCodes) ? Array.Empty<string>() : deviceCodes.Split(',').ToArray(), startTime, endTime, staticType, indexName = indexName });

            result.value = DBTool.ToDouble(value);
        }
        //找最大值 最小值
        else
        {
            // Max and min load the rows with their values and times, and the code picks the
            // extreme one itself. The result of QueryAsync is cast straight to List.
            var list = (List<IndexStatSum>)await _dapperService.QueryAsync<IndexStatSum>(SensorSql.GetIndexStatComputeTime(config, deviceCodes, whereSql), new { dateType, deviceCodes = string.IsNullOrEmpty(deviceCodes) ? Array.Empty<string>() : deviceCodes.Split(',').ToArray(), startTime, endTime, staticType, indexName = indexName });
            if (list != null && list.Count > 0)
            {
                //获取最大值最小值 时间
                if (computeType.Equals("max"))
                {
                    // The maximum is recomputed for each element in Where. On ties, FirstOrDefault
                    // keeps the earliest row in query order.
                    var value = list.Where(a => a.value == list.Max(b => b.value)).FirstOrDefault();
                    result.value = value.value;
                    result.HappenTime = value.HappenTime;
                }
                else
                {
                    var value = list.Where(a => a.value == list.Min(b => b.value)).FirstOrDefault();
                    result.value = value.value;
                    result.HappenTime = value.HappenTime;
                }
            }
        }
        // When the max or min query returns no rows, the result holds only indexName, with value
        // and HappenTime at their defaults.
        return result;
    }
}
