using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using System.Text;
using System.Data;
using SqlSugar;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text.RegularExpressions;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable
    {
        /// <summary>
        /// 计算两点距离
        /// </summary>
        private static double CalculationDistance(DeviceNormInfo point1, DeviceNormInfo point2)
        {
            // Line is the x axis and Value the y axis, so both are measured in one Euclidean
            // space. Value.Value throws if a point has a null Value.
            return Math.Sqrt(Math.Pow(point2.Line - point1.Line, 2) + Math.Pow(point2.Value.Value - point1.Value.Value, 2));
        }

        /// <summary>
        /// 计算点到线段的距离 
        /// </summary>
        private double DistToSegment(DeviceNormInfo start, DeviceNormInfo end, DeviceNormInfo center)
        {
            double distA = Math.Abs(CalculationDistance(start, end));
            double distB = Math.Abs(CalculationDistance(start, center));
            double distC = Math.Abs(CalculationDistance(end, center));
            var p = (distA + distB + distC) / 2;
            // Heron's formula: half-perimeter p gives the triangle area. Abs keeps the root real
            // when rounding makes the product slightly negative, e.g. for nearly collinear points.
            double s = Math.Sqrt(Math.Abs(p * (p - distA) * (p - distB) * (p - distC)));
            // Height over base start–end is twice the area divided by the base. Example: start
            // (0,0), end (4,0), center (2,3) gives distA 4, distB = distC ≈ 3.606, p ≈ 5.606, area
            // 6, so the distance is 12/4 = 3.
            return s * 2 / distA;
        }

        /// <summary>
        /// 递归查找（大于临界值的点）
        /// </summary>
        private List<DeviceNormInfo> CompressLine(List<DeviceNormInfo> coordinate, List<DeviceNormInfo> result, int start, int end, double dMax)
        {
            // Adjacent indices leave the loop empty, so distMax stays 0 and that range adds
            // nothing when dMax is above 0.
            if (start < end)
            {
                // With no interior point farther than 0, pointIndex stays 0 and is never used,
                // because distMax >= dMax fails for any positive dMax.
                double distMax = 0;
                int pointIndex = 0;
                DeviceNormInfo p1 = coordinate[start];
                DeviceNormInfo p2 = coordinate[end];
                //记录下最大距离和点
                for (int i = start + 1; i < end; i++)
                {
                    double dist = DistToSegment(p1, p2, coordinate[i]);
                    if (dist > distMax)
                    {
                        distMax = dist;
                        pointIndex = i;
                    }
                }
                //如果最大值大于临界值
                if (distMax >= dMax)
                {
                    // Only the farthest point is added here. The two recursive calls share
                    // pointIndex as an end, and ends are never added inside the recursion, so each
                    // kept point is added once.
                    result.Add(coordinate[pointIndex]);
                    CompressLine(coordinate, result, start, pointIndex, dMax);
                    CompressLine(coordinate, result, pointIndex, end, dMax);
                }
            }
            return result;
        }

        /// <summary>
        /// 道格拉斯算法 数据抽稀 直线画出始终点，查找到最长的线段，保留中间点，再以中间点为起点和终点，再查找最长线段，（当大于临界值）保留中间点，（当小于时）去除中间点
        /// </summary>
        /// <param name="coordinate">数据源</param>
        /// <param name="dMax">临界值</param>
        private List<DeviceNormInfo> Dilution(List<DeviceNormInfo> coordinate, double dMax = 10)
        {
            // Fewer than three points, or a negative threshold, returns the caller's own list
            // instance rather than a new one.
            if (coordinate.Count <= 2 || dMax < 0)
            {
                return coordinate;
            }
            else
            {
                if (dMax == 0)
                {
                    // A zero threshold keeps only the first and last points instead of running the
                    // recursion.
                    return new List<DeviceNormInfo> { coordinate.First(), coordinate.Last() };
                }
                var result = CompressLine(coordinate, new List<DeviceNormInfo>(), 0, coordinate.Count - 1, dMax);
                // The ends are added after the recursion because CompressLine never adds the range
                // ends itself.
                result.Add(coordinate[0]);
                result.Add(coordinate[coordinate.Count - 1]);
                // Points are collected depth-first, not in order. Sorting by CollDate restores
                // time order, which assumes CollDate rises with list position.
                return result.OrderBy(s => s.CollDate).ToList();
            }
        }

        /// <summary>
        /// Keeps turning points: the first point after sorting by Line, each point where Value
        /// changes direction, each point followed by a rise of more than 30%, and the last element
        /// in input order.
        /// </summary>
        public List<DeviceNormInfo> Dilution(List<DeviceNormInfo> coordinate)
        {
            int? lastDirection = null;
            // Sorting is by Line, but the point added at the end is taken from the unsorted input.
            var normInfo = coordinate.OrderBy(w => w.Line);
            List<DeviceNormInfo> result = new List<DeviceNormInfo>();
            DeviceNormInfo previous = null;
            foreach (var item in normInfo)
            {
                if (previous != null)
                {
                    // 1 means a rise, 0 flat, -1 a fall. With a null Value on one side, both
                    // comparisons are false, so the result is -1. Two nulls compare equal and give
                    // 0.
                    int direction = (item.Value > previous.Value) ? 1 : ((item.Value == previous.Value) ? 0 : -1);
                    // The first comparison only records the direction, since there is no earlier
                    // direction to compare against.
                    if (lastDirection != null && lastDirection.HasValue)
                    {
                        // Relative change from the previous point. Example: 10 to 14 gives 0.4,
                        // which is above 0.3. A fall is negative and never passes this test. A
                        // rise from a previous value of 0 gives Infinity, so that point is kept.
                        double? relativeChange = ((item.Value - previous.Value) / previous.Value);
                        // The earlier point is kept, because it is the vertex where the direction
                        // changed or where the jump started.
                        if ((lastDirection.Value != direction) || relativeChange > 0.3)
                            result.Add(previous);
                    }
                    lastDirection = direction;
                }
                else
                    result.Add(item);
                previous = item;
            }
            result.Add(coordinate.Last());
            return result;
        }

#if DEVICESERVICE_REALTIMEALARMLIST_GETALARMREALTIME // out of the build: it fills AlarmListModel members into AlarmRecordModel; the DeviceService.RealTimeAlarms.cs copy is built
        public async Task<PagedList<AlarmRecordModel>> GetAlarmRealTime(AlarmRealTimeSearch search)
        {
            //获取之前的优先级表
            string priority = await GetPriority();

            var allDeviceTypes = await GetDeviceTypeConfigList();
            if (allDeviceTypes == null)
            {
                throw new Exception("请输入正确的DeviceType!");
            }
            string statuSql = "";
            if (!string.IsNullOrWhiteSpace(search.deviceType))
            {
                // Every requested type must match a configured type. A duplicate or an empty
                // entry, such as from a trailing comma, makes the counts differ and throws.
                var deviceTypeConfigs = allDeviceTypes.Where(w => search.deviceType.Split(",").Contains(w.DeviceType));
                if (deviceTypeConfigs == null || deviceTypeConfigs.Count() != search.deviceType.Split(",").Count())
                {
                    throw new Exception("请输入正确的DeviceType!");
                }
                if (priority == "离线")
                {
                    List<string> statusTableList = new List<string>();
                    foreach (var config in deviceTypeConfigs)
                    {
                        if (string.IsNullOrWhiteSpace(config.ParentDeviceType))
                        {
                            // Only top-level types, those with no parent, have a realtime table
                            // listed here.
                            statusTableList.Add($"select 设备编码 from {config.RealTimeTableName} where 是否在线=1 ");
                        }
                    }
                    // An inner join keeps only alarms whose parent device code is online in one of
                    // those tables.
                    if (statusTableList.Count > 0)
                        statuSql = $" inner join ({string.Join(" union ", statusTableList)}) status on status.设备编码 = sta.PCode";
                }
            }
            List<int> levels = new List<int>();
            // Every level entry must parse as an int, and an empty entry throws. The ints are
            // written straight into the SQL text as an IN list.
            foreach (var s in search.level.Split(','))
            {
                int lev;
                if (int.TryParse(s, out lev))
                {
                    levels.Add(lev);
                }
                else
                {
                    throw new Exception("报警级别:" + s + ",参数不合法");
                }

            }
            List<string> types = new List<string>();
            // Maps the UI alarm kinds to 取值方式 values. A sudden-change alarm covers both rate and
            // amount. Unknown kinds pass through unchanged.
            foreach (var s in search.type.Split(','))
            {
                if (s.Equals("阈值报警"))
                {
                    types.Add("直接取值");
                }
                else if (s.Equals("突变报警"))
                {
                    types.Add("取变化率");
                    types.Add("取变化量");
                }
                else if (s.Equals("状态报警"))
                {
                    types.Add("取是否");
                }
                else
                {
                    types.Add(s);
                }
            }
            List<string> tableSql = new List<string>();
            foreach (var dr in allDeviceTypes)
            {
                // One select per device type's account table. The short name wins over the full
                // name when it is present.
                tableSql.Add("SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码,详细地址 FROM " + dr.AccountTableName + " WHERE ISNULL(是否删除,0)=0");
            }
            string authSql = "";
            if (search.userAccess && search.userID > 0)
            {
                // The permission query is joined on the parent code, so rights on a parent device
                // cover its child devices.
                authSql = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(authSql))
                {
                    authSql = "inner join (" + authSql + ")auth on auth.设备编码 =sta.PCode ";
                }
            }
            string focusSql = "";
            if (search.isFocus)
            {
                // With isFocus, the inner join keeps only followed stations. Otherwise the left
                // join keeps all stations.
                focusSql = " inner join (select StationID,ID from SCADA_StationAttention where userID=@userID) staAtt on sta.PId = staAtt.StationID ";
            }
            else
            {
                focusSql = " left join (select StationID,ID from SCADA_StationAttention where userID=@userID) staAtt on sta.PId = staAtt.StationID ";
            }
            string feedBackSql = ""; //反馈ID is null
            if (search.isIgnoreAlertFeedBack)
            {
                feedBackSql = " and his.反馈ID is null";
            }
            var hisWhere = new StringBuilder();
            // codes is always a non-null array, so the parameter object is built the same way
            // whether or not the filter is on.
            string[] codes = (search.code ?? "").Split(',');
            if (!string.IsNullOrWhiteSpace(search.code))
            {
                // Matches a device by its own code or by its parent's code.
                hisWhere.Append(" and (sta.Code in @codes \n                        or sta.PCode in @codes)");
            }
            string fieldSql = ""; //筛选字段
            List<string> deviceTypes = new List<string>();
            if (!string.IsNullOrWhiteSpace(search.deviceType))
            {
                // The filter includes the direct child types of the requested types.
                deviceTypes = GetChildConfig(allDeviceTypes, search.deviceType.Split(',').ToList());
                fieldSql = " and info.设备类型 in @deviceTypes";
            }
            string stationName = ""; //站点名称搜索
            if (!string.IsNullOrWhiteSpace(search.name))
            {
                stationName = " and sta.Name like @name ";
            }
            string sensorName = "";//传感器名称
            if (!string.IsNullOrWhiteSpace(search.sensorName))
            {
                sensorName = " and sen.Name = @sensorName";
            }

            string orderSql = " StartDate desc";
            if (!string.IsNullOrWhiteSpace(search.sortFields) && !string.IsNullOrWhiteSpace(search.direction))
            {
                string direction = search.direction.ToLower();
                // Sort fields and direction are concatenated into ORDER BY, so only word
                // characters with commas, and only asc or desc, are accepted. Anything else keeps
                // the default sort.
                if (Regex.IsMatch(search.sortFields, @"^\w+(\s*,\s*\w+)*$") && (direction == "asc" || direction == "desc"))
                {
                    orderSql = search.sortFields + " " + direction;
                }
            }
            string priorityWhere = ""; //在线离线选择时添加
            #region sql语句
            string deviceInfoSql = $@" with GetDevice as
                                 ( SELECT C.ID,PID,A.编码 Code,ISNULL(A.父设备编码,A.编码) PCode,ISNULL(B.设备名称 + '_', '') + A.设备名称 Name,ISNULL(B.详细地址,A.详细地址) DeviceAddress
                                 FROM SCADA_Station C JOIN ({string.Join(" UNION ", tableSql)}) A ON A.编码 = C.Code
                                 LEFT JOIN ({string.Join(" UNION ", tableSql)}) B ON B.编码 = A.父设备编码
					             WHERE ISNULL(C.是否删除,0)=0)";
            // Placeholder {2} follows "--", so priorityWhere ends up inside an SQL line comment.
            // The other placeholders must keep their order against the argument list.
            string sql = string.Format(@"select his.Code StationCode,his.开始时间 as StartDate,his.结束时间 as EndDate,
			                his.报警内容 as AlertContent,info.设备类型 as DeviceType,c.报警等级 as AlertLevel,
                            sta.Name as StationName,sta.DeviceAddress,sta.PCode PStationCode,
                            c.自定义报警内容 as customerContent,his.反馈ID as AlertFeedBackID, sen.ID as senID,sen.Name as senName
                            from 报警_记录表_实时表 his 
                            inner join GetDevice sta on his.Code = sta.Code {0} {1}
                            --{2}
                            {3}
                            {4}
                            {5}
                            join  SCADA_Sensor sen on his.SensorID = sen.ID 
                            left join SCADA_SensorType senType on sen.SensorTypeID = senType.ID
                            join (
                            select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_设备类型配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                            union
                            select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_地址方案配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                            union
                            select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_传感器配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                            ) c on his.方案ID = c.方案ID and his.配置ID = c.配置ID
                            join  报警_方案配置表 info on his.方案ID = info.ID
                            join 配置_物联设备类型配置表 config on info.设备类型 = config.设备类型
                            left join 配置_物联设备类型配置表 pConfig on pConfig.设备类型 = config.父类型名称
                            left join SCADA_AlertFeedBack feedback on his.反馈ID = feedback.ID 
                            where his.报警等级 in ({6}) {7} {8} and info.报警类型='报警' and info.是否启用=1 {9}"
                            , stationName, hisWhere, priorityWhere, authSql, statuSql, focusSql, string.Join(",", levels), feedBackSql, sensorName, fieldSql);
            // The count wraps the same query, so the total matches the rows that paging runs over.
            string sqlCondition = "SELECT Count(*) from (" + sql + ") as t ";
            #endregion
            // Property names must match the @-names in the SQL. The same values are passed to the
            // count query and the page query.
            int totalCount = await _dapperService.ExecuteScalarAsync<int>(deviceInfoSql + sqlCondition, new { search.userID, name = ("%" + search.name + "%"), search.sensorName, codes, types, deviceTypes });
            // A zero total returns an empty page without running the page query.
            if (totalCount == 0)
            {
                return new PagedList<AlarmRecordModel>();
            }
            var dattaSql = _dapperService.GetPageSql(sql, orderSql, search.pageIndex, search.pageSize);
            var data = await _dapperService.QueryAsync<AlarmDto>(deviceInfoSql + dattaSql, new { search.userID, name = ("%" + search.name + "%"), search.sensorName, codes, types, deviceTypes });
            var lists = new List<AlarmRecordModel>();
            foreach (var record in data)
            {
                AlarmRecordModel alarm = new AlarmRecordModel();
                alarm.DeviceType = record.DeviceType;
                alarm.StationCode = record.StationCode;
                alarm.StationName = record.StationName;
                // The numeric level is set first and then overridden by keywords in the alarm
                // text: 偏 gives normal and 过 gives urgent.
                alarm.AlertLevel = record.AlertLevel == 2 ? "紧急" : record.AlertLevel == 1 ? "普通" : "";
                alarm.SensorID = record.senID;
                alarm.SensorName = record.senName;
                if (record.AlertContent.Contains("偏低") || record.AlertContent.Contains("偏高"))
                {
                    alarm.AlertLevel = "普通";
                }
                else if (record.AlertContent.Contains("过低") || record.AlertContent.Contains("过高"))
                {
                    alarm.AlertLevel = "紧急";
                }
                alarm.StartTime = record.StartDate.ToString("yyyy-MM-dd HH:mm:ss");
                alarm.EndTime = record.EndDate == null ? "" : record.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                alarm.AlertMsg = record.StationName + record.AlertContent;
                alarm.AlertFeedBackID = record.AlertFeedBackID;
                alarm.DeviceAddress = record.DeviceAddress;
                // PCode is empty when the device is its own parent, meaning it has no parent code.
                alarm.PCode = record.PStationCode == record.StationCode ? "" : record.PStationCode;
                lists.Add(alarm);
            }
            return new PagedList<AlarmRecordModel>()
            {
                list = lists,
                PageIndex = search.pageIndex,
                PageSize = search.pageSize,
                TotalCount = totalCount
            };
        }
