/*
 * Builds and runs the SQL that lists parent-level devices for the real-time device view.
 * BuildParentSql assembles one select per parent account entry, or one per account table when a
 * keyword search is active. It joins these selects with union and appends keyword conditions to
 * the caller's whereSql1 builder. QueryPageCodes wraps such a query in paging and reduces the rows
 * to distinct device codes. GetParentRealData queries each parent entry's account table joined to
 * its real-time table and turns the rows into DeviceInfo objects with status, JSON properties, raw
 * real-time values and per-point data. whereSql1 is shared state: BuildParentSql appends to it,
 * and GetParentRealData resets it to tempsql whenever a keyword is present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Panda.Common;
using Panda.ConfCenter;

using Newtonsoft.Json;



namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 父级构建SQL
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parentDic"></param>
        /// <param name="configs"></param>
        /// <param name="whereSql1"></param>
        /// <param name="accounts"></param>
        /// <param name="permissionSql"></param>
        /// <param name="statusSql"></param>
        /// <returns></returns>
        private async Task<List<string>> BuildParentSql(Q_DeviceRealInfo query, List<AccountFieldParam> parentDic, List<IotDeviceTypeConfig> configs, StringBuilder whereSql1,
            List<AccountFieldParam> accounts, string permissionSql, string statusSql)
        {
            // The selects of all parent entries accumulate here, separated by " union ", so the
            // returned string is one unioned query.
            string sql = "";
            for (int i = 0; i < parentDic.Count; i++)
            {
                string orderStr = "";
                var config = configs.FirstOrDefault(x => x.DeviceType == parentDic[i].AName);
                // A parent entry whose AName matches no configuration's DeviceType stops the whole
                // build with an exception rather than being skipped.
                if (config == null)
                {
                    throw new Exception("未找到当前台账信息");
                }

                // The sort field is accepted only if every account table the select reads has that
                // column; otherwise every branch selects an empty string as 顺序 so all unioned
                // selects keep the same column list.
                if (!string.IsNullOrWhiteSpace(query.sortFields) && (string.IsNullOrWhiteSpace(query.queryInfo) ? await _dapperService.ExistColumn(config.AccountTableName, query.sortFields) : await ExistColumnInAll(accounts, configs, query.sortFields)))
                {
                    orderStr = $",Device.{query.sortFields} 顺序";
                }
                else
                {
                    orderStr = ",'' 顺序";
                }
                if (!string.IsNullOrWhiteSpace(query.queryInfo))
                {
                    // Single quotes are doubled because the keyword is written into the SQL text
                    // as a LIKE literal, so O'Neil becomes O''Neil.
                    string queryInfo = query.queryInfo.Replace("'", "''");
                    var queryFields = new List<string>();
                    if (!string.IsNullOrWhiteSpace(query.queryFields))
                    {
                        // Search fields arrive as a comma-separated list. Blank entries are
                        // dropped, and so is any field missing from any account table, so "SN码,
                        // 型号" keeps SN码 only when every table in accounts has it.
                        foreach (string field in query.queryFields.Split(','))
                        {
                            string fieldName = field.Trim();
                            if (fieldName != "" && await ExistColumnInAll(accounts, configs, fieldName))
                            {
                                queryFields.Add(fieldName);
                            }
                        }
                    }
                    // Kept fields are ORed inside one parenthesised group that is closed after the
                    // branches. This block sits inside the per-entry loop, so whereSql1 gains one
                    // such group on each pass, and every later select includes all groups appended
                    // so far.
                    if (queryFields.Count > 0)
                    {
                        whereSql1.Append(" and (" + $"Device.{queryFields[0]} like '%{queryInfo}%'");
                        for (int j = 1; j < queryFields.Count; j++)
                        {
                            whereSql1.Append($" or Device.{queryFields[j]} like '%{queryInfo}%'");
                        }
                    }
                    else
                    {
                        // With no usable search field, the search falls back to device name and
                        // station GUID. It adds SN码 and 采集编码 only when all account tables have
                        // those columns.
                        whereSql1.Append(" and (" + $"Device.设备名称 like '%{queryInfo}%' or B.GUID like '%{queryInfo}%'");
                        if (await ExistColumnInAll(accounts, configs, "SN码"))
                        {
                            whereSql1.Append($" or Device.SN码 like '%{queryInfo}%'");
                        }
                        if (await ExistColumnInAll(accounts, configs, "采集编码"))
                        {
                            whereSql1.Append($" or Device.采集编码 like '%{queryInfo}%'");
                        }
                    }
                    whereSql1.Append(" )");
                }

                string wherecoudition = "";
                if (parentDic[i].QueryWhereParams != null && parentDic[i].QueryWhereParams.Any())
                {
                    wherecoudition = DeviceSql.GetDeviceQueryWhere(parentDic[i].QueryWhereParams);
                }

                // Focus mode uses the focus template and leaves out statusSql. The normal path
                // uses the key-search template, which also takes the real-time table, and appends
                // statusSql.
                if (query.isFocus)
                {
                    if (!string.IsNullOrWhiteSpace(query.queryInfo))
                    {
                        foreach (var account in accounts)
                        {
                            var config1 = configs.First(x => x.DeviceType == account.AName);
                            // With a keyword, one select is emitted per account in accounts rather
                            // than for this entry's own table, so the search spans all account
                            // tables; each piece ends in " union".
                            sql = sql + DeviceSql.Get_ParentChildFocus(orderStr, config1.AccountTableName) +
                                string.Format(@" {0} {1} {2} union", whereSql1, wherecoudition, permissionSql);
                        }
                        // Cutting the last five characters removes the final "union" word and
                        // leaves its leading space, so the string ends in a complete select.
                        sql = sql.Substring(0, sql.Length - 5);
                    }
                    else
                    {
                        sql = sql + DeviceSql.Get_ParentChildFocus(orderStr, config.AccountTableName) +
                            string.Format(@" {0} {1} {2}", whereSql1, wherecoudition, permissionSql);
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(query.queryInfo))
                    {
                        foreach (var account in accounts)
                        {
                            var config1 = configs.First(x => x.DeviceType == account.AName);
                            sql = sql + DeviceSql.Get_ParentChildKeySearch(orderStr, config1.AccountTableName, config1.RealTimeTableName) +
                                string.Format(@" {0} {1} {2} {3} union  ", whereSql1, wherecoudition, permissionSql, statusSql);
                        }
                        // Here each piece ends in " union  " with two trailing spaces, so seven
                        // characters are cut to drop the final "union" and both spaces.
                        sql = sql.Substring(0, sql.Length - 7);
                    }
                    else
                    {
                        sql = sql + DeviceSql.Get_ParentChildKeySearch(orderStr, config.AccountTableName, config.RealTimeTableName) +
                            string.Format(@" {0} {1} {2} {3}", whereSql1, wherecoudition, permissionSql, statusSql);
                    }
                }
                // Separators go only between entries, so n entries yield n-1 unions and a single
                // entry yields a bare select.
                if (i < parentDic.Count - 1)
                {
                    sql += " union ";
                }
            }
            // The caller receives the unioned query first and the accumulated where-clause text
            // second.
            return new List<string>() { sql, whereSql1.ToString() };
        }

        /// <summary>
        /// Returns true only when every account's table has the column and stops at the first table
        /// that lacks it. An empty accounts list yields true, and configs.First throws if an
        /// account has no matching configuration.
        /// </summary>
        private async Task<bool> ExistColumnInAll(List<AccountFieldParam> accounts, List<IotDeviceTypeConfig> configs, string column)
        {
            foreach (var account in accounts)
            {
                var accountConfig = configs.First(x => x.DeviceType == account.AName);
                if (!await _dapperService.ExistColumn(accountConfig.AccountTableName, column))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 分页查询设备父编码
        /// </summary>
        /// <param name="query"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        private async Task<List<string>> QueryPageCodes(Q_DeviceRealInfo query, string sql, int totalRcdNum)
        {
            List<string> codes = new List<string>();
            // Paging is applied only for a positive page size when the total record count is not
            // exactly 1; otherwise the query runs unpaged.
            if (query.pageSize > 0 && query.pageSize > 0 && totalRcdNum != 1)
            {
                if (string.IsNullOrWhiteSpace(query.sortFields))
                {
                    // Without a sort field, rows are paged by 编码 then 父设备编码. With one, they are
                    // paged by the 顺序 alias that BuildParentSql selects, with 父设备编码 as
                    // tie-breaker.
                    sql = _dapperService.GetPageSql(sql, "编码 Asc, 父设备编码", query.pageIndex, query.pageSize);
                }
                else
                {
                    // The direction is forced to "desc" or "asc" before it enters the SQL, so any
                    // other value in any casing becomes asc, and the result is written back into
                    // query.
                    query.direction = query.direction.ToLower() == "desc" ? "desc" : "asc";
                    sql = _dapperService.GetPageSql(sql, "顺序 " + query.direction + ", 父设备编码", query.pageIndex, query.pageSize);
                }
            }
            // userID is passed as the @userID parameter that permission conditions inside the SQL
            // can reference.
            var devices = await _dapperService.QueryAsync<DeviceCodeTemp>(sql, new { userID = query.userID });
            // Codes are de-duplicated in first-seen order, so a device returned by several unioned
            // selects appears once.
            foreach (var d in devices)
            {
                if (!codes.Contains(d.编码))
                {
                    codes.Add(d.编码);
                }
            }
            return codes;
        }


        /// <summary>
        /// 获取父设备或父子设备数据c
        /// </summary>
        /// <param name="query"></param>
        /// <param name="priority">在线 离线</param>
        /// <param name="parentDic">父级台账集</param>
        /// <param name="configs">台账类型配置集</param>
        /// <param name="whereSql1"></param>
        /// <param name="tempsql"></param>
        /// <param name="permissionSql">CommUsingTable判断权限</param>
        /// <param name="statusSql">校验是否有未删除的设备条件</param>
        /// <param name="alarmSql">校验是否有当前报警</param>
        /// <returns></returns>
        private async Task<List<DeviceInfo>> GetParentRealData(Q_DeviceRealInfo query, string priority,
            List<AccountFieldParam> parentDic, List<IotDeviceTypeConfig> configs,
            StringBuilder whereSql1, string tempsql, string permissionSql, string statusSql, string alarmSql)
        {
            var response = new List<DeviceInfo>();
            // Each pass handles one parent account entry, and devices from all entries accumulate
            // in one response list.
            for (int day = 0; day < parentDic.Count; day++)
            {
                var config = configs.First(x => x.DeviceType == parentDic[day].AName);
                // With a keyword, whereSql1 is rebuilt from tempsql on each pass, replacing
                // whatever the builder held, so every entry's query starts from the same filter.
                if (!string.IsNullOrWhiteSpace(query.queryInfo))
                {
                    whereSql1.Clear();
                    whereSql1.Append(tempsql);
                }
                string filed1 = "";
                string psql = "";
                // When the type has a parent device type, that type's account table is joined as
                // PDevice on 父设备编码, so the parent's 设备名称 can be selected as 父设备名称.
                if (!string.IsNullOrWhiteSpace(config.ParentDeviceType))
                {
                    psql = $"left join {(await _businessService.GetSelfDeviceTypeConfig(config.ParentDeviceType, "")).AccountTableName + " PDevice"} on PDevice.编码 = Device.父设备编码 ";
                    filed1 = " ,PDevice.设备名称 父设备名称";
                }
                var fieldColumns = await _dapperService.GetColumns(config.AccountTableName);
                if (!fieldColumns.Any())
                {
                    throw new Exception("获取" + config.AccountTableName + "表字段集失败！");
                }
                var columns = fieldColumns.Select(x => x.name).ToList();
                // A table without its own 顺序 column gets a constant 0 aliased 顺序, which keeps the
                // default ordering by 父设备编码, 顺序, 设备名称 valid.
                filed1 += columns.Any(x => x == "顺序") ? "" : ",0 顺序";
                var columnstr = new List<string>() { "ID", "编码", "父设备编码", "设备名称", "设备简称", "GIS编码", "第三方编码", "坐标位置", "详细地址", "风貌图", "视频缩略图", "画板名称", "是否删除", "录入时间" };
                // Without isFields, the fixed columns already mapped onto DeviceInfo properties are
                // left out of Properties to avoid duplicating them.
                if (!query.isFields)
                {
                    columns = columns.Where(x => !columnstr.Contains(x)).ToList();
                }
                var filed = new StringBuilder("");
                foreach (TableColumns t in fieldColumns)
                {
                    if (t.type == "geometry")
                    {
                        // Geometry columns are cast to varchar(200) and aliased geom. The CONVERT
                        // argument order depends on the configured database type: the target type
                        // comes first for SQL Server and second otherwise.
                        filed.Append(ConfigHelper.WorkflowDbType == DBType.SqlSever ? ",CONVERT(varchar(200), Device." + t.name + ") geom" : ",CONVERT(Device." + t.name + ",varchar(200)) geom");
                    }
                    else
                    {
                        filed.Append(",Device." + t.name);
                    }
                }
                string wherecoudition = "";
                if (parentDic[day].QueryWhereParams != null && parentDic[day].QueryWhereParams.Any())
                {
                    wherecoudition = DeviceSql.GetDeviceQueryWhere(parentDic[day].QueryWhereParams);
                }
                string orderField = $" 父设备编码, 顺序, 设备名称 asc";
                // A requested sort field is used only if it is 顺序, a column of the account table
                // or a column of the real-time table. This check also keeps unknown names out of
                // the inlined ORDER BY.
                if (!string.IsNullOrWhiteSpace(query.sortFields)
                    && (query.sortFields == "顺序"
                        || fieldColumns.Any(x => x.name == query.sortFields)
                        || await _dapperService.ExistColumn(config.RealTimeTableName, query.sortFields)))
                {
                    orderField = query.sortFields + " " + (query.direction.ToLower() == "desc" ? "desc" : "asc");
                }
                // Each device is joined to its SCADA station by code, to that station's attention
                // record, to the optional parent table and to its real-time row by 设备编码. data.*
                // brings every real-time column, and only devices not marked deleted are read.
                var sql = string.Format(@"	select B.ID staID,B.GUID,B.AddrSchemeID {0},Staatt.ID StaAttID,data.*
									from {1} Device 
									left join SCADA_Station B on B.Code = Device.编码  
                                    left join SCADA_StationAttention Staatt on Staatt.StationID = B.ID
                                       {2}
                                    left join {3} data on Device.编码 = data.设备编码
                                     where  ISNULL(Device.是否删除, 0) =0 {4} {5} {6} {7}
								order by {8} ", filed + filed1, config.AccountTableName, psql, config.RealTimeTableName, whereSql1, wherecoudition,
                                    permissionSql, statusSql, orderField);
                DataTable allDt = await _dapperService.QueryAsync(sql, new { userID = query.userID });
                if (allDt == null || allDt.Rows.Count == 0)
                {
                    // A parent entry with no matching devices (e.g. none on this page) is skipped.
                    continue;
                }
                // The real-time table's columns are fetched once per entry and used below to copy
                // each row's values by name.
                var realColumns = await _dapperService.GetColumns(config.RealTimeTableName);//获取所有实时数据字段                                  

                foreach (DataRow row in allDt.Rows)
                {
                    string code = DBTool.ToString(row["编码"]);
                    // Only the first row per device code creates a DeviceInfo. Later rows with a
                    // code already in response, including ones added by an earlier parent entry,
                    // are ignored.
                    var deV = response.Find(a => a.Code == code);
                    if (deV == null)
                    {
                        deV = new DeviceInfo();
                        deV.AName = parentDic[day].AName;
                        deV.VersionID = DBTool.ToInt(row["AddrSchemeID"]);
                        deV.StaID = DBTool.ToInt(row["staID"]);
                        deV.Code = DBTool.ToString(row["编码"]);
                        deV.Guid = DBTool.ToString(row["GUID"]);
                        deV.Name = DBTool.ToString(row["设备名称"]);
                        deV.SName = DBTool.ToString(row["设备简称"]) == "" ? DBTool.ToString(row["设备名称"]) : DBTool.ToString(row["设备简称"]);
                        deV.GISCode = DBTool.ToString(row["GIS编码"]);
                        deV.ExCode = DBTool.ToString(row["第三方编码"]);
                        deV.Coordinate = DBTool.ToString(row["坐标位置"]);
                        deV.Position = DBTool.ToString(row["详细地址"]);
                        deV.Picture = DBTool.ToString(row["风貌图"]);
                        deV.Video = DBTool.ToString(row["视频缩略图"]);
                        deV.Panel = DBTool.ToString(row["画板名称"]);
                        string cjsj = DBTool.ToString(row["采集时间"]);
                        // Priority decides which state wins when a device is both offline and
                        // alarming. Under 离线, a row with 是否在线 "0" or no 采集时间 is 离线 even if 是否报警 is
                        // "1"; under any other priority the same row is 报警. A row with 是否在线 "1", a
                        // 采集时间 and 是否报警 "0" is 在线 either way.
                        if (priority == "离线")
                        {
                            deV.Status = DBTool.ToString(row["是否在线"]) == "0" || string.IsNullOrEmpty(cjsj) ?
                           "离线" : (DBTool.ToString(row["是否报警"]) == "1" ? "报警" : "在线");
                        }
                        else
                        {
                            deV.Status = DBTool.ToString(row["是否报警"]) == "1" ? "报警" :
                            DBTool.ToString(row["是否在线"]) == "0" || string.IsNullOrEmpty(cjsj) ? "离线" : "在线";
                        }
                        deV.PT = DBTool.ToDateString(row["采集时间"], "yyyy-MM-dd HH:mm:ss");
                        // A device counts as focused when the station attention join found a
                        // record.
                        deV.IsFocus = string.IsNullOrWhiteSpace(DBTool.ToString(row["StaAttID"])) ? false : true;

                        #region  属性
                        // Properties holds the selected account columns as JSON, for example
                        // {"型号":"A1"}.
                        var pDic = new Dictionary<string, string>();
                        foreach (string column in columns)
                        {
                            pDic.Add(column, DBTool.ToString(row[column]));
                        }
                        // For child types, 父设备编码 is set through the indexer, overwriting any
                        // existing entry, while 父设备名称 from the PDevice join is added with Add.
                        if (!string.IsNullOrWhiteSpace(config.ParentDeviceType))
                        {
                            pDic["父设备编码"] = DBTool.ToString(row["父设备编码"]);
                            pDic.Add("父设备名称", DBTool.ToString(row["父设备名称"]));
                        }
                        // An empty dictionary yields an empty string rather than "{}".
                        if (pDic.Count != 0)
                        {
                            deV.Properties = JsonConvert.SerializeObject(pDic);
                        }
                        else
                        {
                            deV.Properties = "";
                        }
                        #endregion

                        //录入实时数据                                
                        foreach (var c in realColumns)
                        {
                            // Raw real-time values are kept as objects keyed by column name; the
                            // point-data step below looks them up by sensor name.
                            deV.realValueDic.Add(c.name, row[c.name]);
                        }
                        // In focus mode a device without an attention record is built but not
                        // kept, so a later row with the same code is examined again.
                        if ((!query.isFocus) || (query.isFocus && deV.IsFocus))
                        {
                            response.Add(deV);
                        }
                    }
                }
                // 查询设备下参与报表数据
                if (response != null && response.Count != 0)
                {
                    string isAtt = "";
                    // Sensors are limited to the found stations when pageIndex is above 0 or fewer
                    // than 20 distinct stations were collected; otherwise only the version filter
                    // narrows them.
                    if (query.pageIndex > 0 || response.Select(x => x.StaID).Distinct().Count() < 20)
                    {
                        isAtt = " and Sen.StationID in (" + string.Join(",", response.Select(x => x.StaID).Distinct()) + ")";
                    }
                    // Reads sensors with their point address entry, sensor type and any alarm
                    // record with no end time, feedback or remark. Only active, undeleted entries
                    // whose 版本ID belongs to a collected device are included. This block is inside
                    // the per-entry loop, so it runs after each entry over every device collected
                    // so far.
                    string paeSql = $@"select PAE.版本ID, PAE.ID paeID,PAE.名称,Sen.StationID, SenType.ID TypeID ,SenType.DecimalPoint,sen.Name senName, AHis.ID AlarmID                                      
		                                    from SCADA_Sensor Sen
		                                    left join SCADA_SensorType SenType on Sen.SensorTypeID = SenType.ID
		                                    left join 报警_记录表 AHis   on AHis.sensorID = Sen.ID and AHis.结束时间 is null and AHis.反馈ID is null and AHis.备注 is null 
											left join PointAddressEntry PAE on PAE.ID = sen.PointAddressID 
		                                    where PointAddressID != 0 and ISNULL(Sen.是否删除, 0) = 0    {isAtt}
											and  PAE.是否激活=1 and ISNULL(PAE.是否删除, 0)=0 and PAE.版本ID in ({string.Join(",", response.Select(x => x.VersionID).Distinct())})	";
                    var dt = await _dapperService.QueryAsync(paeSql, new { userID = query.userID });
                    // Rows with a blank point name are skipped. Each remaining row is matched to a
                    // device by both version ID and station ID.
                    foreach (DataRow dr in dt.Rows)
                    {
                        string paeName = DBTool.ToString(dr["名称"]);
                        if (!string.IsNullOrWhiteSpace(paeName))
                        {
                            string sendata = DBTool.ToString(dr["senName"]);
                            int alm = DBTool.ToInt(dr["AlarmID"]);
                            var station = response.FirstOrDefault(x => x.VersionID == DBTool.ToInt(dr["版本ID"]) && x.StaID == DBTool.ToInt(dr["StationID"]));
                            if (station != null)
                            {
                                // Only the first row per point name on a device creates an NData.
                                // Later rows with that name, including on later passes of the
                                // outer loop, leave it unchanged.
                                var data = station.DataList.Find(a => a.DName == paeName);
                                if (data == null && paeName != "")
                                {
                                    data = new NData();
                                    data.PAID = DBTool.ToInt(dr["paeID"]);
                                    data.DName = paeName;
                                    int decimalPoint = DBTool.ToInt(dr["DecimalPoint"]);
                                    // The value is looked up by sensor name and rounded to the
                                    // sensor type's decimal places, so 12.3456 with DecimalPoint 2
                                    // gives 12.35. A missing value gives 0.
                                    station.realValueDic.TryGetValue(sendata, out object pv);
                                    data.PV = pv == null ? 0 : Math.Round(DBTool.ToDouble(pv, 0), decimalPoint);
                                    data.TypeID = DBTool.ToInt(dr["TypeID"]);
                                    station.DataList.Add(data);
                                    // Find returns 0 when no listed ID matches, so the check means
                                    // the ID is not yet listed. The alarm is recorded only for a
                                    // nonzero ID and only when the sensor name equals the point
                                    // name.
                                    if (data.Alarm.Find(a => a == alm) == 0 && alm != 0 && sendata == data.DName)
                                    {
                                        data.Alarm.Add(alm);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Devices come back in the order they were first added: entry by entry, and within an
            // entry by the SQL ordering.
            return response;
        }
    }
}
