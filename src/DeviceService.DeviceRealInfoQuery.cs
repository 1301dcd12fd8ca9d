/*
 * Builds a paged, real-time listing of monitored devices. For each device relationship it
 * generates SQL over the type's account table, joined to station, realtime and optional attention
 * tables, then counts and pages the rows and maps each into a DeviceInfo with a status and
 * per-indicator values. GetDeviceConf decides which indicators each type shows, GetDeviceSql
 * selects those indicator names as realtime columns, and GetDeviceData reads them back by name, so
 * the three must agree on names. GetStatusSql and GetQuerySql produce WHERE fragments for that
 * query. Child devices are fetched afterwards by parent code and attached to their parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Common;
using Panda.ConfCenter;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// Results for every relationship go into one PagedList: rows are appended and TotalCount
        /// is summed. Each relationship's query is paged on its own with the same pageIndex and
        /// pageSize.
        /// </summary>
        private async Task<PagedList<DeviceInfo>> GetDeviceData(List<DeviceRelationship> device, List<IotDeviceTypeConfig> deviceTypes,
            IEnumerable<DeviceIndicator> indicators, DeviceRealInfoSearch search, string authSql, string statusSql, string priority)
        {
            // An empty relationship list yields null rather than an empty page, so callers must
            // handle null.
            if (device.Count() == 0)
            {
                return null;
            }
            // One result object is shared by all relationships processed in the loop below.
            PagedList<DeviceInfo> DeviceInfos = new PagedList<DeviceInfo>();

            // Indicators are filtered to this relationship's device type and passed to
            // GetDeviceSql, which turns each indicator name into a selected realtime column.
            foreach (var item in device)
            {
                //当前设备指标
                var IndicatorInfo = indicators.Where(w => w.deviceType == item.DeviceType);
                //Sql
                var (sql, orderSql) = await GetDeviceSql(search, deviceTypes, IndicatorInfo, item, search.userID, authSql, statusSql, true);
                // t5 is joined only when GetDeviceSql receives a user id above zero, the same
                // condition checked here, so this filter never refers to a missing alias.
                if (search.userID > 0 && search.isFocus)
                {
                    sql += " and t5.Id is not null";
                }

                // The search text is wrapped in % on both sides for a contains match. The count
                // runs first, so a relationship with no matching rows is skipped entirely,
                // children included.
                int totalCount = await _dapperService.QueryCountAsync(sql, new { QUERYINFO = "%" + search.queryInfo + "%" });
                if (totalCount > 0)
                {
                    //排序
                    string pageSql = _dapperService.GetPageSql(sql, orderSql, search.pageIndex, search.pageSize);
                    // Paging wraps the filtered SQL with orderSql, so sort columns must be valid
                    // in that select. For example, OrderNum is the alias for t1.顺序 or for the
                    // constant 0.
                    var SubData = await _dapperService.QueryAsync(pageSql, new { QUERYINFO = "%" + search.queryInfo + "%" });
                    foreach (System.Data.DataRow SubItem in SubData.Rows)
                    {
                        DeviceInfo info = new DeviceInfo();
                        // These column names are aliases defined in GetDeviceSql's select;
                        // renaming one means changing both places.
                        info.AName = SubItem["AName"].ToString();
                        info.Code = SubItem["Code"].ToString();
                        info.Coordinate = SubItem["Coordinate"].ToString();
                        info.IsFocus = DBTool.ToBool(SubItem["IsFocus"]);
                        // 设备名称 holds the short name when one is set, because the select uses
                        // ISNULL(t1.设备简称,t1.设备名称) under that alias.
                        info.Name = SubItem["设备名称"].ToString();
                        info.SName = SubItem["SName"].ToString();
                        info.Panel = SubItem["Panel"].ToString();
                        info.Guid = SubItem["Guid"].ToString();
                        info.WaterSupplyType = SubItem["WaterSupplyType"].ToString();
                        info.TakeOver = SubItem["TakeOver"].ToString();
                        info.PumpNum = DBTool.ToInt(SubItem["PumpNum"]);
                        info.TankNum = DBTool.ToInt(SubItem["TankNum"]);
                        info.PCode = SubItem["PCode"].ToString();
                        info.Picture = SubItem["Picture"].ToString();
                        if (!string.IsNullOrWhiteSpace(info.Picture))
                        {
                            // Only the first comma-separated picture is kept, e.g. "a.jpg,b.jpg"
                            // becomes "a.jpg".
                            info.Picture = info.Picture.Split(new char[1] { ',' })[0];
                        }
                        info.Position = SubItem["Position"].ToString();
                        info.PT = SubItem["PT"].ToString();
                        info.StaID = DBTool.ToInt(SubItem["StaID"]);
                        info.VersionID = DBTool.ToInt(SubItem["VersionID"]);
                        // Both flags come from isnull(...,0) in the select, so a device without a
                        // realtime row reads "0" for online and "0" for alarm, which maps to 离线.
                        string online = SubItem["IsOnline"].ToString();
                        string alarm = SubItem["isAlarm"].ToString();
                        // Priority decides which state wins when a device is both offline and
                        // alarming. With online "0" and alarm "1", offline priority gives 离线 and
                        // any other priority gives 报警. With online "1" and alarm "0", the result
                        // is 在线 either way.
                        if (priority == "离线")
                        {
                            info.Status = online == "0" ? "离线" : (alarm == "1" ? "报警" : "在线");
                        }
                        else
                        {
                            info.Status = alarm == "1" ? "报警" : (online == "1" ? "在线" : "离线");
                        }

                        // This flag marks the offline-and-alarming combination whichever status
                        // the priority chose.
                        info.IsAlarmOffLine = online == "0" && alarm == "1";
                        // VersionID is the station's AddrSchemeID. The first indicator with that
                        // scheme supplies the version and scheme names; with no match, those names
                        // stay unset and no indicator values are added.
                        var temp = IndicatorInfo.FirstOrDefault(x => x.AddrSchemeId == info.VersionID);
                        if (temp != null)
                        {
                            info.VersionName = temp.FVersion;
                            info.SchemeName = temp.FName;
                        }
                        // The DeviceInfo is listed before its DataList is filled; the loop below
                        // fills the same object.
                        DeviceInfos.list.Add(info);
                        //开始计算指标集合
                        if (temp != null)
                        {
                            // One DataInfo is added per indicator of the row's address scheme. The
                            // value is read from the column named after the indicator, which
                            // exists because GetDeviceSql selected t4.[name] for every indicator
                            // in this same collection.
                            foreach (var IndicatorItem in IndicatorInfo.Where(x => x.AddrSchemeId == info.VersionID))
                            {
                                DataInfo DataItem = new DataInfo();
                                DataItem.PAID = IndicatorItem.PAID;
                                DataItem.code = SubItem["Code"].ToString();
                                DataItem.DName = IndicatorItem.normName;
                                DataItem.PV = DBTool.ToDouble(SubItem[IndicatorItem.normName], 0);
                                DataItem.TypeID = IndicatorItem.typeID;
                                info.DataList.Add(DataItem);
                            }

                        }

                    }
                    // TotalCount adds up the counts of all relationships, while PageIndex and
                    // PageSize are just set to the request values each time.
                    DeviceInfos.TotalCount += totalCount;
                    DeviceInfos.PageIndex = search.pageIndex;
                    DeviceInfos.PageSize = search.pageSize;
                    //获取Child数据
                    var ChildList = new List<DeviceInfo>();
                    // Children are queried once per child relationship, filtered by the codes of
                    // every parent now in the list, including parents added for earlier
                    // relationships.
                    foreach (var child in item.Childs)
                    {
                        //子设备指标
                        var childNorm = indicators.Where(w => w.deviceType == child.DeviceType);
                        //取得父设备的编码 
                        string[] parentCode = DeviceInfos.list.Select(w => w.Code).ToArray();
                        //Sql  业务库数据
                        (sql, orderSql) = await GetDeviceSql(search, deviceTypes, childNorm, child, 0, "", "", false);
                        // Child queries pass user id 0, no auth SQL, no status SQL and IsMain
                        // false. Children of a listed parent therefore appear regardless of those
                        // filters or the free-text search, and their IsFocus is always 0.
                        sql += " and t1.父设备编码 in @codes";
                        // Child rows are neither counted nor paged; every match is returned.
                        var childData = await _dapperService.QueryAsync(sql, new
                        {
                            QUERYINFO = "%" + search.queryInfo + "%",
                            codes = parentCode,

                        });
                        // Child rows are mapped like parent rows and follow the same status rules,
                        // but they also read Order and skip WaterSupplyType, TakeOver and TankNum.
                        foreach (System.Data.DataRow SubItem in childData.Rows)
                        {
                            DeviceInfo info = new DeviceInfo();
                            info.AName = SubItem["AName"].ToString();
                            info.Code = SubItem["Code"].ToString();
                            info.Coordinate = SubItem["Coordinate"].ToString();
                            info.IsFocus = DBTool.ToBool(SubItem["IsFocus"]);
                            info.Name = SubItem["设备名称"].ToString();
                            info.SName = SubItem["SName"].ToString();
                            info.Panel = SubItem["Panel"].ToString();
                            info.Guid = SubItem["Guid"].ToString();
                            info.PCode = SubItem["PCode"].ToString();
                            info.Picture = SubItem["Picture"].ToString();
                            if (!string.IsNullOrWhiteSpace(info.Picture))
                            {
                                info.Picture = info.Picture.Split(new char[1] { ',' })[0];
                            }
                            info.Position = SubItem["Position"].ToString();
                            info.PT = SubItem["PT"].ToString();
                            info.PumpNum = DBTool.ToInt(SubItem["PumpNum"]);
                            // Order comes from 供水顺序 when the account table has it, otherwise from
                            // the constant 0 selected under the same alias.
                            info.Order = DBTool.ToInt(SubItem["Order"]);
                            info.StaID = DBTool.ToInt(SubItem["StaID"]);
                            info.VersionID = DBTool.ToInt(SubItem["VersionID"]);
                            string online = SubItem["IsOnline"].ToString();
                            string alarm = SubItem["isAlarm"].ToString();
                            if (priority == "离线")
                            {
                                info.Status = online == "0" ? "离线" : (alarm == "1" ? "报警" : "在线");
                            }
                            else
                            {
                                info.Status = alarm == "1" ? "报警" : (online == "1" ? "在线" : "离线");
                            }
                            info.IsAlarmOffLine = online == "0" && alarm == "1";
                            //方案
                            var temp = childNorm.FirstOrDefault(x => x.AddrSchemeId == info.VersionID);
                            if (temp != null)
                            {
                                info.VersionName = temp.FVersion;
                                info.SchemeName = temp.FName;
                            }
                            ChildList.Add(info);

                            //开始计算指标集合
                            if (temp != null)
                            {
                                foreach (var IndicatorItem in childNorm.Where(x => x.AddrSchemeId == info.VersionID))
                                {
                                    DataInfo DataItem = new DataInfo();
                                    DataItem.PAID = IndicatorItem.PAID;
                                    DataItem.code = SubItem["Code"].ToString();
                                    DataItem.DName = IndicatorItem.normName;
                                    DataItem.PV = DBTool.ToDouble(SubItem[IndicatorItem.normName], 0);
                                    DataItem.TypeID = IndicatorItem.typeID;
                                    info.DataList.Add(DataItem);
                                }

                            }
                        }
                    }
                    // 绑定数据List
                    foreach (var d in DeviceInfos.list)
                    {
                        if (ChildList != null)
                        {
                            // Children attach to the parent whose Code equals their PCode; a child
                            // matching no listed parent is not returned.
                            d.Child.AddRange(ChildList.Where(w => w.PCode == d.Code).ToList());
                        }
                    }

                }

            }
            return DeviceInfos;
        }

        /// <summary>
        /// Returns the select statement and the ORDER BY text for one relationship. If the type has
        /// neither a search parameter entry nor a type configuration, it returns two empty strings.
        /// IsMain adds the free-text filter; user id, auth join and status SQL come from the caller
        /// as-is.
        /// </summary>
        private async Task<(string, string)> GetDeviceSql(DeviceRealInfoSearch search, List<IotDeviceTypeConfig> deviceTypes, IEnumerable<DeviceIndicator> IndicatorInfo,
            DeviceRelationship item, int userId, string authSql, string statusSql, bool IsMain)
        {
            // The first search entry for the type is used. Without one, a default DeviceFieldParam
            // is used, provided the type has configuration.
            var searchDevice = search.param.Where(w => w.deviceType == item.DeviceType).FirstOrDefault();
            var DeviceData = deviceTypes.Where(w => w.DeviceType == item.DeviceType).FirstOrDefault();
            if (searchDevice == null)
            {
                if (DeviceData == null)
                {
                    return ("", "");
                }
                searchDevice = new DeviceFieldParam();
            }
            //父设备类型配置
            bool addParentName = searchDevice.IsAddParentName && !string.IsNullOrEmpty(item.PDeviceType);
            // Starts as an empty config so the variable is never null; it is only read when
            // addParentName is true.
            IotDeviceTypeConfig pDeviceData = new IotDeviceTypeConfig();
            if (addParentName)
            {
                pDeviceData = await _businessService.GetSelfDeviceTypeConfig(item.PDeviceType, "");
            }
            //搜索指标
            string ColumnName = string.Join("],t4.[", IndicatorInfo.Select(w => w.normName).Distinct(StringComparer.OrdinalIgnoreCase));

            string sqlWhere = "";
            // Only main queries get the free-text condition; it uses the parameter @queryInfo.
            if (IsMain)
            {
                sqlWhere = await GetQuerySql(search.queryFields, search.queryInfo);
            }
            // Per-type conditions from the search entry are appended after the status and
            // free-text fragments.
            string deviceSqlWhere = DeviceSql.GetDeviceQueryWhere(searchDevice.queryWhereParams);

            // Whether 顺序 exists decides both the OrderNum column in the select and the default
            // ordering.
            bool isExist = await _dapperService.ExistColumn(DeviceData.AccountTableName, "顺序");

            string orderSql = isExist ? "OrderNum,设备名称 asc " : "设备名称 asc";
            // Caller sort settings replace the default only when both the field list and the
            // direction pass IsPlainSqlNameList, e.g. "设备名称" with "desc". Text with quotes or
            // parentheses falls back to the default.
            if (!string.IsNullOrWhiteSpace(searchDevice.sortFields) && !string.IsNullOrWhiteSpace(searchDevice.direction)
                && IsPlainSqlNameList(searchDevice.sortFields) && IsPlainSqlNameList(searchDevice.direction))
            {
                orderSql = searchDevice.sortFields + " " + searchDevice.direction;
            }

            string pumpNumColumn = "0 as PumpNum";
            string supplyOrderColumn = "0 as [Order]";
            string tankNumColumn = "0 as TankNum";
            // Each of the three optional columns is taken from the table only when its name does
            // not appear in the string returned here. Otherwise a constant 0 under the same alias
            // keeps the columns GetDeviceData reads present.
            string missingColumns = await _dapperService.ExistColumns(DeviceData.AccountTableName, "泵个数,供水顺序,水箱个数", true);
            // Contains is a substring test on the returned string, not a match on a whole column
            // name.
            if (!missingColumns.Contains("泵个数"))
            {
                pumpNumColumn = "泵个数 as PumpNum";
            }
            if (!missingColumns.Contains("供水顺序"))
            {
                supplyOrderColumn = "供水顺序 as [Order]";
            }
            if (!missingColumns.Contains("水箱个数"))
            {
                tankNumColumn = "水箱个数 as [TankNum]";
            }
            string column = pumpNumColumn + "," + supplyOrderColumn + "," + tankNumColumn;
            if (!string.IsNullOrWhiteSpace(searchDevice.deviceCode))
            {
                // The device code is inlined as a literal with single quotes doubled, e.g. O'1
                // becomes 'O''1'.
                sqlWhere = sqlWhere + " and t1.编码='" + searchDevice.deviceCode.Replace("'", "''") + "'";
            }
            // 供水方式 and 是否接管 are optional in the same way, but fall back to an empty string.
            if (await _dapperService.ExistColumn(DeviceData.AccountTableName, "供水方式"))
            {
                column += ",t1.供水方式 as WaterSupplyType";
            }
            else
            {
                column += ",'' as WaterSupplyType";
            }
            if (await _dapperService.ExistColumn(DeviceData.AccountTableName, "是否接管"))
            {
                column += ",t1.是否接管 as TakeOver";
            }
            else
            {
                column += ",'' as TakeOver";
            }

            // ColumnName joins the distinct indicator names, case-insensitively, with "],t4.[", so
            // names A and B become t4.[A],t4.[B]. With a parent name, parent short name P1 and
            // device short name Pump give P1_Pump; with no parent row, ISNULL turns the prefix
            // into ''. Only undeleted accounts with a matching SCADA_Station are returned, and
            // realtime data is left-joined.
            string sql = $@"select '{item.DeviceType}' as AName,ISNULL(t1.设备简称,t1.设备名称) 设备名称 {(isExist ? ", t1.顺序  OrderNum" : ", 0 OrderNum")},
                             t1.编码,t1.编码 as Code,t1.坐标位置 as Coordinate,t1.父设备编码 as PCode,t1.详细地址 as Position,
                             t4.采集时间 as PT,t1.画板名称 as Panel,t1.风貌图 as Picture,isnull(t4.是否在线,0) as isOnline,
                             isnull(t4.是否报警,0) as isAlarm,t1.采集编码 as Guid,
                            {(addParentName ? " isnull(p3.设备简称+'_','')+ " : "")} t1.设备简称 as SName,t3.Id as StaID,t3.AddrSchemeID as VersionID,
                             {(userId > 0 ? "case when t5.Id is null then 0 else 1 end " : "0")} as IsFocus,
                             {column},t4.[{ColumnName}] 
                             from {DeviceData.AccountTableName} t1 
                             {authSql}
                             inner join SCADA_Station t3 on t3.Code = t1.编码
                             {(addParentName ? "left join " + pDeviceData.AccountTableName + " p3 on t1.父设备编码 = p3.编码  and isnull(p3.是否删除,0)=0 " : "")}
                             left join {DeviceData.RealTimeTableName} t4 with(nolock) on t1.编码 = t4.设备编码
                             {(userId > 0 ? "left join SCADA_StationAttention t5 on t3.Id = t5.StationID and t5.UserId=" + userId : "")}
                             where 1=1 and isnull(t1.是否删除,0)=0" + statusSql + sqlWhere + deviceSqlWhere;
            // statusSql, sqlWhere and deviceSqlWhere follow the base condition in that order, so
            // each fragment must start with " and".
            return (sql, orderSql);
        }

        /// <summary>
        /// 字段名列表只含字母、数字、下划线、逗号、空格、点和方括号
        /// </summary>
        private static bool IsPlainSqlNameList(string value)
        {
            // An empty string passes because All is true over no characters; callers rule out
            // blank input before calling. CJK characters count as letters, so Chinese column names
            // pass.
            return value.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == ',' || ch == ' ' || ch == '.' || ch == '[' || ch == ']');
        }

        /// <summary>
        /// 状态查询sql
        /// </summary>
        private async Task<string> GetStatusSql(DeviceRealInfoSearch search, string priority)
        {
            // Builds a WHERE fragment for the requested status, using the same priority rule as
            // the status mapping in GetDeviceData.
            StringBuilder StatusSql = new StringBuilder();
            // A blank status, or a value other than the three cases, adds no status condition.
            if (!string.IsNullOrWhiteSpace(search.status))
            {
                switch (search.status)
                {
                    // 正常 means online or online unknown, not alarming, and with a collection time.
                    case "正常":
                        {
                            StatusSql.Append(" and (是否在线=1 or 是否在线 is null) and ISNULL(是否报警,0) != 1 and 采集时间 is not null");
                            break;

                        }
                    case "报警":
                        {
                            // Under offline priority an offline alarming device is shown as 离线, so
                            // this filter excludes offline and never-collected devices, matching
                            // the mapping.
                            if (priority == "离线")
                            {
                                StatusSql.Append(" and ISNULL(是否报警,0)=1 and (是否在线=1 or 是否在线 is null) and 采集时间 is not null");
                            }
                            else
                            {
                                StatusSql.Append(" and 是否报警=1");
                            }
                            break;

                        }
                    case "离线":
                        {
                            // Under offline priority any offline or never-collected device
                            // matches. Under alarm priority, offline devices that are alarming are
                            // left to the 报警 filter.
                            if (priority == "离线")
                            {
                                StatusSql.Append(" and (是否在线=0 or 采集时间 is null)");
                            }
                            else
                            {
                                StatusSql.Append(" and ((是否在线=0 and ISNULL(是否报警,0) != 1) or 采集时间 is null)");
                            }
                            break;

                        }
                }
            }
            // This refers to t5, which the main query joins only for a positive user id.
            if (search.isFocus && search.userAccess && search.userID > 0)
            {
                StatusSql.Append(" and t5.Id is not null");
            }
            return StatusSql.ToString();
        }
        private async Task<string> GetQuerySql(string queryFields, string queryInfo)
        {
            StringBuilder sqlWhere = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(queryInfo))
            {
                if (!string.IsNullOrWhiteSpace(queryFields) && IsPlainSqlNameList(queryFields))
                {
                    string[] arr = queryFields.Split(',');
                    sqlWhere.Append($" AND (t1.{arr[0]} LIKE @queryInfo");
                    for (int i = 1; i < arr.Length; i++)
                    {
                        sqlWhere.Append($" OR t1.{arr[i]} LIKE @queryInfo");
                    }
                    sqlWhere.Append(" )");
                }
                else
                {
                    sqlWhere.Append(" AND (t1.设备名称 LIKE @queryInfo OR t1.设备简称 LIKE @queryInfo OR t1.采集编码 LIKE @queryInfo)");
                }
            }
            return sqlWhere.ToString();
        }

        /// <summary>
        /// Resolves which indicators each requested device type shows. Named groups in normName are
        /// looked up in the monitoring config table, which yields comma-separated indicator names,
        /// and otherNorm adds names directly. Indicator rows come from the station and
        /// address-scheme tables. Types with names are limited to the matched indicators; types
        /// with nothing named keep every indicator found.
        /// </summary>
        private async Task<IEnumerable<DeviceIndicator>> GetDeviceConf(IEnumerable<DeviceNorm> norms)
        {
            List<DeviceIndicator> Data = new List<DeviceIndicator>();
            List<string> builder = new List<string>();
            //先取出单设备批量对应指标
            //默认批量设备指标  不包含固定参数
            foreach (DeviceNorm device in norms.Where(w => !string.IsNullOrWhiteSpace(w.normName)))
            {
                //校验指标参数
                foreach (var item in device.normName.Split(","))
                {
                    //指标（卡片，列表，大。消火栓Tip，报警值）指标转化
                    switch (item)
                    {
                        // Every comma-separated normName token must be one of these config column
                        // names; any other token throws, so only these names reach the select
                        // built below.
                        case "卡片指标":
                            {

                                break;
                            }
                        case "卡片重点指标":
                            {
                                break;
                            }
                        case "列表指标":
                            {
                                break;
                            }
                        case "表格指标":
                            {
                                break;
                            }
                        case "单指标Tip指标":
                            {
                                break;
                            }
                        case "大Tip指标":
                            {
                                break;
                            }
                        case "DMA累流指标":
                            {
                                break;
                            }
                        case "DMA瞬流指标":
                            {
                                break;
                            }
                        case "DMA压力指标":
                            {
                                break;
                            }
                        case "DMA正累流指标":
                            {
                                break;
                            }
                        case "DMA负累流指标":
                            {
                                break;
                            }
                        default:
                            {
                                // One unsupported token aborts the whole call.
                                throw new Exception("不支持normName参数值");
                            }
                    }
                }
                // Several tokens become a SQL string concatenation, e.g. "卡片指标,列表指标" becomes
                // 卡片指标+','+列表指标. The row's normName is then the two config values joined by a
                // comma.
                string normName = (device.normName.Split(",").Count() != 1 ? device.normName.Replace(",", "+','+") : device.normName) ?? "";
                // Only config rows with an empty 配置规则 are read; the device type is inlined with
                // single quotes doubled.
                builder.Add($"select {normName} as normName,设备类型 as DeviceType from 配置_设备监控模型配置表 where isnull(配置规则,'')='' and 设备类型='{device.deviceType?.Replace("'", "''")}'");
            }

            //固定指标
            var devices = await _businessService.GetDeviceTypeConfigList("");
            // Stays null when no norm named a group, so the name lookup below is skipped.
            IEnumerable<DeviceIndicator> indicators = null;


            if (builder.Any())
            {
                // UNION also drops duplicate rows across the per-type selects.
                var sql = string.Join(" union ", builder);
                indicators = await _dapperService.QueryAsync<DeviceIndicator>(sql);
            }


            List<DeviceIndicatorType> DeviceIndicators = new List<DeviceIndicatorType>();

            // Records the types whose indicator names were given; the final filter limits those
            // types to the indicators matched into Data.
            List<string> normTypes = new List<string>();

            //批量获取指标信息
            foreach (var device in norms)
            {

                // Collects the indicator names for this entry from the config lookup and from
                // otherNorm.
                List<string> normArr = new List<string>();
                //是否需要批量获取指标参数
                if (indicators != null)
                {
                    //获取合并指标
                    var IndicatorNames = indicators.FirstOrDefault(w => w.deviceType == device.deviceType && !string.IsNullOrWhiteSpace(w.normName) && w.normName != ",");
                    // Only the first usable config row for the type is taken. Outer commas are
                    // trimmed before splitting, e.g. ",A,B," gives A and B.
                    if (IndicatorNames != null)
                    {
                        normArr.AddRange(IndicatorNames.normName.Trim(',').Split(","));
                    }
                }
                //方式一：需要批量获取指标参数
                var norm = norms.Where(w => w.deviceType == device.deviceType && !string.IsNullOrWhiteSpace(w.otherNorm));
                // otherNorm comes from the first norm of this type that has one, not necessarily
                // the current entry.
                if (norm.Any())
                {
                    normArr.AddRange(norm.First().otherNorm.Split(","));
                }
                //获取当前设备指标信息列表
                string where = "";//设备
                string cWhere = "";//子设备
                // A device code narrows the main query to that station and the child union to
                // children of that parent station.
                if (!string.IsNullOrWhiteSpace(device.deviceCode))
                {
                    where += " and sta.Code=@deviceCode ";
                    cWhere += " and PSTA.Code=@deviceCode ";
                }
                // With names, only listed indicators or sensor types formatted 合并 are fetched, and
                // the type joins normTypes. Without names, every indicator of the type's stations
                // is fetched and kept.
                if (normArr.Any())
                {
                    where += " and(PAE.名称 in @IndicatorData or ST.Format = '合并')";
                    normTypes.Add(device.deviceType);
                }

                string addChildNorms = "";
                // When requested, and some configured type names this one as its parent,
                // indicators of child stations under this type's stations are added, carrying the
                // child type as DeviceType.
                if (device.getChild)
                {

                    //判断是否为集合设备
                    if (devices.Any(w => w.ParentDeviceType == device.deviceType))
                    {

                        addChildNorms = $@"union all
                                 select distinct config.设备类型 as DeviceType,PA.FVersion,PA.FName,PA.ID AddrSchemeId, PAE.ID as PAID,
                                 ST.ID as TypeID,PAE.名称 as IndicatorName,ST.DecimalPoint,ST.Name,ST.Format 
                                 from SCADA_Station STA 
                                 inner join 配置_物联设备类型配置表 config on STA.LedgerID = config.ID
                                 inner join SCADA_Station PSTA on STA.PID = PSTA.ID
                                 inner join PointAddress PA on STA.AddrSchemeID = PA.Id
                                 inner join PointAddressEntry PAE on PA.Id = PAE.版本ID
                                 inner join sys.columns c on object_id = OBJECT_ID(config.[实时数据表名]) and c.[name] = PAE.名称
                                 left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                                 where 1=1 and 父类型名称=@deviceType  {cWhere}";
                    }
                }
                // The sys.columns join keeps only indicators that exist as columns of the type's
                // realtime table, which GetDeviceData reads as t4.[name]. Indicators are found
                // through stations, so a type with no stations contributes nothing here.
                string sql2 = $@"select distinct config.设备类型 as DeviceType,PA.FVersion,PA.FName,PA.ID AddrSchemeId,PAE.ID as PAID,ST.ID as TypeID,
                                    PAE.名称 as IndicatorName,ST.DecimalPoint,ST.Name,ST.Format 
                                    from SCADA_Station STA 
                                    inner join 配置_物联设备类型配置表 config on STA.LedgerID = config.ID
                                    inner join PointAddress PA on STA.AddrSchemeID = PA.Id
                                    inner join PointAddressEntry PAE on PA.Id = PAE.版本ID
                                    inner join sys.columns c on object_id = OBJECT_ID(config.[实时数据表名]) and c.[name] = PAE.名称
                                    left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                                    where config.设备类型 = @deviceType {where}
                                    {addChildNorms}";
                //归类
                DeviceIndicators.AddRange(await _dapperService.QueryAsync<DeviceIndicatorType>(sql2, new { deviceCode = device.deviceCode, deviceType = device.deviceType, IndicatorData = normArr.ToArray() }));


                // Matches for each name are searched among all rows gathered so far for this type.
                // If any match is formatted 合并, every gathered row sharing the first match's
                // sensor type Name is added, whatever its device type.
                foreach (string name in normArr)
                {
                    var hasIndicators = DeviceIndicators.Where(w => w.IndicatorName == name && w.DeviceType == device.deviceType);
                    //方式一 为有，如果conf为无 按指标种类默认排序
                    if (hasIndicators.Any())
                    {
                        //是否有合并参数
                        if (hasIndicators.Any(w => w.Format == "合并"))
                        {
                            //合并处理
                            Data.AddRange(DeviceIndicators.Where(w => w.Name == hasIndicators.First().Name).Select(w => new DeviceIndicator
                            {
                                FVersion = w.FVersion,
                                FName = w.FName,
                                deviceType = w.DeviceType,
                                normName = w.IndicatorName,
                                PAID = w.PAID,
                                typeID = w.TypeID,
                                AddrSchemeId = w.AddrSchemeId
                            }));
                        }
                        else
                        {
                            // Otherwise exactly the matching rows are added; repeats in Data only
                            // feed the Any check in the final filter.
                            Data.AddRange(hasIndicators.Select(w => new DeviceIndicator
                            {
                                FVersion = w.FVersion,
                                FName = w.FName,
                                deviceType = w.DeviceType,
                                normName = w.IndicatorName,
                                PAID = w.PAID,
                                typeID = w.TypeID,
                                AddrSchemeId = w.AddrSchemeId
                            }));
                        }
                    }
                }
            }
            //方式二：直接返回全部指标
            var allNorms = norms.Where(w => string.IsNullOrWhiteSpace(w.normName) && string.IsNullOrWhiteSpace(w.otherNorm) && string.IsNullOrWhiteSpace(w.deviceCode));
            // Applies to norms with no names, no otherNorm and no device code. It adds every
            // active, undeleted, non-attribute indicator of their types, matched through the
            // address scheme name instead of stations.
            if (allNorms.Any())
            {
                string sql2 = @"SELECT distinct config.设备类型 as DeviceType,PA.FVersion,PA.FName,PA.ID AddrSchemeId,PAE.ID as PAID,ST.ID as TypeID,
                               PAE.名称 as IndicatorName,ST.DecimalPoint,ST.Name,ST.Format
                               FROM  PointAddress PA 
                               inner join 配置_物联设备类型配置表 config on PA.FName = config.地址方案名 
                               left join PointAddressEntry PAE on PA.ID = PAE.版本ID
                               inner join sys.columns c on object_id = OBJECT_ID(config.[实时数据表名]) and c.[name] = PAE.名称
                               left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                               where config.设备类型 in @DeviceType
                               and ISNULL(PA.FIsDelete,0)=0 and ISNULL(PAE.是否删除,0)=0 
                               and Isnull(是否属性点,0)=0 and PAE.是否激活=1";
                // Types are passed as one list for the IN clause. In the final filter, types
                // outside normTypes pass unchanged, including child-type rows unless that type was
                // named too. Grouping on all seven fields removes duplicates from overlapping
                // queries.
                DeviceIndicators.AddRange(await _dapperService.QueryAsync<DeviceIndicatorType>(sql2, new { DeviceType = allNorms.Select(x => x.deviceType) }));
            }
            //默认指标
            // A type whose indicators were named keeps only the indicators in Data.
            //方式三  按照默认种类返回指标
            return DeviceIndicators.Where(x => !normTypes.Contains(x.DeviceType) || Data.Any(d => d.deviceType == x.DeviceType && d.PAID == x.PAID)).GroupBy(x => new { x.FName, x.FVersion, x.DeviceType, x.IndicatorName, x.PAID, x.TypeID, x.AddrSchemeId }).Select(w => new DeviceIndicator
            {
                FVersion = w.Key.FVersion,
                FName = w.Key.FName,
                deviceType = w.Key.DeviceType,
                normName = w.Key.IndicatorName,
                PAID = w.Key.PAID,
                typeID = w.Key.TypeID,
                AddrSchemeId = w.Key.AddrSchemeId,

            });

        }
    }
}
