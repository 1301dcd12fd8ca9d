/*
 * Builds real-time device views for the monitoring service by composing SQL Server text from
 * ledger, configuration and real-time tables, then shaping the rows into device objects.
 * GetChildRealData attaches child devices and their indicator values under parent devices that are
 * already loaded, one child device type at a time. RealDataBySensorType and
 * RealStatAnalyBySensorType share the same ledger query keyed on a business indicator and then
 * read each matching real-time table; the first returns a page of stations with their values, the
 * second only counts them by status. Both call RealDataWhereSql first, which returns a name filter
 * and appends a status filter through its ref argument. The result of GetPriority decides whether
 * offline or alarm wins when both apply.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using Panda.Common;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore.SubEntiry;
using Panda.Monitor.Core.Entity;
using Panda.Monitor.EFCore.GIS;
using Panda.Monitor.EFCore.StateMonitor;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Excel = Spire.Xls;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备服务 
    /// </summary>
    public partial class DeviceService : IDeviceService, IScopedAutoDIable
    {
        /// <summary>
        /// 实时数据按设备子集多级分页
        /// </summary>
        /// <param name="query"></param>
        /// <param name="childDic"></param>
        /// <returns></returns>
        private async Task<List<DeviceInfo>> GetChildRealData(Q_DeviceRealInfo query, List<AccountFieldParam> childDic, List<string> codes, string alarmSql, List<DeviceInfo> response)
        {
            // Extra filter on child rows. In paged mode children are limited to the given parent
            // codes; with pageIndex and pageSize both 0, the comma-separated query.equipmentCode
            // is used instead. Any other combination, such as paged with an empty codes list, adds
            // no parent filter, so every child of the type is read.
            string whereSql2 = "";
            if (query.pageIndex > 0 && query.pageSize > 0 && codes.Count > 0)
            {
                // Each code is wrapped in single quotes with inner quotes doubled, so a code O'B
                // becomes 'O''B' in the IN list.
                whereSql2 += $" and Device.父设备编码 in ({string.Join(",", codes.Select(a => $"'{a?.Replace("'", "''")}'"))})  ";
            }

            if (query.pageIndex == 0 && query.pageSize == 0 && !string.IsNullOrWhiteSpace(query.equipmentCode))
            {
                whereSql2 += $" and Device.父设备编码 in ({string.Join(",", query.equipmentCode.Split(',').Select(a => $"'{a.Replace("'", "''")}'"))}) ";
            }

            // Each childDic entry is one child device type with its own account and real-time
            // tables; children are appended to the same response items, so later types also see
            // children added by earlier ones.
            for (int i = 0; i < childDic.Count; i++)
            {
                var config = await _businessService.GetSelfDeviceTypeConfig(childDic[i].AName, ConfigHelper.WorkflowConnectionString);
                // Reads the column names of the type's account table from the SQL Server catalog;
                // max(id) picks a single object if several user tables share the name.
                string sql = $"select name from syscolumns where id=(select max(id) from sysobjects where xtype='u' and name='{config.AccountTableName}')";
                var colRes = await _dapperService.QueryAsync<TableColumnTemp>(sql);//获取所有字段
                // An empty column set means the table name did not resolve, so the method stops
                // instead of building a select with no columns.
                if (!colRes.Any()) throw new System.Exception($"获取{config.AccountTableName}表字段集失败！");
                List<string> columns = colRes.Select(x => x.name).ToList(); //所有字段集
                List<string> columnstr = new List<string>() { "ID", "编码", "设备名称", "设备简称", "GIS编码", "第三方编码", "坐标位置", "风貌图", "视频缩略图", "详细地址", "是否删除", "录入时间" };
                StringBuilder columnSql = new StringBuilder("");
                // When isFields is false, the fixed base columns are dropped from columns, so
                // Properties keeps only type-specific fields; columnSql below is built from colRes
                // and is not affected.
                if (!query.isFields) { columns = columns.Where(x => !columnstr.Contains(x)).ToList(); }
                foreach (var info in colRes)
                {
                    // These three columns are not added here, yet each row below is read by them,
                    // so they must come from the rest of the select.
                    if (info.name == "设备名称" || info.name == "设备简称" || info.name == "编码") continue;
                    if (info.name == "geom")
                    {
                        // geom is converted to text of up to 200 characters so it comes back as a
                        // plain string value.
                        columnSql.Append(",CONVERT(varchar(200), Device.geom) geom");
                    }
                    else
                    {
                        columnSql.Append(",Device." + info.name);
                    }
                }
                string orderByStr = "order by 顺序,设备名称";
                if (!string.IsNullOrWhiteSpace(query.childSortFields))
                {

                    // Only a sort field that exists as a column of the account table is placed in
                    // the ORDER BY; otherwise the default order by 顺序 then 设备名称 stays.
                    var dbtype = await _dapperService.ExistColumn(config.AccountTableName ?? "", query.childSortFields);
                    if (dbtype)
                    {
                        // Any direction other than desc, compared case-insensitively and including
                        // null, sorts ascending.
                        orderByStr = " order by " + query.childSortFields + " " + (query.childDirection != null && query.childDirection.ToLower().Equals("desc") ? "desc" : "asc");
                    }
                }



                // whereSql2 starts with " and", so it is appended straight after the base query's
                // own conditions, followed by the ORDER BY.
                string realTimeSql = DeviceSql.Export_RealInfo(columnSql.ToString() ?? "",
                    config, "") + " " + whereSql2 + orderByStr;
                var sDT = await _dapperService.QueryAsync(realTimeSql);
                if (sDT != null && sDT.Rows.Count > 0)
                {
                    // Read once per child type that has rows; it decides whether offline or alarm
                    // wins when both apply.
                    string priority = await GetPriority();

                    //实时表数据
                    var rINames = await _dapperService.GetColumns(config.RealTimeTableName);
                    // Rows are matched to a parent by 父设备编码 equal to the parent's Code; a row
                    // whose code is already among that parent's children is skipped, so the first
                    // row for a code wins.
                    foreach (var item in response)
                    {

                        foreach (DataRow dr0 in sDT.Rows)
                        {
                            string code = DBTool.ToString(dr0["编码"]);
                            string parentCode = DBTool.ToString(dr0["父设备编码"]);
                            var item0 = item.Child.Find(a => a.Code == code);
                            if (item0 == null)
                            {
                                if (item.Code == parentCode)
                                {
                                    item0 = new DeviceInfo();
                                    item0.AName = childDic[i].AName;
                                    item0.VersionID = DBTool.ToInt(dr0["AddrSchemeID"]);
                                    item0.StaID = DBTool.ToInt(dr0["staID"]);
                                    item0.Code = DBTool.ToString(dr0["编码"]);
                                    item0.Guid = DBTool.ToString(dr0["GUID"]);
                                    item0.Name = DBTool.ToString(dr0["设备名称"]);
                                    // The short name falls back to the full name when it is empty.
                                    item0.SName = DBTool.ToString(dr0["设备简称"]) == "" ? DBTool.ToString(dr0["设备名称"]) : DBTool.ToString(dr0["设备简称"]);
                                    item0.GISCode = DBTool.ToString(dr0["GIS编码"]);
                                    item0.ExCode = DBTool.ToString(dr0["第三方编码"]);
                                    item0.Coordinate = DBTool.ToString(dr0["坐标位置"]);
                                    item0.Position = DBTool.ToString(dr0["详细地址"]);
                                    item0.Picture = DBTool.ToString(dr0["风貌图"]);
                                    item0.Video = DBTool.ToString(dr0["视频缩略图"]);
                                    item0.Panel = DBTool.ToString(dr0["画板名称"]);
                                    string pt = DBTool.ToString(dr0["采集时间"]);
                                    // With priority 离线, a device is offline when 是否在线 is "0" or it
                                    // has no collection time; otherwise it is alarm when 是否报警 is
                                    // "1", else online. For example, 是否在线=0 with 是否报警=1 gives 离线
                                    // here but 报警 in the other branch.
                                    if (priority == "离线")
                                    {
                                        item0.Status = DBTool.ToString(dr0["是否在线"]) == "0" || string.IsNullOrEmpty(pt) ? "离线" : DBTool.ToString(dr0["是否报警"]) == "1" ? "报警" : "在线";
                                    }
                                    else
                                    {
                                        // Alarm is checked first; online then needs a flag other
                                        // than "0" and a collection time.
                                        item0.Status = DBTool.ToString(dr0["是否报警"]) == "1" ? "报警" : DBTool.ToString(dr0["是否在线"]) != "0" && !string.IsNullOrEmpty(pt) ? "在线" : "离线";
                                    }

                                    // Properties holds the chosen account columns as a JSON object
                                    // of column name to text value; an empty column list gives "".
                                    if (columns != null)
                                    {
                                        Dictionary<string, string> properties = new Dictionary<string, string>();
                                        foreach (var column in columns)
                                        {
                                            properties.Add(column, DBTool.ToString(dr0[column]));
                                        }
                                        if (properties.Count > 0)
                                        {
                                            item0.Properties = JsonConvert.SerializeObject(properties);
                                        }
                                        else
                                        {
                                            item0.Properties = "";
                                        }
                                    }
                                    else
                                    {
                                        item0.Properties = "";
                                    }
                                    foreach (var tableColumns in rINames)
                                    {
                                        // Raw real-time values are kept by column name so
                                        // indicator values can be looked up by sensor name further
                                        // down.
                                        item0.realValueDic.Add(tableColumns.name, dr0[tableColumns.name]);
                                    }
                                    // The collection time is formatted as yyyy-MM-dd HH:mm:ss.
                                    item0.PT = DBTool.ToDateString(dr0["采集时间"], "yyyy-MM-dd HH:mm:ss");
                                    item.Child.Add(item0);

                                }
                            }

                        }
                    }

                    // Indicator values for all collected children, across every parent, are
                    // fetched in one query.
                    if (response != null && response.Count > 0)
                    {
                        if (response.Any(x => x.Child.Count > 0))
                        {
                            //指标名称
                            string paeSqlWhere = "";
                            // Optional indicator-name filter from childDic[i].Fields, split on
                            // commas and quoted the same way as the codes.
                            if (!string.IsNullOrWhiteSpace(childDic[i].Fields))
                            {
                                paeSqlWhere = $" and PAE.名称 in ({string.Join(",", childDic[i].Fields.Split(',').Select(a => $"'{a.Replace("'", "''")}'"))})";
                            }
                            List<DeviceInfo> childDevics = new List<DeviceInfo>();
                            // childDevics flattens the children of every parent, including those
                            // added for earlier child types.
                            response.ForEach(x => childDevics.AddRange(x.Child));

                            string stationId = "";
                            // Station IDs are restricted when paging or when fewer than 20
                            // distinct stations are involved. An unpaged request touching 20 or
                            // more stations, for example pageIndex 0 with 25 stations, gets no
                            // StationID clause and relies on the version filter alone.
                            if (query.pageIndex > 0 || childDevics.Select(x => x.StaID).Distinct().Count() < 20)
                            {

                                // stationId is still empty at this point, so the concatenation
                                // only adds the joined IDs.
                                stationId = " and Sen.StationID in (" + stationId + string.Join(",", childDevics.Select(x => x.StaID).Distinct()) + ")";
                            }

                            // Indicators are limited to the children's version IDs; alarmSql is
                            // passed through to the query builder unchanged.
                            string paeSql = DeviceSql.Get_DeviceRealValue(alarmSql, stationId, " and PAE.版本ID in (" + string.Join(", ", childDevics.Select(x => x.VersionID).Distinct()) + ") " + paeSqlWhere);
                            var paeDevice = await _dapperService.QueryAsync(paeSql);
                            foreach (DataRow dr in paeDevice.Rows)
                            {
                                // Rows with an empty indicator name are ignored.
                                string paeName = DBTool.ToString(dr["名称"]);
                                if (!string.IsNullOrWhiteSpace(paeName))
                                {
                                    var senName = DBTool.ToString(dr["senName"]);
                                    var alarmId = DBTool.ToInt(dr["AlarmID"]);
                                    foreach (var xitem in response)
                                    {
                                        if (xitem.Child == null || xitem.Child.Count == 0) continue;
                                        // A row goes to the first child of each parent whose
                                        // version and station both match; parents without a
                                        // matching child are skipped.
                                        var note = xitem.Child.FirstOrDefault(y => y.VersionID == DBTool.ToInt(dr["版本ID"]) && y.StaID == DBTool.ToInt(dr["StationID"]));
                                        if (note != null)
                                        {
                                            // An indicator already in DataList under the same name
                                            // is not replaced, so the first row per name wins.
                                            var data = note.DataList.Find(a => a.DName == paeName);
                                            if (data == null)
                                            {
                                                if (paeName != "")
                                                {
                                                    data = new NData();
                                                    data.PAID = DBTool.ToInt(dr["paeID"]);
                                                    data.DName = DBTool.ToString(paeName);//新增
                                                    int decimalPoint = DBTool.ToInt(dr["DecimalPoint"]);
                                                    // The value comes from the real-time column named by
                                                    // senName; a missing key leaves output null and the
                                                    // value becomes 0.
                                                    note.realValueDic.TryGetValue(senName, out object output);
                                                    // The value is rounded to the row's DecimalPoint,
                                                    // for example 3.14159 with DecimalPoint 2 gives
                                                    // 3.14.
                                                    data.PV = output == null ? 0 : Math.Round(DBTool.ToDouble(output, 0), decimalPoint);//回填原来的实时值 四舍五入
                                                    data.TypeID = DBTool.ToInt(dr["TypeID"]);
                                                    //如果之前 有报警，优先用以前的，没有的话才赋值报警ID值
                                                    if (data.Alarm.Find(a => a == alarmId) == 0 && alarmId != 0 && senName == data.DName)
                                                    {
                                                        data.Alarm.Add(alarmId);
                                                    }
                                                    note.DataList.Add(data);
                                                }
                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            // The list passed in is returned, with Child and DataList filled in place.
            return response;
        }

        /// <summary>
        /// 按指标获取实时数据
        /// </summary>
        /// <param name="query">参数集合</param>
        /// <returns></returns>
        public async Task<PagedList<DeviceSensorData>> RealDataBySensorType(Q_RealDataBySensor query)
        {

            // A sensor type is required because it is the business-indicator key of the ledger
            // query.
            if (string.IsNullOrEmpty(query.SensorType)) { throw new Exception("sensorType不能为空"); }
            List<DeviceSensorData> response = new List<DeviceSensorData>();
            string statusSql = "";
            string permissionSql = "";

            //获取条件语句
            string priority = await GetPriority();
            // Returns the station-name filter for the ledger query and appends the status filter
            // into statusSql, which is used in the per-table real-time query below.
            StringBuilder whereSql1 = RealDataWhereSql(query, priority, ref statusSql);
            // Permission filtering applies only when requested and a user ID is given; an empty
            // permission result adds no restriction.
            if (query.userAccess && query.userID > 0)//区分角色权限
            {
                string sql = await _businessService.GetPermissionSql(query.userID);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    // The returned text is used as the contents of an IN list of station codes.
                    permissionSql += $" and (station.code in ({sql}))";
                }
            }
            // Quotes are doubled before the value is placed inside the string literal.
            string sensorType = query.SensorType.Replace("'", "''");
            // The ledger query returns one row per station and indicator name for each device type
            // whose business indicator matches. Staatt is joined for the current user, so StaAttID
            // is non-null for followed stations. Deleted stations and stations without a code are
            // excluded.
            string allDataSql = $@" select distinct indicaConfig.设备类型 as 'DType',iotConfig.实时数据表名,station.Name as 'SName',station.Name as 'SshortName',station.code  as 'Scode',indicaConfig.指标名称 as 'Name',Staatt.ID StaAttID,sensorType.Unit,sensorType.DecimalPoint from 配置_设备指标配置表 indicaConfig
                                    left join 配置_物联设备类型配置表  iotConfig
                                    on iotConfig.设备类型 = indicaConfig.设备类型
                                    left join scada_station station
                                    on station.LedgerID = iotConfig.ID
                                    left join SCADA_SensorType sensortype 
                                    on sensortype.Name = indicaConfig.业务指标
                                    left join SCADA_StationAttention Staatt on Staatt.StationID = station.ID and Staatt.UserId= {query.userID}
                                    where indicaConfig.业务指标 ='{sensorType}'  and station.code is not null 
                                    and isnull(station.是否删除,0) = 0 {permissionSql} {whereSql1} ";
            // 关注 is not handled by RealDataWhereSql; here it keeps only stations the user follows.
            if (query.status == "关注")
            {
                allDataSql += " and Staatt.ID is not null ";
            }
            //获取数据集总数
            var total = await _dapperService.QueryCountAsync(allDataSql);

            //获取设备台账数据
            var allDataByPage = _dapperService.Query(allDataSql);

            if (total == 0)
            {
                // With no ledger rows, an empty page with total 0 is returned.
                return new PagedList<DeviceSensorData>(response, query.pageIndex, query.pageSize, total, false);
            }

            // Ledger rows are grouped by real-time table name, since each device type keeps its
            // live data in its own table.
            var deviceType = allDataByPage.AsEnumerable().ToList().Select(a => a["实时数据表名"]).Distinct();
            foreach (var dType in deviceType)
            {
                //过滤分页后对应设备台账数据
                var dDevices = allDataByPage.AsEnumerable().ToList().Where(a => a["实时数据表名"].Equals(dType.ToString()));
                var codes = dDevices.Select(a => a["Scode"]).ToList();

                //实时表数据
                string realData = $@" select  station.code as 'CODE',realdata.*  from scada_Station station
										 left join {dType}  realdata
										 on station.CODE = realdata.设备编码 where  station.code  in ('{string.Join("','", codes.Select(a => a.ToString().Replace("'", "''")))}')  {statusSql} order by 设备编码 ";
                // Indicator names for this table are deduplicated, and each is later read as a
                // column of the real-time row, so each name must be a column of that table.
                var indistinct = allDataByPage.AsEnumerable().ToList().Where(a => a["实时数据表名"].Equals(dType.ToString())).Select(a => a["Name"].ToString()).Distinct().ToList();//处理多个指标映射同个字段
                // The real-time table is left-joined to stations, so a station with no live row
                // still appears with null values unless the status filter in statusSql excludes
                // it.
                var dr = (await _dapperService.QueryAsync(realData)).Rows;
                foreach (DataRow item in dr)
                {
                    string _code = DBTool.ToString(item["CODE"]);
                    DeviceSensorData itemdata = new DeviceSensorData();
                    itemdata.Code = _code;
                    // Ledger rows for this code; name, type, unit and the follow flag are taken
                    // from the first of them.
                    var sName = dDevices.Where(a => a["Scode"].Equals(_code));
                    itemdata.SName = sName.Select(a => a["SName"].ToString()).FirstOrDefault();
                    itemdata.DeviceType = sName.Select(a => a["DType"].ToString()).FirstOrDefault();
                    var unit = sName.Select(a => a["Unit"].ToString()).FirstOrDefault();
                    string focus = sName.Select(a => a["StaAttID"].ToString()).FirstOrDefault();
                    string pt = DBTool.ToString(item["采集时间"]);

                    // Same status rules as for child devices: with priority 离线, offline outranks
                    // alarm; otherwise alarm is checked first.
                    if (priority == "离线")
                    {
                        itemdata.Status = DBTool.ToString(item["是否在线"]) == "0" || string.IsNullOrEmpty(pt) ? "离线" : DBTool.ToString(item["是否报警"]) == "1" ? "报警" : "在线";
                    }
                    else
                    {
                        itemdata.Status = DBTool.ToString(item["是否报警"]) == "1" ? "报警" : DBTool.ToString(item["是否在线"]) != "0" && !string.IsNullOrEmpty(pt) ? "在线" : "离线";
                    }

                    itemdata.PT = DBTool.ToDateString(item["采集时间"], "yyyy-MM-dd HH:mm:ss");
                    // A station counts as followed when the user's attention row exists, meaning
                    // the StaAttID text is not blank.
                    itemdata.IsFocus = !string.IsNullOrWhiteSpace(focus) ? true : false;
                    // Each indicator becomes one entry whose value is the row's column of that
                    // name, paired with the station's unit.
                    indistinct.ForEach(x =>
                    {
                        MultiSensorData sensorData = new MultiSensorData();
                        sensorData.DName = x;
                        sensorData.Pv = DBTool.ToString(item[x]);
                        sensorData.Unit = unit;
                        itemdata.DataList.Add(sensorData);
                    });

                    response.Add(itemdata);
                }

                //take 分页
            }
            // The total is the number of rows built, which can differ from the ledger count
            // because the status filter is applied only in the real-time query.
            total = response.Count;
            // Paging happens in memory after all tables are read. For example, pageIndex 2 with
            // pageSize 10 skips 10 rows and takes the next 10, while pageSize 0 yields an empty
            // page.
            response = response.Skip((query.pageIndex - 1) * query.pageSize).Take(query.pageSize).ToList();
            return new PagedList<DeviceSensorData>(response, query.pageIndex, query.pageSize, total, false);
        }

        /// <summary>
        /// 设备实时数据总量分析
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public async Task<DeviceTotal> RealStatAnalyBySensorType(Q_RealDataBySensor query)
        {
            // An empty sensor type is rejected before any query runs.
            if (query.SensorType.Count() <= 0) { throw new Exception("请选择需要查询的指标"); }
            DeviceTotal status = new DeviceTotal();
            string permissionSql = "";
            if (query.userAccess && query.userID > 0)//区分角色权限
            {
                string sql = await _businessService.GetPermissionSql(query.userID);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    permissionSql += $" and (station.code in ({sql}))";
                }
            }


            string priority = await GetPriority();
            string statusSql = "";
            // whereSql1 narrows the ledger query by station name in the same way as in the list
            // method.
            StringBuilder whereSql1 = RealDataWhereSql(query, priority, ref statusSql);
            string sensorType = query.SensorType.Replace("'", "''");
            // Same ledger query as in RealDataBySensorType, without the 关注 restriction.
            string allDataSql = $@" select distinct indicaConfig.设备类型 as 'DType',iotConfig.实时数据表名,station.Name as 'SName',station.Name as 'SshortName',station.code  as 'Scode',indicaConfig.指标名称 as 'Name',Staatt.ID StaAttID,sensorType.Unit,sensorType.DecimalPoint from 配置_设备指标配置表 indicaConfig
                                    left join 配置_物联设备类型配置表  iotConfig
                                    on iotConfig.设备类型 = indicaConfig.设备类型
                                    left join scada_station station
                                    on station.LedgerID = iotConfig.ID
                                    left join SCADA_SensorType sensortype 
                                    on sensortype.Name = indicaConfig.业务指标
                                    left join SCADA_StationAttention Staatt on Staatt.StationID = station.ID and Staatt.UserId= {query.userID}
                                    where indicaConfig.业务指标 ='{sensorType}'  and station.code is not null 
                                    and isnull(station.是否删除,0) = 0 {permissionSql} {whereSql1} ";
            //获取设备台账数据
            var allDataByPage = await _dapperService.QueryAsync(allDataSql);
            var deviceType = allDataByPage.AsEnumerable().ToList().Select(a => a["实时数据表名"]).Distinct();
            List<string> realSql = new List<string>();
            // For each real-time table, one row is built per station with missing online and alarm
            // values defaulted to 0, so a station with no live row counts as offline. Focus is the
            // attention row ID for the user, or 0.
            foreach (var item in deviceType)
            {
                //过滤分页后对应设备台账数据
                var codes = allDataByPage.AsEnumerable().ToList().Where(a => a["实时数据表名"].Equals(item.ToString())).Select(a => a["Scode"]).ToList();

                //实时表数据
                realSql.Add($@"select isnull(是否在线,0) as IsOnline,isnull(是否报警,0) as Alarm,isnull(saa.Id,0) as Focus
                                   from  SCADA_Station sta
                                   left join {item} t1 on sta.Code = t1.设备编码 
                                   left join SCADA_StationAttention saa on sta.Id = saa.StationID  and UserId={query.userID} where sta.code in ('{string.Join("','", codes.Select(a => a.ToString().Replace("'", "''")))}')");
            }

            // The per-table queries are combined with UNION ALL so the totals come from one query.
            // With no ledger rows there are no queries, and the freshly created DeviceTotal is
            // returned.
            string realDataSql = string.Join(" union all ", realSql);
            if (string.IsNullOrWhiteSpace(realDataSql))
            {
                return status;
            }
            var dr = await _dapperService.QueryAsync(realDataSql);//获取实时表数据
            bool priorityBool = priority == "离线";
            // Sum is every station row across all tables, and each row lands in exactly one of
            // Offline, Alarm or Normal.
            status.Sum = dr.Rows.Count;
            foreach (DataRow item in dr.Rows)
            {
                // With priority 离线, offline outranks alarm. Unlike the list method, only the
                // online flag is checked here, not the collection time.
                if (priorityBool)
                {
                    if (DBTool.ToInt(item["IsOnline"]) == 0)
                    {
                        status.Offline++;
                    }
                    else
                    {
                        if (DBTool.ToInt(item["Alarm"]) == 1)
                        {
                            status.Alarm++;
                        }
                        else
                        {
                            status.Normal++;
                        }
                    }
                }
                else
                {
                    // Otherwise alarm outranks offline.
                    if (DBTool.ToInt(item["Alarm"]) == 1)
                    {
                        status.Alarm++;
                    }
                    else if (DBTool.ToInt(item["IsOnline"]) == 0)
                    {
                        status.Offline++;
                    }
                    else
                    {
                        status.Normal++;
                    }
                }
                // Focus is counted independently of status, so a followed station is also counted
                // in one status bucket.
                if (DBTool.ToInt(item["Focus"]) > 0) { status.Focus++; }
            }
            return status;
        }

        /// <summary>
        /// 实时数据区分离线状态sql
        /// </summary>
        /// <param name="query"></param>
        /// <param name="priority"></param>
        /// <param name="statusSql"></param>
        /// <returns></returns>
        private StringBuilder RealDataWhereSql(Q_RealDataBySensor query, string priority, ref string statusSql)
        {
            // The name filter for the ledger query matches the search text anywhere in either the
            // station name or the short name.
            StringBuilder whereSql = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.queryInfo))
            {
                // Quotes are doubled so that, for example, O'B becomes O''B and the LIKE literal
                // stays intact.
                string queryInfo = query.queryInfo.Replace("'", "''");
                whereSql.Append($" and (station.Name like '%{queryInfo}%' or station.ShortName like '%{queryInfo}%')");
            }
            // Status conditions go into statusSql rather than whereSql because they use real-time
            // columns (是否在线, 是否报警, 采集时间) that exist only in the per-table query. They are appended
            // with +=, so any text already in statusSql is kept.
            if (!string.IsNullOrWhiteSpace(query.status))
            {
                // Any other status value, such as 关注, leaves statusSql unchanged.
                switch (query.status)
                {
                    case "正常":
                        // Normal means an online or null online flag, no alarm, and a collection
                        // time; it is the same under both priorities.
                        statusSql += $" and (是否在线=1 or 是否在线 is null) and {SqlFunctionHelper.ISNULL("是否报警", "0")} != 1 and 采集时间 is not null";
                        break;
                    case "报警":
                        // Under priority 离线, an alarm counts only when the device is online and
                        // has data, matching the status text computed per row.
                        if (priority == "离线")
                        {
                            statusSql += $" and 是否报警=1 and {SqlFunctionHelper.ISNULL("是否在线", "0")} =1 and 采集时间 is not null";
                        }
                        else
                        {
                            // Under the other priority, any alarm flag qualifies.
                            statusSql += $" and 是否报警=1";
                        }
                        break;
                    case "离线":
                        // Under priority 离线, offline means an offline flag or no data at all.
                        if (priority == "离线")
                        {
                            statusSql += $" and (是否在线=0 or 采集时间 is null)";
                        }
                        else
                        {
                            // Under the other priority, offline means an offline flag without an
                            // alarm, or no data.
                            statusSql += $" and ((是否在线=0 and {SqlFunctionHelper.ISNULL("是否报警", "0")}  != 1) or 采集时间 is null)";
                        }
                        break;
                }

            }


            // The status filter is handed back through the ref argument, while the returned
            // StringBuilder holds only the name filter.
            return whereSql;
        }


    }



}
