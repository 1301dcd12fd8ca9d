/*
 * Builds dashboard statistics and a merged device intake log by combining SQL Server queries, run
 * through the injected Dapper wrapper, with HTTP calls to a video service and a data platform
 * service whose base addresses come from the business service's gateway lookup. Device counts come
 * from generating one SELECT per configured device type whose ledger and real-time tables both
 * exist, then joining those SELECTs with union all. When userAccess is set and the user id is
 * positive, a permission SQL fragment from the business service is inner-joined into the database
 * queries. For video, the same fragment becomes a list of allowed camera ids that filters the HTTP
 * results. The methods keep no state between calls beyond the three injected services.
 */
using Entity;
using Microsoft.AspNetCore.Http;
using Panda.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Registered as a scoped service through its marker interfaces, so one instance serves one
    /// request scope.
    /// </summary>
    public class UnifiedAccessService : IUnifiedAccessService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// Runs every raw SQL statement here, including the generated union queries, the paged log
        /// query and the sp_spaceused call.
        /// </summary>
        private readonly IDapperService _dapper;
        /// <summary>
        /// Supplies the device type configurations, per-user permission SQL, gateway base addresses
        /// and system configuration values such as SiteCode.
        /// </summary>
        private readonly Panda.Common.IBusinessService _businessService;
        /// <summary>
        /// Stored by the constructor; no method in this class reads it.
        /// </summary>
        private readonly IHttpContextAccessor _contextAccessor;

        public UnifiedAccessService(IDapperService dapper, IBusinessService businessService
            , IHttpContextAccessor contextAccessor)
        {
            this._dapper = dapper;
            this._businessService = businessService;

            this._contextAccessor = contextAccessor;
        }

        /// <summary>
        /// 获取物联设备设备统计
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        public async Task<IotDevices> GetIotDevieSum(int userId, bool userAccess)
        {
            // The detail lists on this result are only filled when a positive total is found; the
            // fill-in loops further down add the missing names to them.
            IotDevices info = new IotDevices();
            var configs = await _businessService.GetDeviceTypeConfigList();
            //  规划权限
            string authSql = "";
            // The permission join is added only when access control is requested and the id is
            // positive; an empty or blank fragment leaves the counts unfiltered.
            if (userAccess && userId > 0)
            {
                var sql1 = await _businessService.GetPermissionSql(userId);
                if (!string.IsNullOrWhiteSpace(sql1))
                {
                    // The fragment is wrapped as a derived table aliased u and matched on station
                    // code, so only stations the user may see are counted.
                    authSql = "inner join (" + sql1 + ")u on sta.code = u.设备编码";
                }
            }

            // Lists the existing dbo base tables whose names match the ledger or real-time
            // patterns, so configurations pointing at missing tables can be skipped instead of
            // failing the union.
            var tables = await _dapper.QueryAsync<string>(@"SELECT table_name FROM INFORMATION_SCHEMA.TABLES
                                    WHERE TABLE_TYPE = 'BASE TABLE' AND TABLE_SCHEMA = 'dbo'
                                    and (Table_name like '设备_台账_%' or table_name like '数据_实时_%')");
            List<string> sqls = new List<string>();
            foreach (var config in configs)
            {
                // A device type is counted only when both its ledger table and its real-time table
                // exist; otherwise it only appears later as an empty entry.
                if (tables.Contains(config.AccountTableName) && tables.Contains(config.RealTimeTableName))
                {
                    // One row per 采集类型 for this device type: total counts ledger codes, online
                    // sums the real-time 是否在线 flag, and deleted stations are excluded through
                    // isnull(sta.是否删除,0)=0.
                    sqls.Add($@"select '{config.DeviceType}' type, count(account.编码) total, sum (是否在线) online,采集类型 protocolType 
                            from scada_station  sta
                            inner join {config.AccountTableName} account on sta.code = account.编码
                            left join {config.RealTimeTableName} real on real.设备编码 = account.编码
                            {authSql}
                            where isnull(sta.是否删除,0)=0 
                            GROUP BY 采集类型");
                }
            }
            // Each generated SELECT has the same column shape, which union all needs in order to
            // stack them into one result.
            string sql = string.Join(" union all \r\n", sqls);
            var details = await _dapper.QueryAsync<DeviceDM>(sql);
            // Sums the totals of every type and protocol row; for example, rows of 80 and 20 give
            // 100.
            info.DeviceTotalCount = details?.Sum(x => x.total);

            //非规划权限，正常统计
            if (info.DeviceTotalCount != null && info.DeviceTotalCount > 0)
            {
                // Rate is online over total as a percentage with two decimals; for totals 80 and
                // 20 with online 60 and 10, 70 * 100.0 / 100 gives "70%".
                info.OnlineRate = Math.Round(details.Sum(x => x.online) * 100.0 / info.DeviceTotalCount.Value, 2) + "%";
                // Rows for one device type can come from several 采集类型 rows, so they are grouped by
                // type and summed.
                info.DeviceTypeDetails = details.GroupBy(x => x.type).Select(x => new CategoryData()
                {
                    Name = x.Key,
                    DeviceCount = x.Sum(y => y.total),
                    OnlieCount = x.Sum(y => y.online)
                }).ToList();

                // Grouped again by protocol across all device types, with MODBUSRTU shown under
                // the label 直采 so it matches the fixed protocol list below.
                info.ProtocolDetails = details.GroupBy(x => x.protocolType).Select(x => new CategoryData()
                {
                    Name = x.Key == "MODBUSRTU" ? "直采" : x.Key,
                    DeviceCount = x.Sum(y => y.total),
                    OnlieCount = x.Sum(y => y.online)
                }).ToList();
            }

            // Adds each of these five protocol names that the query did not return, with only a
            // name, so the display can list them even when nothing uses them.
            foreach (var protocol in new string[] { "MQTT", "OPC", "网关", "无源", "直采" })
            {
                if (!info.ProtocolDetails.Any(x => x.Name == protocol))
                {
                    info.ProtocolDetails.Add(new CategoryData() { Name = protocol });
                }
            }

            // Adds each configured device type that produced no rows, including types skipped
            // because their tables are missing, as a name-only entry.
            foreach (var config in configs)
            {
                if (!info.DeviceTypeDetails.Any(x => x.Name == config.DeviceType))
                {
                    info.DeviceTypeDetails.Add(new CategoryData() { Name = config.DeviceType });
                }
            }

            return info;
        }

        /// <summary>
        /// Returns the camera list from the video service, restricted to the cameras linked to the
        /// user's permitted devices when a permission fragment applies.
        /// </summary>
        public async Task<List<VmsLog>> GetVmsList(int userID, bool userAccess)
        {
            var videoIds = new List<string>();
            var vmsList = new List<VmsLog>();
            // True only when a permission fragment was found; it switches on the id filter and the
            // early empty return below.
            bool hasData = false;
            //  规划权限
            if (userAccess && userID > 0)
            {
                var sql1 = await _businessService.GetPermissionSql(userID);
                if (!string.IsNullOrWhiteSpace(sql1))
                {
                    // Maps permitted device codes to VMSID values through the video attachment
                    // table, giving the camera ids the user may see.
                    string videoSql = $@"select VMSID from 安防_视频设备挂接表 s
                                 inner join ({sql1})u on s.设备编码 = u.设备编码";
                    videoIds = (await _dapper.QueryAsync<string>(videoSql)).ToList();
                    hasData = true;
                }
            }
            // A permission filter that allows no cameras ends here with an empty list, so no HTTP
            // call is made.
            if (hasData && videoIds.Count == 0)
            {
                return vmsList;
            }
            // The base address comes from the gateway lookup for the video service; with no
            // address the method returns an empty list rather than failing.
            var downUrl = await _businessService.GetOcelotDownUrl("pandavms");
            if (string.IsNullOrWhiteSpace(downUrl))
            {
                return vmsList;
            }
            var siteCode = await _businessService.GetSysConfigurateValue("SiteCode");
            // The site code narrows the camera list to this site; it is appended to the query
            // string as read.
            downUrl = downUrl + "/pandavms/camera/list?site-code=" + siteCode;
            // The HTTP helper reports failures through exceptionMsg instead of throwing, so the
            // response is parsed only when the body is non-blank and no error message came back.
            var result = HttpHelper.HttpGet(downUrl, "", out string exceptionMsg);
            ResponseBase<List<VmsLog>> response = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(result) && string.IsNullOrWhiteSpace(exceptionMsg))
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseBase<List<VmsLog>>>(result);
                }
            }
            catch (Exception ex)
            {
                // A body that cannot be parsed is reported as a new exception whose message is the
                // prefix followed by the parser's message.
                throw new Exception("解析视频数据报错：" + ex.Message);
            }
            var vmsList1 = response?.data;
            //过滤权限
            if (hasData)
            {
                // Keeps only cameras whose id is in the permitted VMSID list.
                vmsList1 = vmsList1?.Where(x => videoIds.Contains(x.id)).ToList();
            }
            // Null data or an empty filtered list both end as the same empty list, so callers
            // never receive null.
            if (vmsList1 == null || vmsList1?.Count == 0)
            {
                return vmsList;
            }
            return vmsList1;
        }

        /// <summary>
        /// Computes camera totals, per-protocol and per-factory counts and the online rate from the
        /// same filtered camera list that GetVmsList builds.
        /// </summary>
        public async Task<VmsDevices> GetVmsStatic(int userID, bool userAccess)
        {
            List<string> videoIds = new List<string>();
            VmsDevices info = new VmsDevices();
            bool hasData = false;
            //  规划权限
            if (userAccess && userID > 0)
            {
                var sql1 = await _businessService.GetPermissionSql(userID);
                if (!string.IsNullOrWhiteSpace(sql1))
                {
                    string videoSql = $@"select VMSID from 安防_视频设备挂接表 s
                                 inner join ({sql1})u on s.设备编码 = u.设备编码";
                    videoIds = (await _dapper.QueryAsync<string>(videoSql)).ToList();
                    hasData = true;
                }
            }
            // As in GetVmsList, a permission filter that yields no camera ids returns an empty
            // summary without calling the video service.
            if (hasData && videoIds.Count == 0)
            {
                return info;
            }
            var downUrl = await _businessService.GetOcelotDownUrl("pandavms");
            if (string.IsNullOrWhiteSpace(downUrl))
            {
                return info;
            }
            var siteCode = await _businessService.GetSysConfigurateValue("SiteCode");
            downUrl = downUrl + "/pandavms/camera/list?site-code=" + siteCode;
            var result = HttpHelper.HttpGet(downUrl, "", out string exceptionMsg);
            ResponseBase<List<VmsLog>> response = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(result) && string.IsNullOrWhiteSpace(exceptionMsg))
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseBase<List<VmsLog>>>(result);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("解析视频数据报错：" + ex.Message);
            }
            var vmsList = response?.data;
            //过滤权限
            if (hasData)
            {
                vmsList = vmsList?.Where(x => videoIds.Contains(x.id)).ToList();
            }
            // A missing or empty list returns the summary with no counts and no online rate set.
            if (vmsList == null || vmsList?.Count == 0)
            {
                return info;
            }
            // Select would build the same summary for every camera, but First evaluates only the
            // first projection, so the counts and groupings are computed once over the whole list.
            info = vmsList.Select(x => new VmsDevices()
            {
                deviceTotalCount = vmsList.Count(),

                protocolDetails = vmsList.GroupBy(y => y.protocol).Select(z => new CategoryData()
                {
                    DeviceCount = z.Count(),
                    Name = z.Key,
                    OnlieCount = z.Count(a => a.status == 1)
                }).ToList(),

                factorylDetails = vmsList.GroupBy(y => y.factory).Select(z => new CategoryData()
                {
                    DeviceCount = z.Count(),
                    Name = z.Key,
                    OnlieCount = z.Count(b => b.status == 1)
                }).ToList()
            }).First();

            // A camera counts as online when status equals 1; for example, 6 online out of 8 gives
            // 6 * 100.0 / 8 = "75%".
            if (info.deviceTotalCount > 0)
            {
                info.onlineRate = Math.Round(vmsList.Count(x => x.status == 1) * 100.0 / info.deviceTotalCount.Value, 2) + "%";
            }
            return info;
        }

        /// <summary>
        /// 获取平台概览
        /// </summary>        
        /// <returns></returns>
        public async Task<PlatformSum> GetPlatformSum()
        {
            // Unlike the other statistics here, this overview applies no user permission filter.
            PlatformSum info = new PlatformSum();
            var configs = await _businessService.GetDeviceTypeConfigList();

            List<string> sqls = new List<string>();
            // Same existence check as in GetIotDevieSum, so only device types with both tables
            // present enter the union.
            var tables = await _dapper.QueryAsync<string>(@"SELECT table_name FROM INFORMATION_SCHEMA.TABLES
                            WHERE TABLE_TYPE = 'BASE TABLE' AND TABLE_SCHEMA = 'dbo' 
                            and (Table_name like '设备_台账_%' or table_name like '数据_实时_%')");
            foreach (var config in configs)
            {
                if (tables.Contains(config.AccountTableName) && tables.Contains(config.RealTimeTableName))
                {
                    // The inner query counts sensors per station and 采集类型; the outer query then
                    // sums those per 采集类型, so sensorCount totals sensors while total counts
                    // stations. For example, two stations with 3 and 5 sensors give total 2 and
                    // sensorCount 8.
                    sqls.Add($@"select '{config.DeviceType}' type, count(code) total, sum (是否在线) online, sum(sCount) sensorCount, 采集类型 protocolType 
                            from(
		                            select sta.code, count( sen.id) sCount, 采集类型  
		                            from scada_station  sta
		                            inner join {config.AccountTableName} account on sta.code = account.编码
		                            left join SCADA_Sensor sen on sta.ID = sen.StationID
		                            where isnull(sta.是否删除,0)=0 
		                            GROUP BY sta.code,  采集类型
                            ) t 
                            left join {config.RealTimeTableName} real on real.设备编码 = t.code
                            GROUP BY 采集类型");
                }
            }
            // The rows are stacked with union all, as in GetIotDevieSum, so each type and protocol
            // pair is its own row to group below.
            string sql = string.Join(" union all \r\n", sqls);
            var details = await _dapper.QueryAsync<DeviceDM>(sql);

            // Totals and online counts are summed over every type and protocol row; both stay null
            // if the query returns null.
            info.DeviceTotalCount = details?.Sum(x => x.total);
            info.DeviceOnlineCount = details?.Sum(x => x.online);

            //非规划权限，正常统计
            if (info.DeviceTotalCount != null && info.DeviceTotalCount > 0)
            {
                info.OnlineRate = Math.Round(details.Sum(x => x.online) * 100.0 / info.DeviceTotalCount.Value, 2) + "%";

                // Each device type gets its own rate; a type whose summed total is zero keeps
                // OnlineRate unset, so there is no division by zero.
                info.DeviceTypeDetails = details.GroupBy(x => x.type).Select(x =>
                {
                    DeviceTypeDetail z = new DeviceTypeDetail();
                    z.deviceCount = x.Sum(y => y.total);
                    if (z.deviceCount > 0)
                    {
                        z.OnlineRate = Math.Round(x.Sum(y => y.online) * 100.0 / z.deviceCount.Value, 2) + "%";
                    }
                    z.deviceType = x.Key;
                    z.sensorCount = x.Sum(y => y.sensorCount);
                    return z;
                }).ToList();

                // Protocol rows are grouped across device types, with MODBUSRTU relabelled 直采 as
                // in GetIotDevieSum.
                info.ProtocolDetails = details.GroupBy(x => x.protocolType).Select(x => new CategoryData()
                {
                    Name = x.Key == "MODBUSRTU" ? "直采" : x.Key,
                    DeviceCount = x.Sum(y => y.total),
                    OnlieCount = x.Sum(y => y.online)
                }).ToList();
            }

            // Name-only entries make each of the five protocol names appear even with no devices.
            foreach (var protocol in new string[] { "MQTT", "OPC", "网关", "无源", "直采" })
            {
                if (!info.ProtocolDetails.Any(x => x.Name == protocol))
                {
                    info.ProtocolDetails.Add(new CategoryData() { Name = protocol });
                }
            }

            // Configured device types with no rows get an entry holding only deviceType, so counts
            // and rate stay unset.
            foreach (var config in configs)
            {
                if (!info.DeviceTypeDetails.Any(x => x.deviceType == config.DeviceType))
                {
                    info.DeviceTypeDetails.Add(new DeviceTypeDetail() { deviceType = config.DeviceType });
                }
            }

            // sp_spaceused returns the database size as text with a unit, which is read from the
            // first row here.
            var dbsize = await _dapper.QueryFirstOrDefaultAsync<NameSpace>($"exec sp_spaceused;");
            info.DataSize = dbsize.database_size;//20520.56 MB
                                                 //20521.56 GB
            var size = DBTool.ToDouble(info.DataSize.Split(' ')[0], 2);
            // Above 1024 the value is shown in GB: 20520.56 / 1024 gives about 20.04 GB. Smaller
            // values keep the text from sp_spaceused.
            if (size > 1024)
            {
                info.DataSize = DBTool.ToDouble(size / 1024, 2) + " GB";
            }

            //今日新增数据量
            if (await _dapper.ExistTable("系统_数据库"))
            {
                // Reads at most the two newest snapshots dated from yesterday's date onward,
                // newest first.
                string sql1 = "select  top 2 * from 系统_数据库 where static_date >= '" + DBTool.ToDateString(DateTime.Now.AddDays(-1), "yyyy-MM-dd") + "' order by static_date desc";
                var sizeInfos = await _dapper.QueryAsync<DataBaseSize>(sql1);
                decimal? lastDay = sizeInfos?.FirstOrDefault()?.database_size;
                decimal? nextDay = sizeInfos?.LastOrDefault()?.database_size;

                // Newest minus older gives the growth in MB; one row makes both ends the same and
                // gives 0, and no rows give null, leaving the field unset.
                decimal? size2 = lastDay - nextDay;
                if (size2 != null)
                {
                    info.TodayIncrese = size2 + " MB";
                }
            };
            return info;
        }

        /// <summary>
        /// 性能监控
        /// </summary>
        /// <returns></returns>
        public PerformaceMonitor PerformanceMonitoring()
        {
            // Reads processor, memory and disk figures from one SystemInfo instance.
            var sys = new SystemInfo();
            PerformaceMonitor info = new PerformaceMonitor();

            // Blocks the calling thread for half a second between creating SystemInfo and reading
            // its values.
            System.Threading.Thread.Sleep(500);

            info.Cpu = Math.Round(sys.CpuLoad, 2) + "%";

            // Used memory as a share of physical memory; for example, 16 GB physical with 4 GB
            // available gives 12 * 100 / 16 = "75%".
            info.Memory = Math.Round((sys.PhysicalMemory - sys.MemoryAvailable) * 100d / sys.PhysicalMemory, 2) + "%";

            // The values are divided by 1024 and labelled KB, so the code treats the read and
            // write counters as bytes per second.
            var r = sys.PcRead / 1024f;
            var w = sys.PcWrite / 1024f;

            // At 1000 KB or more the rate switches to MB; for example, 2,097,152 bytes gives r =
            // 2048 and "2.00 MB/秒".
            info.ReadRate = r >= 1000 ? ((r / 1024f).ToString("F2") + " MB/秒") : r.ToString("F2") + " KB/秒";
            info.WriteRate = w >= 1000 ? ((w / 1024f).ToString("F2") + " MB/秒") : w.ToString("F2") + " KB/秒";

            return info;
        }

        /// <summary>
        /// 获取设备接受日志
        /// </summary>
        /// <param name="type">设备类型 视频 物联  平台 门禁</param>
        /// <param name="dateFrom">接受时间开始</param>
        /// <param name="dateTo">接受时间结束</param>
        /// <param name="name">设备名称</param>  
        /// <param name="subclass">设备类型 海康 协议</param>      
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public async Task<PagedList<DeviceReceiveLog>> GetDeviceReciveLog(string type, string subclass, DateTime? dateFrom, DateTime? dateTo, string name, int userID, bool userAccess
            , int pageIndex = 1, int pageSize = 20)
        {
            // Collects rows from up to three sources (database, video service, platform service)
            // and adds each source's total to count.
            List<DeviceReceiveLog> list = new List<DeviceReceiveLog>();
            int count = 0;
            string where = "";
            // The date range becomes a where fragment shared by the 物联 and 门禁 queries, so both
            // sources use the same bounds.
            if (dateFrom != null)
            {
                where += " and 录入时间 >= '" + DBTool.ToDateString(dateFrom, "yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (dateTo != null)
            {
                where += " and 录入时间 <= '" + DBTool.ToDateString(dateTo, "yyyy-MM-dd HH:mm:ss") + "'";
            }
            // With no type, every source is read as its first 2000 rows so the merged list can be
            // sorted across sources; with a type, the requested page is passed straight to that
            // one source.
            int pageSize1 = string.IsNullOrWhiteSpace(type) ? 2000 : pageSize;
            int index1 = string.IsNullOrWhiteSpace(type) ? 1 : pageIndex;
            string subclassWhere = "";
            string subclassWhere2 = "";
            // subclass filters a different column per source: 设备类型 for 物联 and 门禁品牌 for 门禁, and it
            // does neither for other types.
            if (!string.IsNullOrWhiteSpace(subclass))
            {
                if (type == "物联")
                {
                    subclassWhere = " and 设备类型 = @subclass";
                }
                else if (type == "门禁")
                {
                    subclassWhere2 = " and 门禁品牌 = @subclass";
                }
            }
            // The name filter is added to both database queries; its value is wrapped in % signs
            // where the parameters are passed.
            if (!string.IsNullOrWhiteSpace(name))
            {
                subclassWhere += " and Name like @name";
                subclassWhere2 += " and 设备名称 like @name";
            }

            // One stopwatch is stopped and restarted between sections, so each section's time is
            // logged separately in a single log entry.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            StringBuilder logBuilder = new StringBuilder();

            string userSql = "";
            string userSql2 = "";
            List<string> videoIds = new List<string>();
            bool hasData = false;
            //  规划权限
            if (userAccess && userID > 0)
            {
                var sql1 = await _businessService.GetPermissionSql(userID);
                if (!string.IsNullOrWhiteSpace(sql1))
                {
                    // 物联 rows join the permission fragment on station code, and 门禁 rows join it on
                    // 父设备编码.
                    userSql = "inner join (" + sql1 + ")u on sta.code = u.设备编码";
                    userSql2 = "inner join (" + sql1 + ")u on s.父设备编码 = u.设备编码";
                    string videoSql = $@"select VMSID from 安防_视频设备挂接表 s
                                 inner join ({sql1})u on s.设备编码 = u.设备编码";
                    videoIds = (await _dapper.QueryAsync<string>(videoSql)).ToList();
                    hasData = true;
                }
            }

            #region 物联、门禁
            // Both queries return the same columns in the same order, and CONVERT style 20 formats
            // time as yyyy-mm-dd hh:mi:ss, which the union and the later string sort on time both
            // need.
            var iotSql = $@"select '物联' type, config.设备类型 content, 采集类型 protocal,  Name, GUID , 采集频率 frequency, 
                            CONVERT(varchar(100), 录入时间, 20) time, code from SCADA_Station sta 
                            inner join 配置_物联设备类型配置表 config on sta.LedgerID = config.ID
                            {userSql}
                            where  1=1 {where}  {subclassWhere}";

            // 门禁 rows get a fixed frequency of 60 and an empty code, and deleted entries are
            // excluded.
            var doorSql = $@"select '门禁' type,  设备型号 content,接入协议 protocal,设备名称 Name, 序列号 GUID, 60 frequency, 
                            CONVERT(varchar(100), 录入时间, 20) time, '' code  from 安防_门禁设备表 s
                            {userSql2}
                            where 是否删除=0 {where}  {subclassWhere2}";
            string sql = "";
            // No type combines both queries; 物联 or 门禁 picks one; any other type leaves the SQL
            // empty and skips the database.
            if (string.IsNullOrWhiteSpace(type))
            {
                sql = iotSql + "\r\n union \r\n" + doorSql;
            }
            else if (type == "物联")
            {
                sql = iotSql;
            }
            else if (type == "门禁")
            {
                sql = doorSql;
            }
            else
            {
                sql = "";
            }
            if (sql != "")
            {
                // The paged query sorts by time descending; subclass and name travel as parameters
                // that match @subclass and @name in the fragments above.
                var result1 = await _dapper.QueryPageAsync<DeviceReceiveLog>(sql, " time desc", index1, pageSize1, new { subclass, name = "%" + name + "%" });
                list.AddRange(result1.list);
                count += result1.TotalCount;
            }

            #endregion

            stopwatch.Stop();
            logBuilder.AppendLine("物联、门禁耗时：" + stopwatch.ElapsedMilliseconds);
            stopwatch.Restart();

            #region 视频
            // The video call runs when type is empty, or when type is 视频 and either no permission
            // filter applies or it yielded at least one camera id.
            if (string.IsNullOrWhiteSpace(type) || type == "视频" && ((hasData && videoIds.Any()) || !hasData))
            {
                var downUrl = await _businessService.GetOcelotDownUrl("pandavms");
                if (!string.IsNullOrWhiteSpace(downUrl))
                {
                    var siteCode = await _businessService.GetSysConfigurateValue("SiteCode");
                    // Dates, factory and name go to the video service in the query string; factory
                    // and name are escaped, and null becomes an empty value.
                    downUrl = downUrl + "/pandavms/camera/list?site-code=" + siteCode + "&startTime=" + Tools.ToTimeString(dateFrom, "yyyy-MM-dd HH:mm:ss") + "&endTime=" + Tools.ToTimeString(dateTo, "yyyy-MM-dd HH:mm:ss") + "&factory=" + Uri.EscapeDataString(subclass ?? "") + "&name=" + Uri.EscapeDataString(name ?? "");
                    var result = HttpHelper.HttpGet(downUrl, "", out string exceptionMsg);
                    logBuilder.AppendLine("视频调用地址：" + downUrl);
                    if (!string.IsNullOrWhiteSpace(result) && string.IsNullOrWhiteSpace(exceptionMsg))
                    {
                        ResponseBase<List<VmsLog>> response = null;
                        try
                        {
                            // Unlike GetVmsList, a parse failure here is swallowed and the video
                            // section adds nothing.
                            response = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseBase<List<VmsLog>>>(result);
                        }
                        catch
                        {
                        }
                        if (response != null)
                        {
                            if (response.data?.Count > 0)
                            {
                                var vms = response.data;
                                //过滤权限
                                if (hasData)
                                {
                                    // Cameras outside the permitted VMSID list are dropped, the
                                    // same filter GetVmsList uses.
                                    vms = vms?.Where(x => videoIds.Contains(x.id)).ToList();
                                }
                                if (vms != null && vms.Count > 0)
                                {
                                    // Cameras become log rows with frequency "0" and created_at in
                                    // the same timestamp format as the database rows.
                                    var vmslist = vms?.Select(x => new DeviceReceiveLog()
                                    {
                                        type = "视频",
                                        name = x.name,
                                        content = x.factory + " " + x.device_type,
                                        frequency = "0",
                                        guid = x.address,
                                        protocal = x.protocol,
                                        time = DBTool.ToDateString(x.created_at, "yyyy-MM-dd HH:mm:ss")
                                    }).ToList();

                                    list.AddRange(vmslist.OrderByDescending(x => x.time));
                                    // The video service is not paged here, so the whole filtered
                                    // camera list is added and counted.
                                    count += vms.Count;
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            stopwatch.Stop();
            logBuilder.AppendLine("视频耗时：" + stopwatch.ElapsedMilliseconds);
            stopwatch.Restart();

            #region 平台
            // The platform section runs only for an empty type or 平台; permission is left to the
            // remote service, which receives userID and userAccess.
            if (string.IsNullOrWhiteSpace(type) || type == "平台")
            {
                var downUrl = await _businessService.GetOcelotDownUrl("CivData");
                if (!string.IsNullOrWhiteSpace(downUrl))
                {
                    // subclass is sent as SourceId only for type 平台; the name is sent as QueryInfo
                    // in both cases that reach this block.
                    string sourceId = type == "平台" ? subclass : "";
                    string queryInfo = type == "平台" || string.IsNullOrWhiteSpace(type) ? name : "";
                    logBuilder.AppendLine("平台调用地址：" + downUrl + "/DLTask/GetTaskList");
                    // Sends the same page size and index that the database query used, so the
                    // platform page lines up with the paging rule above.
                    var result = HttpHelper.HttpGet(downUrl + $"/DLTask/GetTaskList?QueryInfo={Uri.EscapeDataString(queryInfo ?? "")}&SourceId={Uri.EscapeDataString(sourceId ?? "")}&PageSize={pageSize1}&Current={index1}&dateFrom={Tools.ToTimeString(dateFrom, "yyyy-MM-dd HH:mm:ss")}&dateTo={Tools.ToTimeString(dateTo, "yyyy-MM-dd HH:mm:ss")}&userID={userID}&userAccess={userAccess}"
                        , "", out string exc);
                    if (!string.IsNullOrWhiteSpace(result) && string.IsNullOrWhiteSpace(exc))
                    {
                        var result1 = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseBase<CivResponse>>(result);

                        // count adds the remote total, not the length of the returned page, so the
                        // overall count covers rows beyond this page.
                        if (result1.data != null && result1.data.total > 0)
                        {
                            // Platform tasks become log rows with frequency "3600", the job id as
                            // guid and the group name as userName.
                            var list1 = result1.data.list.Select(x => new DeviceReceiveLog()
                            {
                                type = "平台",
                                name = x.taskName,
                                content = x.sourceName,
                                frequency = "3600",
                                guid = x.jobId,
                                protocal = x.sourceType,
                                time = DBTool.ToDateString(x.createTime, "yyyy-MM-dd HH:mm:ss"),
                                userName = x.groupName
                            }).ToList();
                            list.AddRange(list1.OrderByDescending(x => x.time));
                            count += result1.data.total;
                        }
                    }
                }
            }
            #endregion

            stopwatch.Stop();
            logBuilder.AppendLine("平台耗时：" + stopwatch.ElapsedMilliseconds);
            LogHelper.Info(logBuilder.ToString());

            PagedList<DeviceReceiveLog> data = null;

            // With a type, the rows come from one paged source and keep their order; with none,
            // all sources are sorted together by the time string, which sorts by date because
            // every source uses yyyy-MM-dd HH:mm:ss.
            if (!string.IsNullOrWhiteSpace(type))
            {
                data = new PagedList<DeviceReceiveLog>(list, pageIndex, pageSize, count, false, "");
            }
            else
            {
                //全部数据排序
                data = new PagedList<DeviceReceiveLog>(list.OrderByDescending(x => x.time).ToList(), pageIndex, pageSize, count, false, "");
            }

            return data;
        }

        /// <summary>
        /// 获取设备接受日志查询条件
        /// </summary>
        /// <returns></returns>
        public async Task<List<LogSelect>> GetLogSelect()
        {
            List<LogSelect> list = new List<LogSelect>();

            // Device type names from configuration serve as both key and value, matching the 设备类型
            // filter that subclass applies for 物联.
            var type1 = await _businessService.GetDeviceTypeConfigList();
            list.Add(new LogSelect()
            {
                type = "物联",
                select = type1.Select(x => new SelectItem { key = x.DeviceType, value = x.DeviceType }).ToList()
            });

            // Fixed 门禁 brand names, used as both key and value for the 门禁品牌 filter.
            var type3 = new List<string> { "海康威视", "宇视", "中控" };
            list.Add(new LogSelect()
            {
                type = "门禁",
                select = type3.Select(x => new SelectItem { key = x, value = x }).ToList()
            });
            // Unlike the other groups, video options carry a key that differs from the displayed
            // value.
            var type2 = new List<SelectItem>() {
                new SelectItem() { key="Hikvision",value="海康威视" },
                new SelectItem() { key="Dahua",value="大华" },
                new SelectItem() { key="Yushi",value="宇视" }
            };
            list.Add(new LogSelect()
            {
                type = "视频",
                select = type2
            });

            // The platform group is added only when the gateway address exists, the call succeeds
            // and data is non-null.
            var downUrl1 = await _businessService.GetOcelotDownUrl("CivData");

            if (!string.IsNullOrWhiteSpace(downUrl1))
            {
                var result = HttpHelper.HttpGet(downUrl1 + $"/DBConnection/SelectDbConnectionList?connectionType=2", "", out string exceptionMsg);
                if (!string.IsNullOrWhiteSpace(result) && string.IsNullOrWhiteSpace(exceptionMsg))
                {
                    var result1 = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseBase<List<CivDataDbType>>>(result);
                    if (result1.data != null)
                    {
                        list.Add(new LogSelect()
                        {
                            type = "平台",
                            select = result1.data.Select(x => new SelectItem { key = x.id, value = x.connectionName }).ToList()
                        });
                    }
                }
            }

            return list;
        }
    }
}
