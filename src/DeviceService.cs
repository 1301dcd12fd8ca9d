/*
 * Serves two device list queries built from raw SQL. DeviceTree takes each device type's
 * configuration and writes one select per type over its account table, joined to the parent table
 * and scada_station. It unions the requested types, then searches, permission-filters, counts and
 * pages them, appends any other types unpaged, and groups the rows into one node per type.
 * DeviceRealInfo builds name, ID, code and status filters, splits requested types into those whose
 * parent type is also requested and the rest, counts and pages device codes, picks an alarm join
 * from the configured alarm version, and hands all of it to the parent and child loaders.
 * Configuration values and permission SQL come from the business service, and all SQL runs through
 * the Dapper service.
 */
using Gridify;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// Runs the raw SQL built below: column existence checks, counts, page wrapping and row
        /// queries.
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// Supplies device type configs, system configuration values and the permission SQL that is
        /// spliced into IN clauses.
        /// </summary>
        private readonly IBusinessService _businessService;
        private readonly IMemoryCache _cache;
        private readonly IDeviceManageService _deviceManageService;
        private readonly ISqlSugarRepository<UserMenuEntity> _userMenu;
        private readonly ISqlSugarRepository<DeviceAttentionEntity> _attention;
        private readonly ISqlSugarRepository<ControlPermissionConfig> _controlConfig;
        public DeviceService(IBusinessService businessService, IDapperService dapperService, IMemoryCache cache, IDeviceManageService deviceManageService,
            ISqlSugarRepository<UserMenuEntity> userMenu, ISqlSugarRepository<DeviceAttentionEntity> attention, ISqlSugarRepository<ControlPermissionConfig> controlConfig)
        {
            _businessService = businessService;
            _dapperService = dapperService;
            // Only the cache argument is null-checked; the other dependencies are assigned as
            // given.
            _cache = cache ?? throw new ArgumentNullException(nameof(_cache));
            _userMenu = userMenu;
            _attention = attention;
            _controlConfig = controlConfig;
            _deviceManageService = deviceManageService;
        }
        /// <summary>
        ///  台账界面
        /// </summary>
        /// <returns></returns>
        public async Task<List<IotDeviceTypeConfig>> GetDeviceTypeConfigList()
        {
            return await _businessService.GetDeviceTypeConfigList();
        }

        public async Task<string> GetPriority()
        {
            // DeviceRealInfo passes this value to BuildSql, where the value 离线 changes how the 报警
            // and 离线 status filters are written.
            return await _businessService.GetSysConfigurateValue("设备状态优先级");
        }

        public async Task<string> GetSiteCode()
        {
            return await _businessService.GetSysConfigurateValue("SiteCode");
        }
        //预加载
        public async void CommonCache()
        {
            // Both lookups are awaited in order and their results are dropped; the method returns
            // void, so callers get no task to await.
            await _businessService.GetSysConfigurateValue("报警版本");
            await _businessService.GetIotPlatformUrl();
        }

        public async void DeviceType(string deviceType)
        {
            // Runs the three per-type config lookups for deviceType one after another and discards
            // their results; like CommonCache it returns void, so the caller cannot await it.
            await _businessService.GetParentAndSelfDeviceTypeConfig(deviceType);
            await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);
            await _businessService.GetSelfDeviceTypeConfig(deviceType);
        }

        /// <summary>
        /// Builds a paged device list grouped into one node per device type. Requested types are
        /// unioned, filtered, counted and paged, while other types are appended afterwards without
        /// filters or paging. With GetChild, those other rows are attached as children of top-level
        /// devices.
        /// </summary>
        public async Task<PagedList<DeviceTreeModel>> DeviceTree(Q_DeviceTree query)
        {
            List<DeviceTreeModel> response = new List<DeviceTreeModel>();
            List<string> extraSortFields = new List<string>();
            string sql = "";
            //子设备有父设备列表的拼接sql串
            List<string> psqls = new List<string>();
            //子设备没有父设备列表的拼接sql串
            List<string> csqls = new List<string>();
            // Every comma-separated item must be a single word, optionally followed by asc or
            // desc; "录入时间 desc,编码" passes. If any item fails, such as "len(编码)", the whole sort
            // string is cleared and default ordering applies.
            if (!string.IsNullOrEmpty(query.SortFields) && !query.SortFields.Split(',').All(IsSortFieldItem))
            {
                query.SortFields = "";
            }
            //排序处理
            if (!string.IsNullOrEmpty(query.SortFields))
            {
                // These are the columns every branch select already returns. Sort fields outside
                // this list are kept in extraSortFields and selected as extra rd. columns so the
                // outer ORDER BY can reach them.
                var fixedColumns = ("设备类型,父设备类型,分组名称,台账表名,mlevel,设备名称,设备简称,采集编码,编码,父设备编码,坐标位置,录入时间,设备分类,GUID,stationID, PointAddressID").Split(',');
                // Example: "录入时间 desc,顺序 asc,厂家" becomes ["录入时间","顺序","厂家"]. 录入时间 is then removed
                // as fixed, leaving orderStr ",顺序,厂家", which each branch renders as
                // ",rd.顺序,rd.厂家".
                extraSortFields = query.SortFields.Split(',').Select(s => s.Replace("asc", "", StringComparison.OrdinalIgnoreCase)
                                .Replace("desc", "", StringComparison.OrdinalIgnoreCase).Trim()).ToList();
                // Walks backwards so that RemoveAt does not shift the next unvisited item.
                for (var i = extraSortFields.Count - 1; i >= 0; i--)
                {
                    if (fixedColumns.Contains(extraSortFields[i]))
                    {
                        extraSortFields.RemoveAt(i);
                    }
                }
            }
            var orderStr = "";
            if (extraSortFields.Count > 0)
            {
                orderStr = "," + string.Join(",", extraSortFields);
            }

            var missingColumns = "";

            List<IotDeviceTypeConfig> configs = await _businessService.GetParentAndSelfDeviceTypeConfig(query.DeviceTypes);
            //判断查询的设备类型是否没有父类型，如果是，表示是顶级
            bool isOnlyChild = !configs.Any(x => string.IsNullOrWhiteSpace(x.ParentDeviceType));
            if (!query.GetChild)
            {
                // Without GetChild, only configs whose DeviceType is one of the requested types
                // are kept; with GetChild, configs for other types stay in the loop.
                configs = configs.Where(x => query.DeviceTypes.Split(',').Contains(x.DeviceType)).ToList();
            }
            //获取所有的台账类型
            List<IotDeviceTypeConfig> allList = await GetDeviceTypeConfigList();
            string[] deviceTypes = query.DeviceTypes.Split(',');
            //获取设置台账顺序顺序
            var deviceSorts = GetDeviceSortResult(deviceTypes);
            var childSort = deviceTypes.Length + 1;
            foreach (var conf in configs)
            {
                // The returned text lists the absent names and is tested with Contains. An absent
                // 采集编码 or 顺序 becomes the literal '' or 0 under the same alias, so every unioned
                // select keeps the same column count and order.
                missingColumns = await _dapperService.ExistColumns(conf.AccountTableName, "采集编码,顺序", true);
                string collectColumnName = "";
                //是否排序台账中存在采集编码，顺序，如果存在就不用赋值
                if (!orderStr.Contains("采集编码"))
                {
                    collectColumnName = !missingColumns.Contains("采集编码") ? ",rd.采集编码" : ",'' 采集编码";
                }
                if (!orderStr.Contains("顺序"))
                {
                    collectColumnName += !missingColumns.Contains("顺序") ? ",rd.顺序" : ",0 顺序";
                }

                var queryAppend = new StringBuilder();
                // Appends filters only for columns this table has; the text refers to
                // @CustomerName, @Factory and @Lift, which are bound later from queryParam.
                await GetQuerySql(query, conf, queryAppend);
                int mlevel = deviceSorts.ContainsKey(conf.DeviceType) ? deviceSorts[conf.DeviceType] : childSort;
                // Null when the parent type has no entry in the full config list; the branches
                // below that check it emit '' for the parent name columns instead of joining.
                var parentConf = allList.Find(x => x.DeviceType == conf.ParentDeviceType);
                if (isOnlyChild)
                {
                    // The right join keeps every row of this type's table and pulls parent names
                    // by matching 父设备编码 to the parent's 编码; rows flagged through 是否删除 are
                    // excluded.
                    psqls.Add($@" select '{conf.DeviceType}' as 设备类型,'' as 父设备类型,'{conf.GroupName}' as 分组名称,'{conf.AccountTableName}' as 台账表名, {mlevel} as mlevel,  
					    rd.设备名称,rd.设备简称, fl.设备名称 父设备名称,fl.设备简称 父设备简称{collectColumnName},rd.编码,rd.父设备编码,rd.坐标位置,rd.录入时间,rd.设备分类,sta.GUID,sta.ID stationID, AddrSchemeID PointAddressID
					    {orderStr.Replace(",", ",rd.")}     
					    from {parentConf.AccountTableName} fl  
					    right join {conf.AccountTableName} rd  on fl.编码=rd.父设备编码   
					   left join scada_station sta on rd.编码=sta.CODE  where {SqlFunctionHelper.ISNULL("rd.是否删除", "0")}=0 {queryAppend}");
                }
                else
                {
                    //存在父设备类型
                    if (query.DeviceTypes.Contains(conf.DeviceType))
                    {
                        // With a parent config, a left join adds the parent names; without one, ''
                        // literals keep the column layout.
                        if (parentConf != null)
                        {
                            psqls.Add($@"select '{conf.DeviceType}' as 设备类型,'{conf.ParentDeviceType}' as 父设备类型,'{conf.GroupName}' as 分组名称,'{conf.AccountTableName}' as 台账表名, {mlevel} as mlevel, 
					    rd.设备名称,rd.设备简称, fl.设备名称 父设备名称,fl.设备简称 父设备简称{collectColumnName}, rd.编码,rd.父设备编码,rd.坐标位置,rd.录入时间,rd.设备分类,sta.GUID,sta.ID stationID, AddrSchemeID PointAddressID 
					    {orderStr.Replace(",", ",rd.")}                               
					    from {conf.AccountTableName}  rd 
                        left join {parentConf.AccountTableName} fl  on fl.编码=rd.父设备编码 
					   left  join scada_station sta on rd.编码=sta.CODE  where {SqlFunctionHelper.ISNULL("rd.是否删除", "0")}=0 {queryAppend}");
                        }
                        else
                        {
                            psqls.Add($@"select '{conf.DeviceType}' as 设备类型,'{conf.ParentDeviceType}' as 父设备类型,'{conf.GroupName}' as 分组名称,'{conf.AccountTableName}' as 台账表名, {mlevel} as mlevel, 
					    rd.设备名称,rd.设备简称, '' 父设备名称,'' 父设备简称{collectColumnName}, rd.编码,rd.父设备编码,rd.坐标位置,rd.录入时间,rd.设备分类,sta.GUID,sta.ID stationID, AddrSchemeID PointAddressID 
					    {orderStr.Replace(",", ",rd.")}                               
					    from {conf.AccountTableName}  rd 
					   left  join scada_station sta on rd.编码=sta.CODE  where {SqlFunctionHelper.ISNULL("rd.是否删除", "0")}=0 {queryAppend}");
                        }
                    }
                    else
                    {
                        //存在父设备类型
                        if (parentConf != null)
                        {
                            // Unlike the psqls selects, these carry no queryAppend filters and are
                            // unioned in after paging.
                            csqls.Add($@"select '{conf.DeviceType}' as 设备类型,'{conf.ParentDeviceType}' as 父设备类型,'{conf.GroupName}' as 分组名称,'{conf.AccountTableName}' as 台账表名, {mlevel} as mlevel, 
					    rd.设备名称,rd.设备简称, fl.设备名称 父设备名称,fl.设备简称 父设备简称{collectColumnName}, rd.编码,rd.父设备编码,rd.坐标位置,rd.录入时间,rd.设备分类,sta.GUID,sta.ID stationID, AddrSchemeID PointAddressID 
					    {orderStr.Replace(",", ",rd.")}
					    from {conf.AccountTableName}  rd 
                        left join {parentConf.AccountTableName} fl  on fl.编码=rd.父设备编码 
					   left  join scada_station sta on rd.编码=sta.CODE  where {SqlFunctionHelper.ISNULL("rd.是否删除", "0")}=0 ");
                        }
                        else
                        {
                            csqls.Add($@"select '{conf.DeviceType}' as 设备类型,'{conf.ParentDeviceType}' as 父设备类型,'{conf.GroupName}' as 分组名称,'{conf.AccountTableName}' as 台账表名, {mlevel} as mlevel, 
					    rd.设备名称,rd.设备简称, '' 父设备名称,'' 父设备简称{collectColumnName}, rd.编码,rd.父设备编码,rd.坐标位置,rd.录入时间,rd.设备分类,sta.GUID,sta.ID stationID, AddrSchemeID PointAddressID 
					    {orderStr.Replace(",", ",rd.")}
					    from {conf.AccountTableName}  rd 
					   left  join scada_station sta on rd.编码=sta.CODE  where {SqlFunctionHelper.ISNULL("rd.是否删除", "0")}=0 ");
                        }
                    }

                }
            }

            string psql = string.Join(" union all ", psqls);
            // Starts as 1=1 so that each filter can be appended with a leading and.
            string queryWhere = "1=1";
            if (!string.IsNullOrWhiteSpace(query.QueryInfo))
            {
                // When every config has a parent, the text search also matches the parent name
                // columns.
                if (isOnlyChild)
                {
                    queryWhere += $" and ( 父设备名称 like @QueryInfo or 父设备简称 like @QueryInfo or GUID like @QueryInfo or 采集编码 like @QueryInfo " +
                        $" or  设备名称 like @QueryInfo or 设备简称 like @QueryInfo) ";
                }
                else
                {
                    queryWhere += $" and ( 设备名称 like @QueryInfo or 设备简称 like @QueryInfo or GUID like @QueryInfo or 采集编码 like @QueryInfo ) ";
                }
            }
            if (query.UserID > 0 && query.UserAccess)
            {

                string permissionSql = await _businessService.GetPermissionSql(query.UserID, "");
                // The returned SQL is spliced into IN lists, and an empty string applies no
                // restriction. In the all-parented case, a row passes if either its own 编码 or its
                // 父设备编码 is permitted.
                if (permissionSql != "")
                {
                    if (isOnlyChild)
                    {
                        queryWhere += " and (父设备编码 in (" + permissionSql + ") or  编码 in (" + permissionSql + "))";

                    }
                    else
                    {
                        queryWhere += " and 编码 in (" + permissionSql + ")";
                    }
                }
            }
            // The same filtered union text feeds both the count and the page query.
            string tSql = DeviceSql.Get_DeviceTree(psql, queryWhere);
            // QueryInfo and CustomerName get % on both sides for LIKE. Null Factory and Lift bind
            // as empty strings, and the filters that use them are only added when they are
            // non-blank.
            var queryParam = new { QueryInfo = "%" + query.QueryInfo + "%", Factory = query.Factory ?? "", Lift = query.Lift ?? "", CustomerName = "%" + query.CustomerName + "%" };
            // With no known device type there is nothing to count.
            int tcount = psqls.Count == 0 ? 0 : await _dapperService.QueryCountAsync(tSql, queryParam);
            // No matches returns an empty page with a null item list and a total of 0, without
            // running the row query.
            if (tcount == 0)
            {
                return new PagedList<DeviceTreeModel>(null, query.pageIndex, query.pageSize, 0, false, "");
            }
            List<string> lsql = new List<string>();
            //台账信息查询sql
            string msql = "";
            // Paged path: GetPageSql wraps tSql with either the default sort or the validated
            // SortFields.
            if (query.pageIndex > 0 && query.pageSize > 0)
            {
                if (string.IsNullOrWhiteSpace(query.SortFields))
                {
                    msql = _dapperService.GetPageSql(tSql, "mlevel asc,顺序 asc,编码 asc", query.pageIndex, query.pageSize);

                }
                else
                {
                    msql = _dapperService.GetPageSql(tSql, query.SortFields, query.pageIndex, query.pageSize);

                }
                string cols = "";
                if (!orderStr.Contains("采集编码"))
                    cols += ",采集编码";
                if (!orderStr.Contains("顺序"))
                    cols += ",顺序";

                // The outer select names its columns in the same order as the csqls selects: 采集编码
                // and 顺序 only when not already in orderStr, then orderStr. This keeps the union
                // all with them lined up by position.
                msql = "select 设备类型,父设备类型,分组名称,台账表名,mlevel,设备名称,设备简称,父设备名称,父设备简称 " + cols + ",编码,父设备编码,坐标位置,录入时间,设备分类"
                + ",GUID,stationID, PointAddressID " + orderStr + " from (" + msql + ") T";

                lsql.Add(msql);
            }
            else
            {
                // Unpaged path: IsTop caps the requested-type rows at 500, using Top on SQL Server
                // and limit otherwise; csqls are still added in full.
                if (query.IsTop == true)
                {
                    msql = ConfigHelper.WorkflowDbType == DBType.SqlServer ? "select Top 500 * from (" + psql + ") T where " + queryWhere : "select * from (" + psql + ") T where " + queryWhere + " limit 0, 500";
                }
                else
                {
                    msql = "select * from (" + psql + ") T where " + queryWhere;
                }


                lsql.Add(msql);
                msql = "select * from (" + psql + ") T where " + queryWhere;
            }

            // Rows for other types are added after paging, so they are neither counted nor
            // searched.
            lsql.AddRange(csqls);
          
            if (string.IsNullOrEmpty(query.SortFields))
            {
                // Sets the default final order when no sort was given; this also overwrites
                // query.SortFields on the caller's object.
                query.SortFields = "mlevel,顺序, 编码";
            }
           
            sql = DeviceSql.Get_ChildInfo(string.Join(" union all ", lsql), query.SortFields);
            //执行sql
            var sList = await _dapperService.QueryAsync<DeviceListModel>(sql, queryParam);
            // A positive count followed by no rows is treated as an error rather than as an empty
            // page.
            if (!sList.Any())
            {
                throw new Exception("获取设备信息失败!");
            }
            foreach (var dr in sList)
            {
                if (query.GetChild)
                {
                    // With GetChild, rows at childSort level get no node of their own; they appear
                    // only in a top-level device's children list.
                    if (dr.mlevel != null && dr.mlevel.Value == childSort)
                    {
                        continue;
                    }
                }
                // One node is created per DeviceType, on first sight in query order, and it keeps
                // that type's GroupName and TableName.
                var d = response.Find(a => a.DeviceType == dr.DeviceType);
                if (d == null)
                {
                    d = new DeviceTreeModel();
                    d.DeviceType = dr.DeviceType;
                    d.GroupName = dr.GroupName;
                    d.TableName = dr.TableName;
                    response.Add(d);
                }
                // A row with a blank Code only creates the node. A code already in the node is
                // skipped, so duplicates from the union keep their first row.
                if (!string.IsNullOrWhiteSpace(dr.Code))
                {
                    if (d.DeviceList.Find(a => a.Code == dr.Code) == null)
                    {
                        // Blank short names fall back to the full name, for both the device and
                        // its parent.
                        dr.ShortName = string.IsNullOrWhiteSpace(dr.ShortName) ? dr.DeviceName : dr.ShortName;
                        dr.PShortName = string.IsNullOrWhiteSpace(dr.PShortName) ? dr.PDeviceName : dr.PShortName;
                        if (query.GetChild && string.IsNullOrWhiteSpace(dr.FatherCode))
                        {
                            // Only top-level rows, those with a blank FatherCode, collect
                            // children; the children come from the whole result, including
                            // childSort rows.
                            var children = sList.Where(x => x.FatherCode == dr.Code).ToList();
                            dr.children = children;
                        }
                        d.DeviceList.Add(dr);
                    }
                }
            }
            // The total is tcount from the requested-type query, not the number of nodes or rows
            // returned.
            return new PagedList<DeviceTreeModel>(response, query.pageIndex, query.pageSize, tcount, false, "");
        }
        /// <summary>
        /// 获取设备类型设置的显示顺序
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        private static bool IsSortFieldItem(string field)
        {
            // \w+ accepts letters (including CJK), digits and underscore, so "编码 desc" and
            // "mlevel" match, while a dot, parentheses or a third word do not.
            return Regex.IsMatch(field, @"^\s*\w+(\s+(asc|desc))?\s*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Assigns 1-based positions in first-seen order and ignores repeats: ["A","B","A","C"]
        /// gives A=1, B=2, C=3.
        /// </summary>
        private Dictionary<string, int> GetDeviceSortResult(string[] devices)
        {
            Dictionary<string, int> res = new Dictionary<string, int>();
            int sort = 1;
            foreach (var item in devices)
            {
                if (!res.ContainsKey(item))
                {
                    res.Add(item, sort);

                    sort++;
                }
            }
            return res;
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="query"></param>
        /// <param name="conf"></param>
        /// <param name="queryAppend"></param>
        /// <returns></returns>
        private async Task GetQuerySql(Q_DeviceTree query, IotDeviceTypeConfig conf, StringBuilder queryAppend)
        {
            // All three column checks query the database on every call, even when the matching
            // query value is blank; each filter is appended only when its column exists and its
            // value is non-blank.
            var isExistsFactory = await _dapperService.ExistColumn(conf.AccountTableName, "厂家");
            var isExistsLift = await _dapperService.ExistColumn(conf.AccountTableName, "扬程");
            if (await _dapperService.ExistColumn(conf.AccountTableName, "所属客户") && !string.IsNullOrWhiteSpace(query.CustomerName))
            {
                queryAppend.Append($" and rd.所属客户 like @CustomerName ");
            }
            if (isExistsFactory && !string.IsNullOrWhiteSpace(query.Factory))
            {
                queryAppend.Append($" and rd.厂家 = @Factory ");
            }
            if (isExistsLift && !string.IsNullOrWhiteSpace(query.Lift))
            {
                queryAppend.Append($" and rd.扬程 = @Lift ");
            }
        }

        /// <summary>
        /// Returns a page of device real-time info for the requested types. Filters and permission
        /// text are built first, then the count query runs, and then the page's device codes limit
        /// what the parent and child loaders read.
        /// </summary>
        public async Task<PagedList<DeviceInfo>> DeviceRealInfo(Q_DeviceRealInfo query)
        {
            List<DeviceInfo> response = new List<DeviceInfo>();
            //技术资产需要特殊处理权限，没有配置就说明未维护不需要权限
            string permissionSql = "";
            string statusSql = "";
            string tempsql = "";
            string priority = await GetPriority();
            // whereSql1 holds the name, ID and code filters, while statusSql receives the status
            // filter separately through the out parameter.
            StringBuilder whereSql1 = BuildSql(query, priority, out statusSql);
            //把设备类型转成台账信息
            if (query.userAccess && query.userID > 0)
            {
                string res = await _businessService.GetPermissionSql(query.userID, "");
                if (!string.IsNullOrWhiteSpace(res))
                {
                    // A device passes if either its own 编码 or its 父设备编码 is in the permitted set.
                    permissionSql = permissionSql + $" and (Device.编码 in ({res}) or Device.父设备编码 in ({res}))";
                }

            }

            // Configs are looked up for all requested AName values at once; finding no match at
            // all is an error.
            List<IotDeviceTypeConfig> configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(string.Join(",", query.accountFieldParams.Select(m => m.AName)));
            if (configs.Count == 0)
            {
                throw new Exception("未获取到台账信息");
            }
            // Drops requested entries that have no config, which changes the caller's list.
            query.accountFieldParams.RemoveAll(w => !configs.Exists(s => s.DeviceType == w.AName));

            List<AccountFieldParam> accountFieldParams = new List<AccountFieldParam>();
            // This copy of the full list is taken before DistributeDeviceType, which removes child
            // entries from query.accountFieldParams itself; BuildParentSql gets both the parent
            // subset and this full copy.
            accountFieldParams.AddRange(query.accountFieldParams);
            List<AccountFieldParam> childDic = new List<AccountFieldParam>();
            List<AccountFieldParam> parentDic = query.accountFieldParams;
            // The initial values of childDic and parentDic are replaced here, and parentDic comes
            // back as the same list object as query.accountFieldParams.
            DistributeDeviceType(configs, query.accountFieldParams, out childDic, out parentDic);

            // Element 0 is the count and paging SQL; element 1 replaces the accumulated where
            // text.
            List<string> res1 = await BuildParentSql(query, parentDic, configs, whereSql1, accountFieldParams, permissionSql, statusSql);
            string sql = res1[0];
            whereSql1 = new StringBuilder(res1[1]);
            int totalRcdNum = await _dapperService.QueryCountAsync(sql, new { UserID = query.userID });
            if (totalRcdNum == 0)
            {
                return new PagedList<DeviceInfo>(response, query.pageIndex, query.pageSize, totalRcdNum, false, "");
            }
            // The page's device codes are quoted into an IN filter. It is added both to the where
            // builder and to tempsql, which the parent loader receives separately.
            List<string> codes = await QueryPageCodes(query, sql, totalRcdNum);
            if (codes.Count > 0)
            {
                whereSql1.Append($" and Device.编码 in ({string.Join(",", codes.Select(a => $"'{a}'"))})");
                tempsql = $" and Device.编码 in ({string.Join(",", codes.Select(a => $"'{a}'"))})";
            }
            string alarmVersion = await _businessService.GetSysConfigurateValue("报警版本", ConfigHelper.WorkflowConnectionString);
            // A blank setting is treated as version 4.0, which takes the final else branch.
            if (string.IsNullOrWhiteSpace(alarmVersion))
                alarmVersion = "4.0";
            string alarmSql = "";
            // Each branch joins only open alarms for the sensor. 3.0 checks endTime, FeedBack and
            // FeedBackID, while 4.1 and the default check 结束时间, 反馈ID, 备注 and 是否删除; 4.1 also reads
            // 报警_记录表_实时表 unioned with 报警_记录表.
            if (alarmVersion == "3.0")
            {
                alarmSql = "left join SCADA_AlertHistory AHis on AHis.sensorID = Sen.ID and AHis.endTime is null and AHis.FeedBack is null and AHis.FeedBackID is null";
            }
            else if (alarmVersion == "4.1")
            {
                alarmSql = "left join (select 备注,反馈ID,SensorID,ID,方案ID,配置ID,Code,是否删除,开始时间,结束时间,报警内容,报警值 from 报警_记录表\n                                       union all select 备注,反馈ID,SensorID,ID,方案ID,配置ID,Code,是否删除,开始时间,结束时间,报警内容,报警值 from 报警_记录表_实时表) AHis \n" +
                    $"                             on AHis.sensorID = Sen.ID and AHis.结束时间 is null and AHis.反馈ID is null and AHis.备注 is null and {SqlFunctionHelper.ISNULL("AHis.是否删除", "0")}=0 ";
            }
            else
            {
                alarmSql = $"left join 报警_记录表 AHis on AHis.sensorID = Sen.ID and AHis.结束时间 is null and AHis.反馈ID is null \n" +
                    $"                                    and AHis.备注 is null and {SqlFunctionHelper.ISNULL("AHis.是否删除", "0")} =0 ";
            }
            // Parent types are loaded first. Child types are queried only when some were split
            // off; GetChildRealData receives the parent result, and its return value replaces
            // response.
            response = await GetParentRealData(query, priority, parentDic, configs, whereSql1, tempsql, permissionSql, statusSql, alarmSql);
            if (childDic.Count > 0)
            {
                response = await GetChildRealData(query, childDic, codes, alarmSql, response);
            }
            // As with the early return, the total comes from the count query, not from the rows in
            // response.
            return new PagedList<DeviceInfo>(response, query.pageIndex, query.pageSize, totalRcdNum, false, "");
        }

        /// <summary>
        /// 分开带父类型的和不带父类型的
        /// </summary>
        /// <param name="configs"></param>
        /// <param name="accountFieldParams"></param>
        /// <param name="childDic"></param>
        /// <param name="parentDic"></param>
        private void DistributeDeviceType(List<IotDeviceTypeConfig> configs, List<AccountFieldParam> accountFieldParams, out List<AccountFieldParam> childDic
            , out List<AccountFieldParam> parentDic)
        {
            // A config moves to the child list only when its parent type is also requested. For
            // requested A and B, where B's parent is A, childDic is [B] and parentDic is [A]; if A
            // were not requested, B would stay a parent.
            childDic = new List<AccountFieldParam>();
            // parentDic is the input list itself, so the Remove below changes the caller's list.
            parentDic = accountFieldParams;
            foreach (IotDeviceTypeConfig conf in configs)
            {
                AccountFieldParam param1 = accountFieldParams.Find(a => a.AName == conf.DeviceType);
                if (!string.IsNullOrWhiteSpace(conf.ParentDeviceType) && accountFieldParams.Find(a => a.AName == conf.ParentDeviceType) != null)
                {
                    childDic.Add(param1);
                    parentDic.Remove(param1);
                }
            }
        }

        /// <summary>
        /// 组织sql
        /// </summary>
        /// <param name="query"></param>
        /// <param name="priority"></param>
        /// <param name="statusSql"></param>
        /// <returns></returns>
        private StringBuilder BuildSql(Q_DeviceRealInfo query, string priority, out string statusSql)
        {
            // Text filters on Device columns go into the returned builder, while status conditions
            // go only into statusSql. Single quotes are doubled before values are embedded, and ID
            // and code lists are split on commas with each item quoted.
            statusSql = "";
            StringBuilder whereSql1 = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.equipmentName))
            {
                string equipmentName = query.equipmentName.Replace("'", "''");
                whereSql1.Append($" and (Device.设备名称 like '%{equipmentName}%' or Device.设备简称 like '%{equipmentName}%')");
            }
            if (!string.IsNullOrWhiteSpace(query.equipmentID))
            {
                whereSql1.Append($" and Device.ID in ({string.Join(",", query.equipmentID.Split(',').Select(a => $"'{a.Replace("'", "''")}'"))})");
            }
            if (!string.IsNullOrWhiteSpace(query.equipmentCode))
            {
                whereSql1.Append($" and Device.编码 in ({string.Join(",", query.equipmentCode.Split(',').Select(a => $"'{a.Replace("'", "''")}'"))})");
            }
            if (!string.IsNullOrWhiteSpace(query.status))
            {
                // 正常 means online or unknown, not alarmed, and collected. When priority is 离线, 报警
                // also requires online and collected, and 离线 matches any offline or
                // never-collected row. Otherwise 报警 is any alarmed row, and 离线 excludes alarmed
                // rows unless they were never collected. Any other status adds nothing.
                switch (query.status)
                {
                    case "正常":
                        statusSql = statusSql + " and (是否在线=1 or 是否在线 is null) and " + SqlFunctionHelper.ISNULL("是否报警", "0") + " != 1 and 采集时间 is not null";
                        break;
                    case "报警":
                        if (priority == "离线")
                        {
                            statusSql = statusSql + " and 是否报警=1 and " + SqlFunctionHelper.ISNULL("是否在线", "0") + " =1 and 采集时间 is not null";
                        }
                        else
                        {
                            statusSql = statusSql + " and 是否报警=1";
                        }

                        break;
                    case "离线":
                        if (priority == "离线")
                        {
                            statusSql = statusSql + " and (是否在线=0 or 采集时间 is null)";
                        }
                        else
                        {
                            statusSql = statusSql + " and ((是否在线=0 and " + SqlFunctionHelper.ISNULL("是否报警", "0") + "  != 1) or 采集时间 is null)";
                        }
                        break;
                    default:
                        break;
                }
            }

            return whereSql1;
        }
    }
}
