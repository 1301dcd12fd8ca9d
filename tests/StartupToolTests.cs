/*
 * Runs IoT pass-through calls against the in-process platforms host the fixture's URLs point at,
 * the program's start-up schema upgrade and cache loading on a separate app and database file,
 * Excel reading and PDF conversion, and the conversion and statistics extension methods. The
 * start-up test replaces static settings and logging, so it restores the fixture's values
 * afterwards. All tests of the class share one fixture database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Panda.Common;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J76–J80: IoT pass-through, start-up tasks, file and conversion helpers.</summary>
    public class StartupToolTests : IClassFixture<MonitorFixture>
    {
        private readonly MonitorFixture fixture;

        public StartupToolTests(MonitorFixture fixture) => this.fixture = fixture;

        [Fact]
        public async Task J76_IotCallsFillThePlaceholdersAndReachInfluxdbOnThePlatformIp()
        {
            var iot = fixture.Get<IIotService>();
            // Each dictionary key in the content is replaced by its value: ":Site" by "\"J76\"" (a
            // JSON string) and ":CaseId" by 7 (a number). The expected info string shows both
            // substitutions.
            var status = await iot.IotInternalcall("ActionAlert", "{\"SiteCode\":\":Site\",\"CaseId\":\":CaseId\",\"ActionName\":\"update\"}",
                new Dictionary<string, string> { { ":Site", "\"J76\"" }, { ":CaseId", "7" } });
            Assert.Equal("0000", status.statusCode);
            Assert.Equal("站点J76启用的报警方案：7", status.info);

            // The first call runs before 物联平台IP exists in this class's database; the same call
            // succeeds once SetConfig adds it. These asserts must therefore stay in this order.
            var bad = await Assert.ThrowsAsync<Exception>(() => iot.IotInternalCallInfluxdb("J76/query", "x"));
            Assert.StartsWith("调用物联方法【J76/query】失败：", bad.Message);
            await fixture.SetConfig("物联平台IP", "127.0.0.1");
            var answer = JObject.Parse(await iot.IotInternalCallInfluxdb("J76/query", "select last(压力) from P1"));
            Assert.Equal("J76/query", (string)answer["url"]);
            Assert.Equal("select last(压力) from P1", (string)answer["query"]);
        }

        [Fact]
        public async Task J76_EmptyContentIsRefusedBeforeAnyCall()
        {
            // Content of only a space counts as empty.
            var ex = await Assert.ThrowsAsync<Exception>(() => fixture.Get<IIotService>().IotInternalcall("ActionAlert", " "));
            Assert.Equal("content内容不能为空!", ex.Message);
        }

        [Fact]
        public async Task J77_J78_StartUpUpgradesTheSchemaAndLoadsTheCommonCache()
        {
            // The command-line argument points this app at its own startup.db, so the fixture's
            // database is left alone.
            var app = Program.Build(new[] { $"--ConfCenter:WorkflowConnectionString=Database=PandaWorkflow;File={fixture.Folder}/startup.db;Schema=db/schema.sql" });
            try
            {
                var db = app.Services.CreateScope().ServiceProvider.GetRequiredService<IDapperService>();
                // The tables as an older release has them: no permission table, no upgraded columns, no 水质化验指标明细表.
                await db.ExecuteAsync(@"DROP TABLE [配置_设备类型权限关系表]; DROP TABLE [水质化验指标明细表];
                    DROP TABLE [水质采样方案配置表]; CREATE TABLE [水质采样方案配置表] ([ID] int IDENTITY(1,1) PRIMARY KEY, [方案名称] nvarchar(50));
                    DROP TABLE [SCADA_SensorType]; CREATE TABLE [SCADA_SensorType] ([ID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(50));
                    DROP TABLE [配置_设备监控模型配置表]; CREATE TABLE [配置_设备监控模型配置表] ([ID] int IDENTITY(1,1) PRIMARY KEY, [设备类型] nvarchar(50));
                    DROP TABLE [PointAddressEntry]; CREATE TABLE [PointAddressEntry] ([Id] int IDENTITY(1,1) PRIMARY KEY, [名称] nvarchar(50));
                    INSERT INTO [配置_物联设备类型配置表] ([设备类型]) VALUES ('二供泵房'), ('水厂');
                    INSERT INTO [配置_系统信息表] ([配置项名称], [配置项值], [是否启用]) VALUES ('SiteCode', 'S1', 1), ('设备状态优先级', '报警,离线,正常', 1)");

                await Program.StartUp(app);

                // After the downgrade and StartUp, the missing permission table is recreated,
                // 水质化验指标明细表 stays absent, and the upgraded columns are added. ExistColumns gives
                // back the names found, here both.
                Assert.True(await db.ExistTable("配置_设备类型权限关系表"));
                Assert.False(await db.ExistTable("水质化验指标明细表"));
                Assert.Equal("方案编码,适用范围", await db.ExistColumns("水质采样方案配置表", "方案编码,适用范围"));
                Assert.True(await db.ExistColumn("SCADA_SensorType", "指标类型"));
                Assert.True(await db.ExistColumn("配置_设备监控模型配置表", "历史曲线指标"));
                Assert.True(await db.ExistColumn("PointAddressEntry", "状态指标"));

                var cache = app.Services.GetRequiredService<IMemoryCache>();
                // The cache keys are filled from the rows inserted above, and the device types
                // keep their insertion order.
                Assert.Equal(new[] { "二供泵房", "水厂" }, cache.Get<List<IotDeviceTypeConfig>>("allTypeList").Select(c => c.DeviceType));
                Assert.Equal("报警,离线,正常", cache.Get<string>("priority"));
                Assert.Equal("S1", cache.Get<string>("siteCode"));
            }
            finally
            {
                // This runs in finally, so the static settings and logger are restored even when
                // an assert fails.
                await app.DisposeAsync();
                // The program's start set the static settings and log: back to this fixture's.
                ConfigHelper.Init(fixture.Configuration);
                LogHelper.LoggerFactory = fixture.Provider.GetService<ILoggerFactory>();
            }
        }

        [Fact]
        public void J79_ExcelIsReadIntoATableAndConvertedToPdf()
        {
            var xlsx = Path.Combine(fixture.Folder, "设备.xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("设备");
            // The first row holds the headers, and the other two are data rows.
            var rows = new[] { new[] { "编码", "名称" }, new[] { "BF001", "一号泵房" }, new[] { "BF002", "二号泵房" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < 2; c++)
                {
                    row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            // File.Create throws if the directory is missing, and the fixture does not create
            // Folder itself.
            Directory.CreateDirectory(fixture.Folder);
            using (var file = File.Create(xlsx))
            {
                book.Write(file);
            }

            // The header row becomes the column names and the remaining rows become data rows.
            var table = FileTool.ReaderFileToDataTable(File.OpenRead(xlsx));
            Assert.Equal(new[] { "编码", "名称" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "BF001|一号泵房", "BF002|二号泵房" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["编码"] + "|" + r["名称"]));

            var pdf = Path.Combine(fixture.Folder, "设备.pdf");
            FileTool.ExcelToPdf(xlsx, pdf);
            // ASCII decoding is enough to find the %PDF header and the hex cell codes.
            var text = File.ReadAllText(pdf, Encoding.ASCII);
            Assert.StartsWith("%PDF", text);
            // The cells are written as UCS-2 codes.
            Assert.Contains(string.Concat("二号泵房".Select(ch => ((int)ch).ToString("X4"))), text);
            // The path is ConfCenter:Root, which the fixture set to Folder/files, followed by
            // BufFile/OutFiles/UpLoadFiles.
            Assert.Equal(Path.Combine(fixture.Folder, "files", "BufFile", "OutFiles", "UpLoadFiles"), FileTool.FilePath());
        }

        /// <summary>
        /// The property names are matched by the lower-case sort string given to Order below.
        /// </summary>
        private class Reading
        {
            public string Name { get; set; }
            public double Value { get; set; }
        }

        [Fact]
        public void J80_ToolsConvertTolerantlyAndComputeStatistics()
        {
            Assert.Equal("2024-02-10 08:05", new DateTime(2024, 2, 10, 8, 5, 0).ToTimeString("yyyy-MM-dd HH:mm"));
            Assert.Null(DBNull.Value.ToTimeString());
            Assert.Null("不是日期".ToDateTime());
            Assert.Equal(new DateTime(2024, 2, 10, 8, 0, 0), "2024-02-10 08:00:00".ToDateTime());
            // "3.5" is not rounded; like null, it yields 0.
            Assert.Equal(new[] { 42, 0, 0 }, new object[] { "42", "3.5", null }.Select(o => o.ToInt32()));
            // A nonzero number and the string "True" give true, while the string "1" and DBNull
            // give false.
            Assert.Equal(new[] { true, false, true, false }, new object[] { 2, "1", "True", DBNull.Value }.Select(o => o.ToBoolean()));
            // For {2,4} the mean is 3 and the squared deviations sum to 2. Dividing by n−1=1 gives
            // √2≈1.414; dividing by n would give 1.
            Assert.Equal(1.414, new[] { 2d, 4d }.GetStdDev(), 3);
            Assert.Equal(0d, new double[0].GetStdDev());
            // 2024 is a leap year, so February ends on the 29th. GetMonthFirstDay also drops the
            // time of day.
            Assert.Equal(new DateTime(2024, 2, 29), new DateTime(2024, 2, 10).GetMonthLastDay());
            Assert.Equal(new DateTime(2024, 2, 1), new DateTime(2024, 2, 10, 9, 0, 0).GetMonthFirstDay());

            var readings = new List<Reading> { new Reading { Name = "B", Value = 1 }, new Reading { Name = "A", Value = 2 }, new Reading { Name = "B", Value = 3 } };
            // Sorting by name descending puts both B rows before A, and value descending orders
            // them B3 then B1. A blank sort string returns the same list instance.
            Assert.Equal(new[] { "B3", "B1", "A2" }, readings.Order("name desc, value desc").Select(r => r.Name + r.Value));
            Assert.Same(readings, readings.Order(" "));
        }
    }
}
