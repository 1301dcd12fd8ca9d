/*
 * Builds the remote-control views of monitored devices and reads and writes who may issue control
 * commands. It reads device-type configuration through IBusinessService and sends raw SQL through
 * IDapperService. DeviceControlList unions the configured ledger tables of parent and child device
 * types and keeps the parent codes that have a station with sensors. It then pages those codes and
 * folds a joined station, sensor and writable-point query into a parent-child tree of control
 * entries. GetControlList groups writable point entries by name with their IDs, GetControlRole
 * reads permission rows with user, group, device and point names, and SaveControlRole replaces a
 * user's or group's permission rows with a new set. Codes and user text placed inside quoted SQL
 * literals go through EscapeSql.
 */
using Gridify;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Holds no state apart from the two injected services; every method builds its SQL per call
    /// and keeps nothing between calls.
    /// </summary>
    public class IOTPlatformService : IIOTPlatformService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IDapperService _dapperService;
        private readonly IBusinessService _businessService;


        public IOTPlatformService(IDapperService dapperService, IBusinessService businessService)
        {
            _dapperService = dapperService;
            _businessService = businessService;
        }




        /// <summary>
        /// Returns one page of parent devices, each with its own writable control points and its
        /// child devices with theirs. The page is cut over distinct parent codes, so total counts
        /// parents, not rows or children. A pageIndex or pageSize of zero or less returns every
        /// qualifying parent in one list. An empty page comes back when the user has no permitted
        /// codes, when the name search matches nothing, or when no parent qualifies.
        /// </summary>
        public async Task<PagedList<DeviceControlInfo>> DeviceControlList(string accountTypes, string controlType, string queryWhere, int pageIndex, int pageSize, int userID, bool userAccess)
        {
            string sql = "";
            string sqlQuery = "";
            string sqlAccount = "";
            string cPermissionSql = "";
            string pPermissionSql = "";
            string controlTypeSql = "";

            List<DeviceControlInfo> result = new List<DeviceControlInfo>();
            List<string> pSqls = new List<string>();
            List<string> pAccountTables = new List<string>();
            List<string> cAccountTables = new List<string>();
            List<string> cSqls = new List<string>();
            List<string> psAccountList1 = new List<string>();
            IEnumerable<DeviceT> deviceTs = null;
            var deviceList = new Dictionary<string, List<string>>();
            int total = 0;

            // 获取该设备类型的数据记录的台账表名称
            var pAccounts = await _businessService.GetTopLevelDeviceConfigs(accountTypes);
            // These tables hold the top-level devices; their 编码 values are the parent codes that
            // the page and the tree are keyed on.
            pAccountTables.AddRange(pAccounts.Select(x => x.AccountTableName));

            // Ledger tables of the child device types whose parent type is one of accountTypes;
            // rows with a null or empty table name are skipped in SQL.
            sqlAccount = " select distinct 台账表名, 设备类型 from 配置_物联设备类型配置表 where (台账表名 is not null and 台账表名 != '') and 父类型名称 in @accountTypes";
            var dResult = await _dapperService.QueryAsync(sqlAccount, new { accountTypes = accountTypes.ToStringArray() });
            //该父设备类型的数据记录的台账表
            foreach (DataRow typeRow in dResult.Rows)
            {
                var accountTable = DBTool.ToString(typeRow["台账表名"]);
                cAccountTables.Add(accountTable);
            }

            // 设备类型过滤设备编码
            if (userID > 0 & userAccess)
            {
                var devices = await _businessService.GetPermissionCodes(userID, accountTypes);
                if (!devices.Any())
                {
                    return new PagedList<DeviceControlInfo>(result, pageIndex, pageSize, 0);
                }
                var codesFilter = $"'{string.Join("','", devices.Select(EscapeSql))}'";
                pPermissionSql = $" where k.编码 in ({codesFilter}) ";
            }
            // One SELECT per parent table, giving display name (short name when not blank, else
            // full name), code and parent code. With a search term the name must match
            // @queryWhere; without one it must simply be non-blank. Deleted rows and blank codes
            // are dropped in both branches.
            for (int i = 0; i < pAccountTables.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(queryWhere))
                {
                    pSqls.Add($" select CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,编码,父设备编码 from " +
                          $"{pAccountTables[i]}  where ISNULL(是否删除,0) != 1 and 设备名称 like @queryWhere and ISNULL(编码,'') != '' ");
                }
                else
                {
                    pSqls.Add($" select CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,编码,父设备编码 from {pAccountTables[i]}  where ISNULL(是否删除,0) != 1 " +
                                                                                 $" and ISNULL(设备名称,'') != '' and ISNULL(编码,'') != '' ");
                }
            }

            // UNION rather than UNION ALL, so identical rows from different tables collapse;
            // mainSql is empty when there are no parent tables.
            var mainSql = string.Join(" \n union \n", pSqls);
            var cFilterSql = " and k2.父设备编码 is not null and k2.父设备编码 != ''";

            // By default only rows whose point has a data source address survive the final query;
            // this filter is cleared later when paging is requested.
            var filterSql = " and res.数据源地址 is not null";
            // The controlType filter goes into the sensor subqueries that choose parent codes and
            // into the final WHERE, so only devices with a sensor on one of these point IDs are
            // listed.
            if (!string.IsNullOrWhiteSpace(controlType))
            {
                sqlQuery += $" and res.PointAddressID in @controlType ";
                controlTypeSql = $" and PointAddressID in @controlType ";
            }
            // 检索父设备
            if (userID > 0 & userAccess || !string.IsNullOrWhiteSpace(queryWhere))
            {
                deviceTs = string.IsNullOrWhiteSpace(mainSql) ? Enumerable.Empty<DeviceT>() : await _dapperService.QueryAsync<DeviceT>($"select DISTINCT 设备名称,编码 from ({mainSql}) k {pPermissionSql}", new { queryWhere = "%" + queryWhere + "%" });
                if (!deviceTs.Any())
                {
                    return new PagedList<DeviceControlInfo>(result, pageIndex, pageSize, 0);
                }
                cPermissionSql = $" and 父设备编码 in ('{string.Join("','", deviceTs.Select(x => EscapeSql(x.编码)))}')";
            }
            // queryWhere is wrapped for LIKE, e.g. "pump" becomes "%pump%"; this one object feeds
            // both parameterised queries below.
            var param = new { queryWhere = "%" + queryWhere + "%", controlType = controlType.ToStringArray() };

            var cQuery = new StringBuilder();
            // Child tables are joined with " union " between them; the last entry gets none so the
            // text does not end in a dangling UNION.
            for (int i = 0; i < cAccountTables.Count; i++)
            {
                if (i == cAccountTables.Count - 1)
                {
                    cQuery.Append($" select 编码,是否删除,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 from {cAccountTables[i]} where ISNULL(是否删除,0) != 1 ");
                }
                else
                {
                    cQuery.Append($" select 编码,是否删除,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 from {cAccountTables[i]} where ISNULL(是否删除,0) != 1 union ");
                }
            }
            var cMainSql = cQuery.ToString();
            // With neither parent nor child tables there is nothing to query, so an exception
            // names the requested types.
            if (string.IsNullOrWhiteSpace(mainSql) && string.IsNullOrWhiteSpace(cMainSql))
            {
                throw new Exception($"未获取到设备类型或父设备类型为:{accountTypes}的台账信息");
            }

            // Collects the distinct parent codes to page over. These are parents that have a
            // non-deleted station with the same CODE and at least one non-deleted sensor, unioned
            // with the parent codes of children that pass the same station and sensor test.
            // pPermissionSql starts with WHERE and so lands after the joins, while cPermissionSql
            // begins with AND and extends the child WHERE.
            var querySql = new StringBuilder();
            querySql.Append("select DISTINCT 编码 from (");

            var f1 = "";
            if (!string.IsNullOrWhiteSpace(mainSql))
            {
                querySql.Append($"select DISTINCT k.编码 from ({mainSql}) k \r\n                                    inner join(select ID, CODE from SCADA_Station where ISNULL(是否删除,0) != 1 ) sta on sta.CODE = k.编码\r\n                                    inner join(select StationID from SCADA_Sensor where ISNULL(是否删除,0) != 1\r\n                                    {controlTypeSql})sen on sen.StationID = sta.ID  {pPermissionSql}");
                f1 = " union ";
            }
            // The UNION keyword is needed only when both halves are present.
            if (!string.IsNullOrWhiteSpace(mainSql) && !string.IsNullOrWhiteSpace(cMainSql))
            {
                querySql.Append(f1);
            }

            if (!string.IsNullOrWhiteSpace(cMainSql))
            {
                querySql.Append($" select DISTINCT k2.父设备编码 as 编码 from ( {cMainSql} ) k2 \r\n                                     inner join(select ID, CODE from SCADA_Station where ISNULL(是否删除,0) != 1 ) sta on sta.CODE = k2.编码\r\n                                     inner join(select StationID from SCADA_Sensor where ISNULL(是否删除,0) != 1 {controlTypeSql} )sen on sen.StationID = sta.ID\r\n                                     where ISNULL(k2.是否删除,0) != 1 and k2.设备名称 is not null and k2.设备名称 != '' {cFilterSql} {cPermissionSql}");
            }

            querySql.Append(" )t ");
            var pCodes = await _dapperService.QueryAsync<string>(querySql.ToString(), param);
            if (!pCodes.Any())
            {
                return new PagedList<DeviceControlInfo>(result, pageIndex, pageSize, 0);
            }
            // total is taken before slicing, so the caller gets the full parent count.
            total = pCodes.Count();

            // Codes are sorted with the default string comparison and sliced; e.g. pageIndex 3 and
            // pageSize 10 skip 20 and take codes 21 to 30. Paged calls also clear filterSql, so
            // rows without a data source address, including devices without sensors, stay in the
            // result.
            if (pageIndex > 0 && pageSize > 0)
            {
                pCodes = pCodes.OrderBy(x => x).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                filterSql = "";
            }
            // Without the earlier permission or search step, parent names are loaded now, and only
            // for the codes in pCodes.
            if (deviceTs == null)
            {
                var k = new List<string>();
                for (int i = 0; i < pAccountTables.Count; i++)
                {
                    k.Add($" select CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,编码 from {pAccountTables[i]} where ISNULL(是否删除,0) != 1 ");
                }
                deviceTs = k.Count == 0 ? Enumerable.Empty<DeviceT>() : await _dapperService.QueryAsync<DeviceT>($"select * from ({string.Join(" \n union \n", k)}) k where k.编码 in ('{string.Join("','", pCodes.Select(EscapeSql))}')");
            }

            // Children of the selected parents, one bracketed SELECT per child table; the block is
            // prefixed with "union" only when the parent SELECT comes before it.
            for (int i = 0; i < cAccountTables.Count; i++)
            {
                cSqls.Add($" (select CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称, 编码,父设备编码 from {cAccountTables[i]} where ISNULL(是否删除,0) != 1\r\n                                    and 父设备编码 in ('{string.Join("','", pCodes.Select(EscapeSql))}')) ");
            }
            var cMainSql2 = string.Join(" \n union \n", cSqls);
            if (!string.IsNullOrWhiteSpace(cMainSql2) && !string.IsNullOrWhiteSpace(mainSql))
            {
                cMainSql2 = "union  " + cMainSql2 + " ";
            }
            var pAccountSql = string.IsNullOrWhiteSpace(mainSql) ? "" : $"select * from ( {mainSql}) k where k.编码 in ('{string.Join("','", pCodes.Select(EscapeSql))}')";
            // Combines the selected parents and their children, then left-joins station by code,
            // sensors by station, and point entries that are writable (是否写入 = 1). The left joins
            // keep devices without sensors, so each device yields one row per sensor or one row of
            // nulls; the outer WHERE then applies filterSql and the controlType filter. Sorting by
            // 编码 orders rows, not families, so the loop below looks parents up instead of relying
            // on adjacent rows.
            var t1 = $@"select * from (
                        select 
	                        account.设备名称, account.编码, account.父设备编码,
	                        sen.PointAddressID, sen.Name SenName,
	                        point.数据源地址, point.是否写入 
	                        from 
	                        (
	                          {pAccountSql} {cMainSql2} 
	                        ) account 
	                        left join  (select * from SCADA_Station where ISNULL(是否删除,0) != 1) sta on sta.CODE = account.编码
                            left join (select * from SCADA_Sensor where ISNULL(是否删除,0) != 1) sen on sen.StationID = sta.ID 
	                        left join (select * from PointAddressEntry where (是否删除 is null or 是否删除 != 1) and 是否写入 = 1 ) point on point.ID = sen.PointAddressID
	                    ) res where (res.设备名称 is not null " + filterSql + @" " + sqlQuery + @")  ORDER BY 编码 asc";


            var db = await _dapperService.QueryAsync(t1, param);

            DataTable dt = db;

    // Folds rows into the tree. do1 marks a row whose point has a data source address; only such
    // rows add a control entry, while the others still create the device node. A parent node may
    // first be created by one of its children, with its name taken from deviceTs, and gain its own
    // controls later when its own row arrives.
    for (var i = 0; i < dt.Rows.Count; i++)
            {
                bool do1 = !string.IsNullOrEmpty(DBTool.ToString(dt.Rows[i]["数据源地址"]));
                // Parent display name looked up by the row's parent code; null for top-level rows
                // and for codes absent from deviceTs.
                var parentDevice = deviceTs.FirstOrDefault(x => x.编码 == DBTool.ToString(dt.Rows[i]["父设备编码"]))?.设备名称;

                // Child row: the parent node is found or created in result, and the child is found
                // or created under it by code.
                if (!string.IsNullOrWhiteSpace(DBTool.ToString(dt.Rows[i]["父设备编码"])))
                {
                    var pD = result.Find(item => item.Code == DBTool.ToString(dt.Rows[i]["父设备编码"]));
                    if (pD == null)
                    {
                        pD = new DeviceControlInfo();
                        var cD = new DeviceControlInfo();
                        pD.EquipmentName = parentDevice;
                        pD.Code = DBTool.ToString(dt.Rows[i]["父设备编码"]);
                        // The parent name is appended to the child name unless the two are equal,
                        // e.g. child "Pump 1" under "Station A" shows as "Pump 1-Station A".
                        cD.EquipmentName = DBTool.ToString(dt.Rows[i]["设备名称"]) == pD.EquipmentName ? DBTool.ToString(dt.Rows[i]["设备名称"]) : DBTool.ToString(dt.Rows[i]["设备名称"]) + "-" + pD.EquipmentName;
                        cD.Code = DBTool.ToString(dt.Rows[i]["编码"]);
                        if (do1)
                        {
                            cD.ControlList.Add(new ControlList()
                            {
                                PointAddressID = DBTool.ToString(dt.Rows[i]["PointAddressID"]),
                                Name = DBTool.ToString(dt.Rows[i]["SenName"]),
                            });
                        }

                        pD.ChildList.Add(cD);
                        result.Add(pD);
                    }
                    else
                    {
                        // A later row for an existing child only appends a control entry, so a
                        // child with three writable sensors ends up with three entries.
                        var cD = pD.ChildList.Find(item => item.Code == DBTool.ToString(dt.Rows[i]["编码"]));
                        if (cD == null)
                        {
                            cD = new DeviceControlInfo();
                            cD.EquipmentName = DBTool.ToString(dt.Rows[i]["设备名称"]) == parentDevice ? DBTool.ToString(dt.Rows[i]["设备名称"]) : DBTool.ToString(dt.Rows[i]["设备名称"]) + "-" + parentDevice;
                            cD.Code = DBTool.ToString(dt.Rows[i]["编码"]);
                            if (do1)
                            {
                                cD.ControlList.Add(new ControlList()
                                {
                                    PointAddressID = DBTool.ToString(dt.Rows[i]["PointAddressID"]),
                                    Name = DBTool.ToString(dt.Rows[i]["SenName"]),
                                });
                            }

                            pD.ChildList.Add(cD);
                        }
                        else if (do1)
                        {
                            cD.ControlList.Add(new ControlList()
                            {
                                PointAddressID = DBTool.ToString(dt.Rows[i]["PointAddressID"]),
                                Name = DBTool.ToString(dt.Rows[i]["SenName"]),
                            });
                        }
                    }
                }
                else
                {
                    // Top-level row: the device becomes a root node keyed by its own code, or
                    // gains another control entry if it is already present.
                    var pD = result.Find(item => item.Code == DBTool.ToString(dt.Rows[i]["编码"]));
                    if (pD == null)
                    {
                        pD = new DeviceControlInfo();
                        pD.EquipmentName = DBTool.ToString(dt.Rows[i]["设备名称"]);
                        pD.Code = DBTool.ToString(dt.Rows[i]["编码"]);
                        if (do1)
                        {
                            pD.ControlList.Add(new ControlList()
                            {
                                PointAddressID = DBTool.ToString(dt.Rows[i]["PointAddressID"]),
                                Name = DBTool.ToString(dt.Rows[i]["SenName"]),
                            });
                        }
                        result.Add(pD);
                    }
                    else if (do1)
                    {
                        pD.ControlList.Add(new ControlList()
                        {
                            PointAddressID = DBTool.ToString(dt.Rows[i]["PointAddressID"]),
                            Name = DBTool.ToString(dt.Rows[i]["SenName"]),
                        });
                    }
                }
            }
            // pageIndex and pageSize are passed back as given, with total as the parent count
            // computed before slicing.
            return new PagedList<DeviceControlInfo>(result, pageIndex, pageSize, total);
        }

        /// <summary>
        /// Lists writable point names, each with a comma-separated list of IDs and their count. A
        /// non-empty typeName is split on commas into the name filter; otherwise every name is
        /// returned.
        /// </summary>
        public async Task<List<TypeInfo>> GetControlList(string typeName)
        {
            var list = new List<TypeInfo>();
            string where = "";
            object param = new { };
            if (!string.IsNullOrEmpty(typeName))
            {
                where = " AND [名称] in @types";
                param = new { types = typeName.Split(',') };
            }
            // STUFF removes the leading comma from the FOR XML PATH concatenation, e.g. IDs 3, 7
            // and 9 give ",3,7,9" and then "3,7,9". The correlated subquery matches on name alone,
            // so it lists every entry that shares the name.
            var query = $@"select [名称] name, [IDs]=stuff((select ','+ CONVERT(VARCHAR(20), ID) from [dbo].[PointAddressEntry] t where [名称] = [dbo].[PointAddressEntry].[名称] for xml path('')), 1, 1, '') 
                from [dbo].[PointAddressEntry] 
                WHERE [是否写入] = 1 AND [名称] IS NOT NULL {where}
                GROUP BY [名称]";
            var dtos = await _dapperService.QueryAsync<TypeInfoDto>(query, param);
            foreach (var item in dtos)
            {
                var info = new TypeInfo();
                info.typeName = item.name;
                info.values = item.IDs;
                // mNum counts the comma-separated parts, 3 in the example above.
                info.mNum = item.IDs.Split(',').Length;
                list.Add(info);
            }
            return list;
        }

        /// <summary>
        /// Reads remote-control permission rows with user, group, device and point names. UserID
        /// takes precedence over RoleID when both are set; with neither, every row except the 设备通用
        /// entry is returned.
        /// </summary>
        public async Task<List<ControllerRole>> GetControlRole(int? UserID, int? RoleID)
        {
            var result = new List<ControllerRole>();
            var param = new { UserID, RoleID };
            var where = "";
            if (UserID.HasValue)
            {
                where = " AND 控制人员 = @UserID";
            }
            else if (RoleID.HasValue)
            {
                where = " AND 控制角色 = @RoleID";
            }

            // Every configured device type's ledger table feeds the device-name lookup; a null
            // list aborts with an exception.
            var list = await _businessService.GetDeviceTypeConfigList();
            if (list == null)
            {
                throw new Exception("请输入正确的DeviceType!");
            }

            var sqls = new List<string>();
            foreach (var item in list)
            {
                // This query keeps only rows whose 是否删除 is exactly 0, so rows where it is NULL are
                // not matched, unlike the ISNULL checks in DeviceControlList.
                sqls.Add($"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM { item.AccountTableName }  WHERE 是否删除=0");
            }
            // The device union is joined twice, once for the device and once for its parent, to
            // form "parent_device". When there is no parent, the NULL parent name makes the prefix
            // an empty string under SQL Server's default NULL concatenation. The sensor join needs
            // a station whose Code equals the device code and a point address equal to the control
            // point.
            var query = $@"SELECT ISNULL(pSta.设备名称 + '_', '') + sta.设备名称 as 设备名称, sen.Name, t.*, u.[名称] 用户名称, u.工号, r.[机构ID], r.[名称] 机构名称, r.visible 
                FROM [dbo].[SCADA_远程控制_控制权限配置表] t
                LEFT JOIN FLOW_USERS u ON u.[用户ID] = t.[控制人员]
                LEFT JOIN FLOW_GROUPS r ON r.[机构ID] = t.[控制角色]
                LEFT JOIN ({string.Join(" UNION ", sqls)}) sta on sta.编码 = t.设备编码
                LEFT JOIN ({string.Join(" UNION ", sqls)}) pSta on sta.父设备编码 = pSta.编码			
				LEFT JOIN (SELECT StationID,Name,PointAddressID FROM SCADA_Sensor WHERE ISNULL(是否删除,0) != 1) sen on t.控制点位 = sen.PointAddressID and sen.StationID in (SELECT ID FROM SCADA_Station WHERE Code = t.设备编码)
                WHERE t.设备编码 != '设备通用' {where}";
            var dtos = await _dapperService.QueryAsync<ControllerRoleDto>(query, param);
            foreach (var item in dtos)
            {
                var row = new ControllerRole();
                row.Code = item.编码;
                row.UserID = item.控制人员;
                row.UserName = item.用户名称;
                row.LoginName = item.工号;
                row.GroupID = item.控制角色;
                row.GroupName = item.机构名称;
                row.Client = item.visible;
                row.CreatPeople = item.创建人;
                row.CreatTime = item.创建时间.ToString("yyyy-MM-dd HH:mm:ss");
                row.StaCode = item.设备编码;
                row.StaName = item.设备名称;
                row.PointName = item.Name;
                // The control point is converted to int, and each flag becomes true only when its
                // text is exactly "1".
                row.PointAddress = Convert.ToInt32(item.控制点位);
                var tempHasCheck = item.开启身份验证.ToString();
                var tempInUse = item.是否启用.ToString();
                row.HasLoginValidate = tempHasCheck == "1";
                row.InUse = tempInUse == "1";
                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Replaces the permission set of one group or user by sending a DELETE of its existing
        /// rows and one multi-row INSERT as a single batch. With UserID set, the user's rows are
        /// deleted even if GroupID is also set, because that assignment comes second. An empty
        /// Roles list sends only the DELETE, which clears the set.
        /// </summary>
        public async Task SaveControlRole(string option, ControllerConf conf)
        {
            string delSql = "";
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (conf.GroupID.HasValue)
            {
                delSql = "DELETE FROM [dbo].[SCADA_远程控制_控制权限配置表] WHERE [控制角色] = @GroupID;";
            }
            if (conf.UserID.HasValue)
            {
                delSql = "DELETE FROM [dbo].[SCADA_远程控制_控制权限配置表] WHERE [控制人员] = @UserID;";
            }
            string intSql = "";
            List<string> values = new List<string>();
            foreach (var item in conf.Roles)
            {
                // Row code built from owner and point, e.g. GroupID 5, StaCode "ST01" and
                // PointAddress 12 give "CZ_ROLE__G_5_ST01_12"; the group form is used whenever
                // GroupID has a value.
                var cId = "CZ_ROLE__" + (conf.GroupID.HasValue ? "G_" + conf.GroupID.Value.ToString() : "U_" + conf.UserID.ToString()) + "_" + item.StaCode + "_" + item.PointAddress.ToString();
                var GroupID = conf.GroupID.HasValue ? string.Format("'{0}'", conf.GroupID.Value) : "NULL";
                var UserID = conf.UserID.HasValue ? string.Format("'{0}'", conf.UserID.Value) : "NULL";
                // The creator falls back from the role item to conf, then to NULL. The creation
                // time keeps the item's value only when it parses as a date, otherwise it uses
                // now.
                var createPeople = !string.IsNullOrEmpty(item.CreatPeople) ? "'" + EscapeSql(item.CreatPeople) + "'" : !string.IsNullOrEmpty(conf.CreatPeople) ? "'" + EscapeSql(conf.CreatPeople) + "'" : "NULL";
                var createTime = !string.IsNullOrEmpty(item.CreatTime) && DateTime.TryParse(item.CreatTime, out _) ? "'" + EscapeSql(item.CreatTime) + "'" : "'" + now + "'";
                // The control password column is always written as an empty string, and the
                // modified time is always now.
                values.Add(string.Format("('{0}', '{1}', '{2}', '{3}', {4}, {5}, '', {6}, {7}, {8}, {9}, '{10}', '{11}')", EscapeSql(cId), EscapeSql(conf.Mark), EscapeSql(item.StaCode), item.PointAddress, UserID, GroupID, item.HasLoginValidate ? "1" : "0", item.InUse ? "1" : "0", createPeople, createTime, EscapeSql(conf.EditPeople), now));
            }
            if (values.Count > 0)
            {
                intSql = $@"INSERT INTO [dbo].[SCADA_远程控制_控制权限配置表] ([编码],[权限说明],[设备编码],[控制点位],[控制人员],[控制角色],[控制口令],[开启身份验证],[是否启用],[创建人],[创建时间],[修改人],[修改时间]) 
                            select t.[编码],t.[权限说明],t.[设备编码],t.[控制点位],t.[控制人员],t.[控制角色],t.[控制口令],t.[开启身份验证],t.[是否启用],t.[创建人],t.[创建时间],t.[修改人],t.[修改时间] 
                            from (VALUES {string.Join(",", values)}) as t([编码],[权限说明],[设备编码],[控制点位],[控制人员],[控制角色],[控制口令],[开启身份验证],[是否启用],[创建人],[创建时间],[修改人],[修改时间])";
            }
            var sql = delSql + intSql;
            // GroupID and UserID are the only parameters and serve the DELETE; the INSERT values
            // are already inlined.
            await _dapperService.ExecuteAsync(sql, new { GroupID = conf.GroupID, UserID = conf.UserID });
        }

        /// <summary>
        /// Doubles single quotes so text can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b. Null stays null, which string interpolation and formatting then write as an empty
        /// string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

    }
}