#endif

        //获取id和它的所有上级id
        private List<int> GetConfigIdFromDown(List<IotDeviceTypeConfig> queryDeviceTypes, List<IotDeviceTypeConfig> iotDeviceTypes)
        {
            // Walks up the parent chain for each type. Distinct removes ids reached through more
            // than one path.
            List<int> ids = new List<int>();
            foreach (var dtype in queryDeviceTypes)
            {
                ids.Add(dtype.Id);
                if (!string.IsNullOrEmpty(dtype.ParentDeviceType))
                {
                    var results = iotDeviceTypes.Where(a => a.DeviceType.Equals(dtype.ParentDeviceType)).ToList();
                    ids.AddRange(GetConfigIdFromDown(results, iotDeviceTypes));
                }
            }
            return ids.Distinct().ToList();
        }

        /// <summary>
        /// The same query and filters as GetAlarmRealTime, returning AlarmListModel items instead.
        /// </summary>
        public async Task<PagedList<AlarmListModel>> GetAlarmListRealTime(AlarmRealTimeSearch search)
        {
            //获取之前的优先级表
            string priority = await GetPriority();

            var allDeviceTypes = await GetDeviceTypeConfigList();
            if (allDeviceTypes == null)
            {
                throw new Exception("请输入正确的DeviceType!");
            }
            string statuSql = "";
            if (!string.IsNullOrWhiteSpace(search.deviceType))
            {
                var deviceTypeConfigs = allDeviceTypes.Where(w => search.deviceType.Split(",").Contains(w.DeviceType));
                if (deviceTypeConfigs == null || deviceTypeConfigs.Count() != search.deviceType.Split(",").Count())
                {
                    throw new Exception("请输入正确的DeviceType!");
                }
                if (priority == "离线")
                {
                    List<string> statusTableList = new List<string>();
                    foreach (var config in deviceTypeConfigs)
                    {
                        // A child type reads its parent type's real-time table, because alarms are matched on the parent code (PCode).
                        var statusConfig = string.IsNullOrWhiteSpace(config.ParentDeviceType) ? config : allDeviceTypes.FirstOrDefault(x => x.DeviceType == config.ParentDeviceType);
                        if (statusConfig != null)
                        {
                            statusTableList.Add($"select 设备编码 from {statusConfig.RealTimeTableName} where 是否在线=1 ");
                        }
                    }
                    if (statusTableList.Count > 0)
                        statuSql = $" inner join ({string.Join(" union ", statusTableList)}) status on status.设备编码 = sta.PCode";
                }
            }
            List<int> levels = new List<int>();
            foreach (var s in search.level.Split(','))
            {
                if (int.TryParse(s, out int lev))
                {
                    levels.Add(lev);
                }
                else
                {
                    throw new Exception("报警级别:" + s + ",参数不合法");
                }

            }
            List<string> types = new List<string>();
            foreach (var s in search.type.Split(','))
            {
                if (s.Equals("阈值报警"))
                {
                    types.Add("直接取值");
                }
                else if (s.Equals("突变报警"))
                {
                    types.Add("取变化率");
                    types.Add("取变化量");
                }
                else if (s.Equals("状态报警"))
                {
                    types.Add("取是否");
                }
                else
                {
                    types.Add(s);
                }
            }
            List<string> tableSql = new List<string>();
            foreach (var dr in allDeviceTypes)
            {
                tableSql.Add("SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码,详细地址 FROM " + dr.AccountTableName + " WHERE ISNULL(是否删除,0)=0");
            }
            string authSql = "";
            if (search.userAccess && search.userID > 0)
            {
                authSql = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(authSql))
                {
                    authSql = "inner join (" + authSql + ")auth on auth.设备编码 =sta.PCode ";
                }
            }
            //计算关注顺序
            string focusSql = "";
            if (search.isFocus)
            {
                focusSql = " inner join (select StationID,ID from SCADA_StationAttention where userID=@userID) staAtt on sta.PId = staAtt.StationID ";
            }
            else
            {
                focusSql = " left join (select StationID,ID from SCADA_StationAttention where userID=@userID) staAtt on sta.PId = staAtt.StationID ";
            }
            string feedBackSql = ""; //反馈ID is null
            if (search.isIgnoreAlertFeedBack)
            {
                feedBackSql = " and his.反馈ID is null";
            }
            var hisWhere = new StringBuilder();
            string[] codes = (search.code ?? "").Split(',');
            if (!string.IsNullOrWhiteSpace(search.code))
            {
                hisWhere.Append(" and (sta.Code in @codes \n                        or sta.PCode in @codes)");
            }
            string fieldSql = ""; //筛选字段
            List<string> deviceTypes = new List<string>();
            if (!string.IsNullOrWhiteSpace(search.deviceType))
            {
                deviceTypes = GetChildConfig(allDeviceTypes, search.deviceType.Split(',').ToList());
                fieldSql = " and info.设备类型 in @deviceTypes";
            }
            string stationName = ""; //站点名称搜索
            if (!string.IsNullOrWhiteSpace(search.name))
            {
                stationName = " and sta.Name like @name ";
            }
            string sensorName = "";//传感器名称
            if (!string.IsNullOrWhiteSpace(search.sensorName))
            {
                sensorName = " and sen.Name = @sensorName";
            }

            string orderSql = "StartDate desc";
            if (!string.IsNullOrWhiteSpace(search.sortFields) && !string.IsNullOrWhiteSpace(search.direction))
            {
                string direction = search.direction.ToLower();
                if (Regex.IsMatch(search.sortFields, @"^\w+(\s*,\s*\w+)*$") && (direction == "asc" || direction == "desc"))
                {
                    orderSql = search.sortFields + " " + direction;
                }
            }
            string priorityWhere = ""; //在线离线选择时添加
            #region sql语句
            string deviceInfoSql = $@" with GetDevice as
                                 ( SELECT C.ID,PID,A.编码 Code,ISNULL(A.父设备编码,A.编码) PCode,ISNULL(B.设备名称 + '_', '') + A.设备名称 Name,ISNULL(B.详细地址,A.详细地址) DeviceAddress
                                 FROM SCADA_Station C JOIN ({string.Join(" UNION ", tableSql)}) A ON A.编码 = C.Code
                                 LEFT JOIN ({string.Join(" UNION ", tableSql)}) B ON B.编码 = A.父设备编码
					             WHERE ISNULL(C.是否删除,0)=0)";
            string sql = string.Format(@"select his.Code StationCode,his.开始时间 as StartDate,his.结束时间 as EndDate,
			                his.报警内容 as AlertContent,info.设备类型 as DeviceType,c.报警等级 as AlertLevel,
                            sta.Name as StationName,sta.DeviceAddress,sta.PCode PStationCode,
                            c.自定义报警内容 as customerContent,his.反馈ID as AlertFeedBackID, sen.ID as senID,sen.Name as senName
                            from 报警_记录表_实时表 his 
                            inner join GetDevice sta on his.Code = sta.Code {0} {1}
                            --{2}
                            {3}
                            {4}
                            {5}
                            join  SCADA_Sensor sen on his.SensorID = sen.ID 
                            left join SCADA_SensorType senType on sen.SensorTypeID = senType.ID
                            join (
                            select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_设备类型配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                            union
                            select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_地址方案配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                            union
                            select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_传感器配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                            ) c on his.方案ID = c.方案ID and his.配置ID = c.配置ID
                            join  报警_方案配置表 info on his.方案ID = info.ID
                            join 配置_物联设备类型配置表 config on info.设备类型 = config.设备类型
                            left join 配置_物联设备类型配置表 pConfig on pConfig.设备类型 = config.父类型名称
                            left join SCADA_AlertFeedBack feedback on his.反馈ID = feedback.ID 
                            where his.报警等级 in ({6}) {7} {8} and info.报警类型='报警' and info.是否启用=1 {9}"
                            , stationName, hisWhere, priorityWhere, authSql, statuSql, focusSql, string.Join(",", levels), feedBackSql, sensorName, fieldSql);
            string sqlCondition = "SELECT Count(*) from (" + sql + ") as t ";
            #endregion
            int totalCount = await _dapperService.ExecuteScalarAsync<int>(deviceInfoSql + sqlCondition, new { search.userID, name = ("%" + search.name + "%"), search.sensorName, codes, types, deviceTypes });
            if (totalCount == 0)
            {
                return new PagedList<AlarmListModel>();
            }
            var dattaSql = _dapperService.GetPageSql(sql, orderSql, search.pageIndex, search.pageSize);
            var data = await _dapperService.QueryAsync<AlarmDto>(deviceInfoSql + dattaSql, new { search.userID, name = ("%" + search.name + "%"), search.sensorName, codes, types, deviceTypes });
            var lists = new List<AlarmListModel>();
            foreach (var record in data)
            {
                AlarmListModel alarm = new AlarmListModel();
                alarm.DeviceType = record.DeviceType;
                alarm.StationCode = record.StationCode;
                alarm.StationName = record.StationName;
                alarm.AlertLevel = record.AlertLevel == 2 ? "紧急" : record.AlertLevel == 1 ? "普通" : "";
                alarm.SensorID = record.senID;
                alarm.SensorName = record.senName;
                if (record.AlertContent.Contains("偏低") || record.AlertContent.Contains("偏高"))
                {
                    alarm.AlertLevel = "普通";
                }
                else if (record.AlertContent.Contains("过低") || record.AlertContent.Contains("过高"))
                {
                    alarm.AlertLevel = "紧急";
                }
                alarm.StartTime = record.StartDate.ToString("yyyy-MM-dd HH:mm:ss");
                alarm.EndTime = record.EndDate == null ? "" : record.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                alarm.AlertMsg = record.StationName + record.AlertContent;
                alarm.AlertFeedBackID = record.AlertFeedBackID;
                alarm.DeviceAddress = record.DeviceAddress;
                alarm.PCode = record.PStationCode == record.StationCode ? "" : record.PStationCode;
                lists.Add(alarm);
            }
            return new PagedList<AlarmListModel>()
            {
                list = lists,
                PageIndex = search.pageIndex,
                PageSize = search.pageSize,
                TotalCount = totalCount
            };
        }

        //根据配置，获取所有子集配置
        private List<string> GetChildConfig(List<IotDeviceTypeConfig> allConfigs, List<string> dType)
        {
            //当前指定的配置类型
            var configs = allConfigs.Where(w => dType.Contains(w.DeviceType));
            // The requested names are kept even if they are not configured. Only direct children
            // are added, not grandchildren.
            List<string> result = new List<string>();
            result.AddRange(dType);
            foreach (var config in configs)
            {
                //当前配置所有的子配置
                var childConfigs = allConfigs.Where(a => a.ParentDeviceType != null && a.ParentDeviceType.Equals(config.DeviceType));
                result.AddRange(childConfigs.Select(x => x.DeviceType));
            }
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Returns the distinct sensor names that have matching alarms. It reads the history table
        /// when isRealData is false.
        /// </summary>
        public async Task<IEnumerable<string>> GetAlarmSensorNameTotal(AlarmSensorNameSearch search)
        {
            List<int> levels = new List<int>();
            foreach (var s in search.level.Split(','))
            {
                if (int.TryParse(s, out int lev))
                {
                    levels.Add(lev);
                }
                else
                {
                    throw new Exception("报警级别:" + s + ",参数不合法");
                }

            }
            List<string> types = new List<string>();
            foreach (var s in search.type.Split(','))
            {
                if (s.Equals("阈值报警"))
                {
                    types.Add("直接取值");
                }
                else if (s.Equals("突变报警"))
                {
                    types.Add("取变化率");
                    types.Add("取变化量");
                }
                else if (s.Equals("状态报警"))
                {
                    types.Add("取是否");
                }
                else
                {
                    types.Add(s);
                }
            }
            var allDeviceTypes = await GetDeviceTypeConfigList();

            List<string> tableSql = new List<string>();
            foreach (var dr in allDeviceTypes)
            {
                // Here the deleted flag must equal 0, so rows with a null flag are left out,
                // unlike in the list queries.
                tableSql.Add("SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码" +
                    " FROM " + dr.AccountTableName + " " +
                    "WHERE 是否删除=0");
            }
            var configs = allDeviceTypes.Where(w => search.deviceType.Split(",").Contains(w.DeviceType));
            string authSql = "";
            if (search.userAccess && search.userID > 0)
            {
                authSql = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(authSql))
                {
                    authSql = "inner join (" + authSql + ")auth on auth.设备编码 =sta.PCode ";
                }
            }
            string focusSql = "";
            if (search.isFocus)
            {
                focusSql = $" inner join (select StationID,ID from SCADA_StationAttention where userID='{search.userID}') staAtt on sta.PId = staAtt.StationID ";
            }
            else
            {
                focusSql = $" left join (select StationID,ID from SCADA_StationAttention where userID='{search.userID}') staAtt on sta.PId = staAtt.StationID ";
            }
            string feedBackSql = ""; //反馈ID is null
            if (search.isIgnoreAlertFeedBack)
            {
                feedBackSql = " and 反馈ID is null";
            }
            var hisWhere = new StringBuilder();
            string[] codes = (search.code ?? "").Split(',');
            if (!string.IsNullOrWhiteSpace(search.code))
            {
                // Matches only the alarm's own code, not the parent code.
                hisWhere.Append(" and Code in @codes");
            }
            string priority = await GetPriority();
            string statuSql = "";
            // The online join requires both the offline priority setting and a device-type filter.
            if (priority == "离线" && !string.IsNullOrWhiteSpace(search.deviceType))
            {
                List<string> statusTableList = new List<string>();
                foreach (var config in configs)
                {
                    var statusConfig = string.IsNullOrWhiteSpace(config.ParentDeviceType) ? config : allDeviceTypes.FirstOrDefault(x => x.DeviceType == config.ParentDeviceType);
                    if (statusConfig != null)
                    {
                        statusTableList.Add($"select 设备编码 from {statusConfig.RealTimeTableName} where 是否在线=1 ");
                    }
                }
                if (statusTableList.Count > 0)
                    statuSql = $" inner join ({string.Join(" union ", statusTableList)}) status on status.设备编码 = sta.PCode";
            }
            string fieldSql = ""; //筛选字段
            string[] deviceTypes = new string[0];
            if (!string.IsNullOrWhiteSpace(search.deviceType))
            {
                // Requested types are used as given, with no child expansion and no validation.
                deviceTypes = search.deviceType.Split(',');
                fieldSql = " and 设备类型 in @deviceTypes";
            }
            string stationName = ""; //站点名称搜索
            if (!string.IsNullOrWhiteSpace(search.name))
            {
                stationName = " and sta.Name like @name ";
            }
            var tableName = "报警_记录表_实时表";
            // History and realtime tables share the column set selected below.
            if (!search.isRealData)
            {
                tableName = "报警_记录表";
            }
            #region sql语句
            string deviceInfoSql = $@" with GetDevice as
                                 ( SELECT C.ID,PID,A.编码 Code,ISNULL(A.父设备编码,A.编码) PCode,ISNULL(B.设备名称 + '_', '') + A.设备名称 Name
                                 FROM SCADA_Station C JOIN ({string.Join(" UNION ", tableSql)}) A ON A.编码 = C.Code
                                 LEFT JOIN ({string.Join(" UNION ", tableSql)}) B ON B.编码 = A.父设备编码
					             WHERE ISNULL(C.是否删除,0)=0)";
            //注意：所有join的时候必须把源表变成子查询的形式，否则会status=0的影响数据
            string sql = $@"select distinct sen.Name as senName
                            from (
                              select ID,方案ID,Code,开始时间,结束时间,备注,报警值,报警限值,报警内容,反馈ID,SensorID,配置ID,IsTransWorkOrder 
                              from {tableName} where (是否删除 is null or 是否删除=0)  
                              {feedBackSql} and 报警等级 in @levels {hisWhere.ToString()}
                            ) his 
                            join GetDevice sta on his.Code = sta.Code   {stationName}
                            {authSql}
                            {statuSql}
                            {focusSql}
                            join (select ID,SensorTypeID,Name from SCADA_Sensor where  (是否删除 is null or 是否删除=0)) sen on his.SensorID = sen.ID
                            join (
                              select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_设备类型配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                              union
                              select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_地址方案配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                              union
                              select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_传感器配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                            ) c on his.方案ID = c.方案ID and his.配置ID = c.配置ID
                            join (select ID,方案名称,设备类型,推送方式,推送人,组合规则 from 报警_方案配置表 where 报警类型='报警' and 是否启用=1 {fieldSql} and isnull(是否删除,0)=0) info on his.方案ID = info.ID
                            join 配置_物联设备类型配置表 config on info.设备类型 = config.设备类型
                            order by sen.Name";
            sql = deviceInfoSql + sql;
            // Lists are passed as arrays so each one expands into an IN list.
            var result = await _dapperService.QueryAsync<string>(sql, new { name = "%" + search.name + "%", types = types.ToArray(), levels = levels.ToArray(), codes, deviceTypes });
            #endregion

            return result;
        }
    }
}
