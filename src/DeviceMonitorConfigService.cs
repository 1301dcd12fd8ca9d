/*
 * Reads and writes device monitor display configuration, plus business device definitions, through
 * the injected IDapperService. SQL is assembled at run time from text fragments and passed to the
 * DeviceSql builders. On the read path, GetConfigsByDeviceTypeListAsync first checks which
 * optional columns exist, filters rows by a theme or user rule, trims the point lists and keeps
 * one config per device type. The upsert and delete methods build their match and where clauses
 * the same way, and AddOrUpdateMonitorConf repeats the column-existence check. The business
 * section loads definitions into BussinessConf/BussinessDevice trees and saves them back with two
 * MERGE statements, point names first.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using Panda.ConfCenter;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceMonitorConfigService : IDeviceMonitorConfigService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// Used only by GetThemeConfigList; every other method goes through _dapperService.
        /// </summary>
        private IDeviceMonitorConfigRepository _deviceMonitorConfigRepository;
        private readonly IDapperService _dapperService;

        public DeviceMonitorConfigService(IDapperService dapperService, IDeviceMonitorConfigRepository deviceMonitorConfigRepository)
        {
            _dapperService = dapperService;
            _deviceMonitorConfigRepository = deviceMonitorConfigRepository;
        }

        /// <summary>
        /// 通过设备类型数组获取其配置数据
        /// </summary>
        /// <param name="deviceTypeArray">设备类型数组</param>
        /// <param name="showAll">是否显示所有配置</param>
        public async Task<IEnumerable<DeviceMonitorConfig>> GetConfigsByDeviceTypeListAsync(string[] deviceTypeArray, string? theme, string? user, bool showAll)
        {
            string type = "";
            // Default detail-template column aliased as T_Detail. Each fragment here begins with a
            // comma so fragments can be concatenated onto a select list.
            string cols = " ,详情模板 T_Detail";
            //获取详情模板列是否存在 如果存在
            var col = await _dapperService.ExistColumns("配置_设备监控模型配置表", "详情模板2,数据展示方式");
            if (col.Contains("详情模板2"))
            {
                // When 详情模板2 exists it wins, unless it is NULL or empty, in which case 详情模板 is
                // used; AddOrUpdateMonitorConf writes T_Detail to 详情模板2 for the same reason.
                cols = @", CASE WHEN ISNULL(详情模板2,'') = '' THEN 详情模板 ELSE 详情模板2 END AS T_Detail";
            }
            // 数据展示方式取配置表的值
            if (col.Contains("数据展示方式"))
            {
                cols += @", 数据展示方式 DataShowType";
            }
            string sql = DeviceSql.Get_MonitorConfig(cols);

            // Theme takes precedence over user: if both are given, only the theme filter is used.
            // Rows with a NULL or empty 配置规则 are general configs and are kept in every branch.
            if (!string.IsNullOrEmpty(theme))
            {
                sql += @" AND ((配置规则 = '方案' AND 生效条件 = @theme) OR (配置规则 IS NULL OR 配置规则 = ''))";
                type = "方案";
            }
            else if (!string.IsNullOrEmpty(user))
            {
                sql += @" AND ((配置规则 = '用户' AND 生效条件 = @user) OR (配置规则 IS NULL OR 配置规则 = ''))";
                type = "用户";
            }
            else
            {
                sql += @" AND (配置规则 IS NULL OR 配置规则 = '')";
            }

            // In SQL Server ascending order, NULL and '' sort before '方案' or '用户'. The general row
            // for a device type is therefore read first, and the dedup step at the end of the loop
            // lets a matching rule row replace it.
            sql += @" order by 配置规则";


            

            // theme and user are passed on every call, even when the chosen filter does not
            // reference them.
            var queryList = await _dapperService.QueryAsync<DeviceMonitorConfig>(sql, new { deviceTypeArray, theme, user });
            List<DeviceMonitorConfig> configs = new List<DeviceMonitorConfig>();

            foreach (var config in queryList)
            {
                // type reflects the request's branch, not the row. So a general row under a theme
                // request also gets Theme set from its own NULL or empty Condition.
                if (type == "方案")
                {
                    config.Theme = config.Condition;
                }
                else if (type == "用户")
                {
                    config.LoginName = config.Condition;
                }
                // Trimming rules: table at most 12, card at most 3, list at most 10 when derived
                // or 9 when stored, short tip exactly 1, large tip at most 4. Example: TablePoints
                // "a,b,c,d,e" with no other lists gives CardPoints "a,b,c", ListPoints
                // "a,b,c,d,e", STipPoints "a" and LTipPoints "a,b,c,d".
                if (!showAll)
                {
                    List<string> cardPoints = new List<string>();
                    List<string> tablePoints = new List<string>();

                    if (!string.IsNullOrWhiteSpace(config.TablePoints))
                    {
                        // Split keeps empty entries and does not trim spaces, so "a,,b" counts as
                        // three points.
                        tablePoints = config.TablePoints.Split(',').ToList();
                        if (tablePoints.Count > 12)
                            tablePoints = tablePoints.GetRange(0, 12);
                    }
                    if (!string.IsNullOrWhiteSpace(config.CardPoints))
                    {
                        cardPoints = config.CardPoints.Split(',').ToList();
                        if (cardPoints.Count > 3)
                            cardPoints = cardPoints.GetRange(0, 3);
                    }

                    // Table and card lists fall back on each other: an empty table list takes the
                    // card points, and an empty card list takes the first three table points. If
                    // both are empty, neither field is touched.
                    if (tablePoints.Count > 0)
                        config.TablePoints = string.Join(",", tablePoints);
                    else if(cardPoints.Count>0)
                        config.TablePoints = string.Join(",", cardPoints);

                    if (cardPoints.Count > 0)
                        config.CardPoints = string.Join(",", cardPoints);
                    else if (tablePoints.Count > 0)
                    {
                        int count = tablePoints.Count > 3 ? 3 : tablePoints.Count;
                        var points = tablePoints.GetRange(0, count);
                        config.CardPoints = string.Join(",", points);
                    }

                    // A blank ListPoints is derived from up to 10 table points, or else the card
                    // points. A stored value is cut to its first 9 entries instead.
                    if(string.IsNullOrWhiteSpace(config.ListPoints))
                    {
                        if(tablePoints.Count>0)
                        {
                            int count = tablePoints.Count > 10 ? 10 : tablePoints.Count;
                            var points=tablePoints.GetRange(0, count);
                            config.ListPoints = string.Join(",", points);
                        }
                        else if(cardPoints.Count>0)
                        {
                            config.ListPoints = string.Join(",", cardPoints);
                        }
                    }
                    else
                    {
                        int pointsLen=config.ListPoints.Split(',').Length;
                        if(pointsLen>9)
                        {
                            var points = config.ListPoints.Split(',').ToList();
                            points = points.GetRange(0, 9);
                            config.ListPoints = string.Join(",", points);
                        }
                    }
                    // The short tip keeps a single point: the first card point, else the first
                    // table point, or the first entry of the stored value.
                    if(string.IsNullOrWhiteSpace(config.STipPoints))
                    {
                        if(cardPoints.Count>0)
                        {
                            config.STipPoints = cardPoints[0];
                        }
                        else if(tablePoints.Count>0)
                        {
                            config.STipPoints = tablePoints[0];
                        }
                    }
                    else
                    {
                        int pointsLen = config.STipPoints.Split(',').Length;
                        if (pointsLen > 0)
                        {
                            var points = config.STipPoints.Split(',').ToList();
                            config.STipPoints = points[0];
                        }
                    }

                    // A blank large tip takes all card points (at most 3 after trimming) or the
                    // first 4 table points; a stored value is cut to 4 entries.
                    if (string.IsNullOrWhiteSpace(config.LTipPoints))
                    {
                        if (cardPoints.Count > 0)
                        {
                            config.LTipPoints = string.Join(",", cardPoints);
                        }
                        else if (tablePoints.Count > 0)
                        {
                            int count = tablePoints.Count > 4 ? 4 : tablePoints.Count;
                            var points = tablePoints.GetRange(0, count);
                            config.LTipPoints = string.Join(",", points);
                        }
                    }
                    else
                    {
                        int pointsLen = config.LTipPoints.Split(',').Length;
                        if (pointsLen > 4)
                        {
                            var points = config.LTipPoints.Split(',').ToList();
                            points = points.GetRange(0,4);
                            config.LTipPoints = string.Join(",", points);
                        }
                    }
                }

                // Keeps one config per DeviceType. A later row overwrites the earlier one in
                // place, so the list keeps first-seen order while holding the last row read. Each
                // lookup is a linear scan.
                int index = configs.FindIndex(c => c.DeviceType == config.DeviceType);
                if (index >= 0)
                {
                    configs[index] = config;
                }
                else
                {
                    configs.Add(config);
                }
            }
            return configs;
        }

        /// <summary>
        /// 监控配置的新增或更新
        /// </summary>
        public async Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig)
        {
            #region 拼接新增或更新的sql
            // matchSqls become aliased columns of the source row, matchEquals the A/B join
            // condition, and updateSqls the SET list. They are joined with ",", " AND " and ","
            // respectively when passed to DeviceSql.Insert_Update_MonitorConf.
            List<string> matchSqls = new List<string>();
            List<string> matchEquals = new List<string>();
            List<string> updateSqls = new List<string>();

            // Device type is part of the match in every case.
            matchSqls.Add(@"@DeviceType as 设备类型");
            matchEquals.Add(@"A.设备类型 = B.设备类型");
            updateSqls.Add("设备类型=@DeviceType");

            //配置规则为空则此配置通用
            if (!string.IsNullOrEmpty(deviceMonitorConfig.Type))
            {
                // ifApply stays true only when a condition value can be found. When Type is set
                // but Theme, LoginName and Condition are all empty, no rule or condition is added,
                // and the match rests on device type alone.
                bool ifApply = true;
                if (deviceMonitorConfig.Type == "方案" && !string.IsNullOrEmpty(deviceMonitorConfig.Theme))
                {
                    matchSqls.Add(@"@Condition as 生效条件");
                    // This writes into the caller's object. The parameter block further down reads
                    // Condition, so this assignment must come first.
                    deviceMonitorConfig.Condition = deviceMonitorConfig.Theme;
                }
                else if (deviceMonitorConfig.Type == "用户" && !string.IsNullOrEmpty(deviceMonitorConfig.LoginName))
                {
                    matchSqls.Add(@"@Condition as 生效条件");
                    deviceMonitorConfig.Condition = deviceMonitorConfig.LoginName;
                }
                else if ((!string.IsNullOrEmpty(deviceMonitorConfig.Condition)))
                {
                    matchSqls.Add(@"@Condition as 生效条件");
                }
                else
                {
                    ifApply = false;
                }
                if (ifApply)
                {
                    matchSqls.Add(@"@Type as 配置规则");                  
                    matchEquals.Add("A.配置规则 = B.配置规则");
                    matchEquals.Add("A.生效条件 = B.生效条件");
                }
            }
            else
            {
                // Empty Type means a general config. ISNULL on both sides makes a stored NULL and
                // the "" sent in the parameters match each other.
                matchSqls.Add(@"@Type as 配置规则");
                matchEquals.Add("ISNULL(A.配置规则,'') = ISNULL(B.配置规则,'')");
            }

            // The column set also goes to the SQL builder, so the insert side can see which
            // optional columns exist.
            var col = await _dapperService.ExistColumns("配置_设备监控模型配置表", "详情模板2,数据展示方式");
            updateSqls.Add("设备类型简称=@ShortName");
            updateSqls.Add("设备图例=@DeviceImage");
            updateSqls.Add("卡片指标=@CardPoints");
            updateSqls.Add("卡片重点指标=@CardMainPoints");
            updateSqls.Add("列表指标=@ListPoints");
            updateSqls.Add("表格指标=@TablePoints");
            updateSqls.Add("单指标Tip指标=@STipPoints");
            updateSqls.Add("大Tip指标=@LTipPoints");
            updateSqls.Add("详情指标=@DPoints");
            updateSqls.Add("画板名称=@CName");
            updateSqls.Add("画板设备类型=@CPoints");
            updateSqls.Add("画板参数=@CParam");
            updateSqls.Add("卡片模板=@T_Card");
            updateSqls.Add("历史曲线指标=@HistoryPoints");
            // Mirrors the read in GetConfigsByDeviceTypeListAsync, where a non-empty 详情模板2 takes
            // precedence over 详情模板.
            if (col.Contains("详情模板2"))
            {
                updateSqls.Add("详情模板2=@T_Detail");
            }
            else
            {
                updateSqls.Add("详情模板=@T_Detail");
            }
            updateSqls.Add("排序字段=@SortField");
            // 数据展示方式 is only written when the column exists, matching the optional read on the
            // query side.
            if (col.Contains("数据展示方式"))
            {
                updateSqls.Add("数据展示方式=@DataShowType");
            }            
            #endregion
            //执行插入或更新监控配置的sql语句
            string sql = DeviceSql.Insert_Update_MonitorConf(string.Join(",", matchSqls), string.Join(" AND ", matchEquals), string.Join(",", updateSqls), col);
            // Null or empty strings are sent as "", so these columns receive empty strings rather
            // than NULL. DataShowType is passed unchanged. Condition is "" for a general config.
            var parms = new
            {
                DeviceType = deviceMonitorConfig.DeviceType,
                ShortName = string.IsNullOrEmpty(deviceMonitorConfig.ShortName) ? "" : deviceMonitorConfig.ShortName,
                DeviceImage = string.IsNullOrEmpty(deviceMonitorConfig.DeviceImage) ? "" : deviceMonitorConfig.DeviceImage,
                Type = string.IsNullOrEmpty(deviceMonitorConfig.Type) ? "" : deviceMonitorConfig.Type,
                Condition = string.IsNullOrEmpty(deviceMonitorConfig.Condition) ? "" : deviceMonitorConfig.Condition,
                CardPoints = string.IsNullOrEmpty(deviceMonitorConfig.CardPoints) ? "" : deviceMonitorConfig.CardPoints,
                CardMainPoints = string.IsNullOrEmpty(deviceMonitorConfig.CardMainPoints) ? "" : deviceMonitorConfig.CardMainPoints,
                ListPoints = string.IsNullOrEmpty(deviceMonitorConfig.ListPoints) ? "" : deviceMonitorConfig.ListPoints,
                TablePoints = string.IsNullOrEmpty(deviceMonitorConfig.TablePoints) ? "" : deviceMonitorConfig.TablePoints,
                STipPoints = string.IsNullOrEmpty(deviceMonitorConfig.STipPoints) ? "" : deviceMonitorConfig.STipPoints,
                LTipPoints = string.IsNullOrEmpty(deviceMonitorConfig.LTipPoints) ? "" : deviceMonitorConfig.LTipPoints,
                DPoints = string.IsNullOrEmpty(deviceMonitorConfig.DPoints) ? "" : deviceMonitorConfig.DPoints,
                CName = string.IsNullOrEmpty(deviceMonitorConfig.CName) ? "" : deviceMonitorConfig.CName,
                CPoints = string.IsNullOrEmpty(deviceMonitorConfig.CPoints) ? "" : deviceMonitorConfig.CPoints,
                CParam = string.IsNullOrEmpty(deviceMonitorConfig.CParam) ? "" : deviceMonitorConfig.CParam,
                T_Card = string.IsNullOrEmpty(deviceMonitorConfig.T_Card) ? "" : deviceMonitorConfig.T_Card,
                HistoryPoints = string.IsNullOrEmpty(deviceMonitorConfig.HistoryPoints) ? "" : deviceMonitorConfig.HistoryPoints,
                T_Detail = string.IsNullOrEmpty(deviceMonitorConfig.T_Detail) ? "" : deviceMonitorConfig.T_Detail,
                SortField = string.IsNullOrEmpty(deviceMonitorConfig.SortField) ? "" : deviceMonitorConfig.SortField,
                DataShowType = deviceMonitorConfig.DataShowType
            };
            await _dapperService.ExecuteAsync(sql, parms);
        }

        /// <summary>
        /// 删除监控配置
        /// </summary>
        public async Task DeleteMonitorConf(string deviceType, string type, string? condition)
        {
            // Clauses are joined with AND. If type is empty, or condition is empty, only the
            // device-type clause remains. For example, ("X", "方案", null) deletes every row of
            // device type X, whatever its rule.
            List<string> deleteSels = new List<string>();
            deleteSels.Add("设备类型 = @deviceType");
            if (!string.IsNullOrEmpty(type))
            {
                if (type == "方案" && !string.IsNullOrEmpty(condition))
                {
                    // '方案' and '用户' are written as literals; any other type goes through the @type
                    // parameter instead.
                    deleteSels.Add(@" 配置规则 = '方案' AND 生效条件 =@condition");
                }
                else if (type == "用户" && !string.IsNullOrEmpty(condition))
                {
                    deleteSels.Add(@"配置规则 = '用户' AND 生效条件 = @condition");
                }
                else if (!string.IsNullOrEmpty(condition))
                {
                    deleteSels.Add("配置规则 = @type AND 生效条件 = @condition");
                }
            }
            var sql = DeviceSql.Delete_MonitorConf(string.Join(" AND ", deleteSels));
            await _dapperService.ExecuteAsync(sql, new { deviceType, type, condition });
        }

        /// <summary>
        /// 获取设备类型下的所有方案配置
        /// </summary>
        public async Task<IEnumerable<string>> GetThemeConfigList(string deviceType)
        {
            // Returns the Condition of each '方案' row for the device type, in the order the
            // repository yields them; a row with a NULL Condition contributes null.
            return (await _deviceMonitorConfigRepository.GetListAsync(d => d.DeviceType == deviceType && d.Type == "方案")).Select(d => d.Condition);
        }

        /// <summary>
        /// 用账号名来获取指标
        /// </summary>
        /// <param name="accountName">账号名</param>
        /// <param name="addrSchemeId">版本号</param>
        /// <param name="ifFilter">是否筛选</param>
        public async Task<IEnumerable<Quota>> GetQuotaListByAccountNameAsync(string accountName, string? addrSchemeId, bool ifFilter)
        {
            // Both fragments default to empty, so without a version or filter the builder only
            // receives spaces.
            string addrSchemeCon = "";
            string filterSql = "";
            if (!string.IsNullOrWhiteSpace(addrSchemeId))
            {
                // addrSchemeId is always sent as a parameter, but it is only referenced once this
                // clause is added.
                addrSchemeCon = @" and pae.版本ID = @addrSchemeId";
            }
            if (ifFilter)
            {
                // Drops rows whose sst.Name is 报警点 or 控制点 or contains 状态, whose 数据类型 contains 开关,
                // or whose 是否写入 is 1. Rows with a NULL 是否写入 are dropped too, since a comparison
                // with NULL is not true.
                filterSql = @"  and sst.Name not in ('报警点','控制点') and sst.Name not like '%状态%' 
                           and pae.数据类型 not like '%开关%' and pae.是否写入 !=1";
            }
            // The fragments are spliced in as text; accountName and addrSchemeId travel as
            // parameters.
            string sql = DeviceSql.Get_MonitorDetail(@$" {addrSchemeCon} {filterSql} ");
            return await _dapperService.QueryAsync<Quota>(sql, new { accountName, addrSchemeId });
        }

        #region 业务
        /// <summary>
        /// 查询业务设备的所有配置
        /// </summary>
        /// <param name="products">所属产品</param>
        public async Task<List<BussinessConf>> GetBussinessConf(string products)
        {
            // One BussinessConf per distinct (BizName, Product) pair, each holding its devices in
            // row order.
            List<BussinessConf> list = new List<BussinessConf>();

            //先查询指标
            string sql = @"select b.ID OID, p.业务指标 BizName, p.指标名称 PName
                            from 配置_设备类型业务定义表 b
                            left join 配置_设备指标配置表 p on b.实际设备类型 = p.设备类型 and CHARINDEX(',' + p.业务指标 + ',', ',' + b.业务指标 + ',', 0) > 0
                            where b.是否启用 = 1
                            ";

            // The query above lists point names for enabled definitions only. Wrapping both lists
            // in commas makes CHARINDEX match whole entries: ",湿度," is found in ",温度,湿度,", but a
            // fragment of one entry is not. Because of the left join, a definition without points
            // still yields a row with NULL names.
            var devices = (List<Point>)await _dapperService.QueryAsync<Point>(sql, new { products = products.ToStringArray() });
            // This query returns disabled definitions as well. The product filter is added only
            // when products is not blank.
            sql = "select ID, 业务名称 BizName, 所属产品 Product, 业务设备类型 BizDeviceType, 实际设备类型 DeviceType, 业务指标 BizPoints, 是否启用 InUse from 配置_设备类型业务定义表 where 1=1";
            if (!string.IsNullOrWhiteSpace(products))
                sql += " and 所属产品 in @products";
            var dt = await _dapperService.QueryAsync(sql, new { products = products.ToStringArray() });
            // A null result is treated as an error rather than an empty list.
            if (dt == null)
                throw new Exception("未查询到配置");
            foreach (DataRow row in dt.Rows)
            {
                // DBNull.ToString() returns "", so NULL columns become empty strings here.
                var bizName = row["BizName"].ToString();
                var productName = row["Product"].ToString();
                var con = list.FirstOrDefault(i => i.BizName == bizName && i.Product== productName);
                if (con == null)
                {
                    con = new BussinessConf();
                    con.BizName = bizName;
                    con.Product = productName;
                    list.Add(con);
                }

                var device = new BussinessDevice();
                device.BizDeviceType = row["BizDeviceType"].ToString();
                device.DeviceType = row["DeviceType"].ToString();
                device.BizPoints = row["BizPoints"].ToString();
                // InUse is true only when the column's value converts to 1.
                device.InUse = row["InUse"].ToInt() == 1;
                device.OID = row["ID"].ToInt();
                // Points are matched to the definition through OID, which the first query aliased
                // from the definition ID.
                device.Points = devices.Where(d => d.OID == device.OID).ToList();
                // Ensures every name listed in BizPoints has a Point, adding a placeholder without
                // PName where none was configured. An empty BizPoints splits to one "" entry,
                // which also gets a placeholder.
                foreach (var bizPoint in device.BizPoints.Split(',').ToList())
                {
                    var point = device.Points.FirstOrDefault(bp => bp.OID == device.OID && bp.BizName == bizPoint);
                    if (point == null)
                    {
                        point = new Point();
                        point.OID = device.OID;
                        point.BizName = bizPoint;
                        device.Points.Add(point);
                    }
                }
                con.Devices.Add(device);
            }
            return list;
        }

        public async Task<int> SaveBussinessConfList(List<BussinessConf> data)
        {
            // bizSqls gets one SELECT per device. pointDato merges points across all devices by
            // (DeviceType, BizName), so a shared real device type produces one point row.
            List<string> bizSqls = new List<string>();
            List<string> pointSqls = new List<string>();
            List<Point> pointDato = new List<Point>();
            string sql;
            foreach (var con in data)
            {
                foreach (var device in con.Devices)
                {
                    // Values are embedded as escaped text literals rather than parameters; InUse
                    // becomes 1 or 0.
                    bizSqls.Add(@$"select '{Quote(con.BizName)}' as BizName, '{Quote(con.Product)}' as Product, '{Quote(device.BizDeviceType)}' as BizDeviceType, '{Quote(device.DeviceType)}' as DeviceType, '{Quote(device.BizPoints)}' as BizPoints, {(device.InUse ? "1" : "0")} as InUse");
                   
                    foreach (var point in device.Points)
                    {
                        // Duplicate points have their comma-separated PName lists concatenated and
                        // de-duplicated. For example, "A,B" merged with "B,C" gives "A,B,C", and
                        // two null lists give "".
                        var p = pointDato.FirstOrDefault(po => po.Type == device.DeviceType && po.BizName == point.BizName);
                        if (p != null)
                        {
                            var localNames = p.PName?.Split(',').ToList() ?? new List<string>();
                            var remoteNames = point.PName?.Split(',').ToList() ?? new List<string>();
                            p.PName = string.Join<string>(',', localNames.Concat(remoteNames).Distinct());
                        }
                        else
                        {
                            p = new Point();
                            p.Type = device.DeviceType;
                            p.BizName = point.BizName;
                            p.PName = point.PName;
                            pointDato.Add(p);
                        }
                    }
                }
            }
            // The point merge runs only when there are points. It runs as a separate statement,
            // before the definition merge.
            if (pointDato.Count > 0)
            {
                foreach (var p in pointDato)
                {
                    pointSqls.Add(@$"select '{Quote(p.Type)}' as DeviceType, '{Quote(p.BizName)}' as BizName, '{Quote(p.PName)}' as PName");
                }
                // UNION drops identical source rows. Matched rows only get 指标名称 replaced; new
                // (device type, business point) pairs are inserted.
                sql = $@"merge into 配置_设备指标配置表 t using (
                                    {string.Join("\nunion\n", pointSqls)}
                                ) n on t.设备类型 = n.DeviceType and t.业务指标 = n.BizName
                                when matched then update set 指标名称 = n.PName
                                when not matched then insert (设备类型, 业务指标, 指标名称) values (n.DeviceType, n.BizName, n.PName)
                                ;";
                await _dapperService.ExecuteAsync(sql);
            }
            // Definitions are keyed by business name, product and business device type. Matched
            // rows update the real device type, point list and enabled flag.
            sql = $@"merge into 配置_设备类型业务定义表 t using (
	                                {string.Join("\nunion\n", bizSqls)}
                                ) n on t.业务名称 = n.BizName and t.所属产品 = n.Product and t.业务设备类型 = n.BizDeviceType
                                when matched then update set 实际设备类型 = n.DeviceType,业务指标 = n.BizPoints, 是否启用 = n.InUse
                                when not matched then 
	                                insert (业务名称, 所属产品,业务设备类型,实际设备类型,业务指标,是否启用)
	                                values (n.BizName, n.Product, n.BizDeviceType, n.DeviceType, n.BizPoints, n.InUse)
                                ; ";
            // Only the definition merge's ExecuteAsync result is returned; the point merge's
            // result is not.
            return await _dapperService.ExecuteAsync(sql);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, for example a'b
        /// becomes a''b; null becomes "".
        /// </summary>
        private static string Quote(string? value)
        {
            return value?.Replace("'", "''") ?? "";
        }
        #endregion

    }
}
