/*
 * Builds one configuration per instance: appsettings.json overlaid with in-memory keys that point
 * the workflow database, the file root and the temp path into a private temp folder, and every
 * service URL at one in-process platforms host. The program's own registration builds a provider,
 * and a single scope opened from it serves every Get, so Sql, SetConfig, AddDictionary and
 * AddDeviceType all share that scope's IDapperService and IMemoryCache. The platforms host starts
 * once per process on the first constructor call and is shared by all instances. Dispose releases
 * the scope, then the provider, then the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Panda.Common;
using Xunit;

// ConfigHelper and ConfigPath are static, as the program has them: one fixture at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Panda.Monitor.Tests
{
    /// <summary>
    /// A fresh database file (from db/schema.sql, through the SQL Server stand-in) per test class, the services from the
    /// program's own registration pointed at it, and the other servers' stand-in running in this process.
    /// </summary>
    public class MonitorFixture : IDisposable
    {
        /// <summary>
        /// Lazy runs StartPlatforms only once per process, on the first PlatformsUrl read inside
        /// the constructor, so every fixture instance and test class shares one running host.
        /// </summary>
        private static readonly Lazy<string> platforms = new Lazy<string>(StartPlatforms);

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each instance gets its own folder.
        /// Nothing here creates the folder.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "panda-monitor-tests", Guid.NewGuid().ToString("N"));
        public string PlatformsUrl => platforms.Value;
        public IConfiguration Configuration { get; }
        public ServiceProvider Provider { get; }
        private readonly IServiceScope scope;

        public MonitorFixture()
        {
            // Sources added later win for the same key, so these in-memory entries replace any
            // appsettings.json values. The database file and the files and temp paths all land
            // under Folder.
            Configuration = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["ConfCenter:WorkflowConnectionString"] = $"Database=PandaWorkflow;File={Folder}/PandaWorkflow.db;Schema=db/schema.sql",
                    ["ConfCenter:Root"] = Path.Combine(Folder, "files"),
                    ["ConfCenter:CityTempSolutionPath"] = Path.Combine(Folder, "temp"),
                    ["ServiceUrls:IotPlatform"] = PlatformsUrl + "/iot",
                    ["ServiceUrls:OriginalMaintain"] = PlatformsUrl + "/iot/OriginalMaintain",
                    ["ServiceUrls:Ocelot"] = PlatformsUrl,
                    ["ServiceUrls:pandavms"] = PlatformsUrl,
                    ["ServiceUrls:CivData"] = PlatformsUrl + "/CivData",
                })
                .Build();
            var services = new ServiceCollection();
            // The property is typed IConfiguration, so it is registered as IConfiguration.
            services.AddSingleton(Configuration);
            services.AddLogging();
            services.AddPandaCommon(Configuration);
            Provider = services.BuildServiceProvider();
            // One scope for the fixture's lifetime, so scoped services returned by Get are the
            // same objects for every test in the class.
            scope = Provider.CreateScope();
        }

        /// <summary>A service of this fixture's scope.</summary>
        public T Get<T>() => scope.ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// Returns ExecuteAsync's count. Members of the anonymous param object bind to the @-names
        /// in the SQL.
        /// </summary>
        public Task<int> Sql(string sql, object param = null) => Get<IDapperService>().ExecuteAsync(sql, param);

        /// <summary>A value of 配置_系统信息表 (SiteCode, 设备状态优先级, 报警版本, 物联平台报警, 物联平台IP …).</summary>
        public async Task SetConfig(string name, string value)
        {
            // Deleting before inserting leaves exactly one enabled row per name, however often a
            // value is set.
            await Sql("DELETE FROM [配置_系统信息表] WHERE [配置项名称] = @name", new { name });
            await Sql("INSERT INTO [配置_系统信息表] ([配置项名称], [配置项值], [是否启用]) VALUES (@name, @value, 1)", new { name, value });
        }

        /// <summary>An entry of the maintenance dictionary: node, child name and value.</summary>
        public async Task AddDictionary(string node, string name, string value)
        {
            // The root node is the row with PARENTID -1. The INSERT after ?? runs only when the
            // lookup yields null, and its SCOPE_IDENTITY becomes the parent of the new child.
            var parentId = await Get<IDapperService>().ExecuteScalarAsync<int?>("SELECT [NODEID] FROM [SYSDATADICTIONARY] WHERE [NODENAME] = @node AND [PARENTID] = -1", new { node })
                ?? await Get<IDapperService>().ExecuteScalarAsync<int>("INSERT INTO [SYSDATADICTIONARY] ([NODENAME], [PARENTID]) VALUES (@node, -1); SELECT SCOPE_IDENTITY()", new { node });
            await Sql("INSERT INTO [SYSDATADICTIONARY] ([NODENAME], [NODEVALUE], [PARENTID]) VALUES (@name, @value, @parentId)", new { name, value, parentId });
        }

        /// <summary>
        /// A device type as 配置_物联设备类型配置表 describes it: its config row and its ledger, real-time, history and
        /// statistics tables (columns of db.md part 2), a point table with one entry per indicator, sensor types and,
        /// per device code, a ledger row, a SCADA_Station row and its sensors.
        /// </summary>
        public async Task<int> AddDeviceType(string type, string[] indicators, string[] codes, string parentType = null)
        {
            // Each indicator becomes ", [name] float NULL". For {"压力","流量"} that is ", [压力] float
            // NULL, [流量] float NULL", which follows the fixed columns directly. No indicators
            // gives an empty string.
            var indicatorColumns = string.Concat(indicators.Select(i => $", [{i}] float NULL"));
            await Sql($@"CREATE TABLE [设备_台账_{type}] ([ID] int IDENTITY(1,1) PRIMARY KEY, [编码] nvarchar(100), [设备名称] nvarchar(100),
                [设备简称] nvarchar(100), [父设备编码] nvarchar(100), [是否删除] int, [坐标位置] nvarchar(100), [录入时间] datetime,
                [设备分类] nvarchar(50), [详细地址] nvarchar(255), [风貌图] nvarchar(1000), [视频缩略图] nvarchar(255), [GIS编码] nvarchar(100),
                [第三方编码] nvarchar(100), [画板名称] nvarchar(100), [采集编码] nvarchar(100), [顺序] int)");
            // The real-time and history tables get one float column per indicator. The statistics
            // table below instead keeps one row per indicator, period and type.
            await Sql($@"CREATE TABLE [数据_实时_{type}] ([ID] int IDENTITY(1,1) PRIMARY KEY, [设备编码] nvarchar(100), [更新时间] datetime,
                [采集时间] datetime, [是否在线] int, [是否报警] int, [在线时长] int{indicatorColumns})");
            await Sql($@"CREATE TABLE [数据_历史_{type}] ([ID] int IDENTITY(1,1) PRIMARY KEY, [设备编码] nvarchar(100), [采集时间] datetime,
                [是否在线] int{indicatorColumns})");
            await Sql($@"CREATE TABLE [数据_统计_{type}] ([ID] int IDENTITY(1,1) PRIMARY KEY, [设备编码] nvarchar(100), [指标名称] nvarchar(100),
                [统计周期] nvarchar(10), [统计时间] nvarchar(16), [统计类型] nvarchar(10), [统计值] float, [统计值发生时间] datetime, [更新时间] datetime)");
            // The config row names the four tables just created and the scheme type+"点表".
            // PointAddress gets the same name next, so the two are tied only by that string.
            var configId = await Get<IDapperService>().ExecuteScalarAsync<int>(@"INSERT INTO [配置_物联设备类型配置表]
                ([设备类型], [父类型名称], [分组名称], [台账表名], [实时数据表名], [历史数据表名], [统计数据表名], [地址方案名])
                VALUES (@type, @parentType, @type, @ledger, @real, @history, @statistic, @scheme); SELECT SCOPE_IDENTITY()",
                new { type, parentType, ledger = $"设备_台账_{type}", real = $"数据_实时_{type}", history = $"数据_历史_{type}", statistic = $"数据_统计_{type}", scheme = type + "点表" });
            var schemeId = await Get<IDapperService>().ExecuteScalarAsync<int>(
                "INSERT INTO [PointAddress] ([FName], [FVersion], [FIsDelete]) VALUES (@name, @name, 0); SELECT SCOPE_IDENTITY()", new { name = type + "点表" });
            // The zero-based position fills both 排序 and sort. Each indicator also gets its own
            // sensor type with two decimals and unit MPa.
            foreach (var (indicator, index) in indicators.Select((x, i) => (x, i)))
            {
                var sensorTypeId = await Get<IDapperService>().ExecuteScalarAsync<int>(
                    "INSERT INTO [SCADA_SensorType] ([Name], [DecimalPoint], [Unit]) VALUES (@indicator, 2, 'MPa'); SELECT SCOPE_IDENTITY()", new { indicator });
                await Sql(@"INSERT INTO [PointAddressEntry] ([版本id], [名称], [传感器类型id], [是否激活], [是否归档], [是否写入], [是否删除], [排序], [sort])
                    VALUES (@schemeId, @indicator, @sensorTypeId, 1, 1, 0, 0, @index, @index)", new { schemeId, indicator, sensorTypeId, index });
            }
            // For each device code this adds a ledger row, a station linked to the config row
            // (LedgerID) and the scheme, and that station's sensors.
            foreach (var code in codes)
            {
                await Sql($@"INSERT INTO [设备_台账_{type}] ([编码], [设备名称], [是否删除], [坐标位置], [录入时间], [详细地址])
                    VALUES (@code, @name, 0, '120.1,30.2', GETDATE(), '一号路')", new { code, name = code + "号" + type });
                var stationId = await Get<IDapperService>().ExecuteScalarAsync<int>(@"INSERT INTO [SCADA_Station]
                    ([Name], [Code], [LedgerID], [LedgerTable], [AddrSchemeID], [是否删除], [录入时间]) VALUES (@name, @code, @configId, @ledger, @schemeId, 0, GETDATE());
                    SELECT SCOPE_IDENTITY()", new { name = code + "号" + type, code, configId, ledger = $"设备_台账_{type}", schemeId });
                // INSERT … SELECT makes one sensor per point entry of this scheme, so it must come
                // after the indicator loop has filled PointAddressEntry.
                await Sql(@"INSERT INTO [SCADA_Sensor] ([Name], [StationID], [SensorTypeID], [PointAddressID], [是否删除])
                    SELECT e.[名称], @stationId, e.[传感器类型id], e.[Id], 0 FROM [PointAddressEntry] e WHERE e.[版本id] = @schemeId", new { stationId, schemeId });
            }
            ((MemoryCache)Get<IMemoryCache>()).Clear();
            // The cache was cleared just before, so services that cached device types reload them
            // and see the new type. The id returned is the 配置_物联设备类型配置表 row's.
            return configId;
        }

        /// <summary>
        /// Port 0 lets the OS choose a free port next to the fixed 10021. Start blocks until the
        /// host listens. The address returned is the first one not on 10021, with its trailing
        /// slash removed so that PlatformsUrl + "/iot" has a single slash.
        /// </summary>
        private static string StartPlatforms()
        {
            var app = Platforms.Program.Build(new[] { "--urls=http://127.0.0.1:0;http://127.0.0.1:10021" });
            app.StartAsync().GetAwaiter().GetResult();
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses
                .First(a => !a.EndsWith(":10021")).TrimEnd('/');
        }

        public void Dispose()
        {
            // The scope goes before the provider that created it. An IOException while deleting
            // the folder is swallowed; other exceptions still propagate.
            scope.Dispose();
            Provider.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
