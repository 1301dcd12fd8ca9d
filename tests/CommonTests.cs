/*
 * These tests call the services through a MonitorFixture that xUnit shares across the class,
 * adding device types, users and rights through it before each check. They cover paging and column
 * lookup in IDapperService, and device-type configuration and permission codes in
 * IBusinessService. They also check the error text of IIotService when the IoT platform URL points
 * at a closed port. Last come tests of how the fixture's database evaluates T-SQL: tokens, CASE
 * typing, text comparison, identity values, ORDER BY name lookup, and the message for an
 * unsupported clause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Panda.Common;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>The rules of the maker's library (issue 3) and of the SQL Server stand-in (issue 5), as the services call them.</summary>
    public class CommonTests : IClassFixture<MonitorFixture>
    {
        private readonly MonitorFixture fixture;

        public CommonTests(MonitorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Target type for QueryPageAsync; its Code property is filled from the column aliased Code
        /// in the test's SQL.
        /// </summary>
        private class Device
        {
            public string Code { get; set; }
        }

        [Fact]
        public async Task PagingCountsPagesAndTakesTheLastPartPage()
        {
            await fixture.AddDeviceType("水厂", new[] { "出水压力" }, new[] { "W1", "W2", "W3" });
            var db = fixture.Get<IDapperService>();
            const string sql = "select [编码] Code from [设备_台账_水厂] where [是否删除] = 0";
            // Three devices ordered by Code desc come out as W3, W2, W1. Page 2 of size 2 skips
            // (2-1)*2 = 2 rows and leaves only W1, and 3 rows at 2 per page make 2 pages. For
            // MySql the same offset 2 and size 2 appear as limit 2,2.
            var page = await db.QueryPageAsync<Device>(sql, "Code desc", 2, 2);
            Assert.Equal((3, 2), (page.TotalCount, page.TotalPages));
            Assert.Equal(new[] { "W1" }, page.list.Select(d => d.Code));
            Assert.EndsWith("order by Code desc limit 2,2", db.GetPageSql(sql, "Code desc", 2, 2, DBType.MySql));
        }

        [Fact]
        public async Task ExistColumnsGivesTheExistingOnesOrWithTrueTheMissingOnes()
        {
            var db = fixture.Get<IDapperService>();
            // Without the flag, only the names that exist in the table come back, joined by commas
            // in the order asked. With true, only the missing ones come back.
            Assert.Equal("详情模板2,数据展示方式", await db.ExistColumns("配置_设备监控模型配置表", "详情模板2,数据展示方式,泵个数"));
            Assert.Equal("泵个数", await db.ExistColumns("配置_设备监控模型配置表", "详情模板2,数据展示方式,泵个数", true));
        }

        [Fact]
        public async Task DeviceTypeConfigComesWithItsChildTypes()
        {
            await fixture.AddDeviceType("管网", new[] { "压力" }, new[] { "G1" });
            await fixture.AddDeviceType("管网阀门", new[] { "开度" }, new[] { "V1" }, "管网");
            var business = fixture.Get<IBusinessService>();
            var configs = await business.GetParentAndSelfDeviceTypeConfig("管网");
            // The parent type comes first with an empty ParentDeviceType, and the child names it
            // as parent. GetTopLevelDeviceConfigs leaves out 管网阀门 because its parent is also in
            // the list.
            Assert.Equal(new[] { "管网|", "管网阀门|管网" }, configs.Select(c => c.DeviceType + "|" + c.ParentDeviceType));
            Assert.Equal("设备_台账_管网阀门", configs[1].AccountTableName);
            Assert.Equal(new[] { "管网" }, (await business.GetTopLevelDeviceConfigs("管网,管网阀门")).Select(c => c.DeviceType));
        }

        [Fact]
        public async Task PermissionSqlRestrictsEveryUserButAdmin()
        {
            await fixture.AddDeviceType("阀门", new[] { "开度" }, new[] { "F1", "F2" });
            await fixture.AddDeviceType("水表", new[] { "流量" }, new[] { "M1", "M2" });
            var db = fixture.Get<IDapperService>();
            // SCOPE_IDENTITY returns the new user's ID; the user named admin is the one expected
            // to get an empty permission filter.
            var admin = await db.ExecuteScalarAsync<int>("INSERT INTO [FLOW_USERS] ([名称]) VALUES ('admin'); SELECT SCOPE_IDENTITY()");
            var user = await db.ExecuteScalarAsync<int>("INSERT INTO [FLOW_USERS] ([名称]) VALUES ('张三'); SELECT SCOPE_IDENTITY()");
            // 张三 may see every 阀门 (type right) and the 水表 M2 (device right).
            await fixture.Sql("INSERT INTO [配置_设备类型权限关系表] ([设备类型], [用户ID]) VALUES ('阀门', @user)", new { user });
            await fixture.Sql("INSERT INTO [配置_设备用户关系表] ([设备编码], [用户ID]) VALUES ('M2', @user)", new { user });

            var business = fixture.Get<IBusinessService>();
            Assert.Equal("", await business.GetPermissionSql(admin));
            Assert.NotEqual("", await business.GetPermissionSql(user));
            Assert.Equal(new[] { "F1", "F2", "M1", "M2" }, (await business.GetPermissionCodes(admin, "阀门,水表")).OrderBy(c => c));
            // 张三 gets both 阀门 devices through the type right, but of 水表 only M2, through the
            // device right.
            Assert.Equal(new[] { "F1", "F2", "M2" }, (await business.GetPermissionCodes(user, "阀门,水表")).OrderBy(c => c));
        }

        [Fact]
        public async Task RefusedConnectionIsReportedInTheErrorString()
        {
            // Port 0 lets the system pick a free port. Stopping the listener at once leaves that
            // port closed, so the call below is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Only ServiceUrls:IotPlatform is replaced; the rest of the fixture's configuration is
            // kept. A separate provider is built so the fixture's own services are not touched.
            var configuration = new ConfigurationBuilder().AddConfiguration(fixture.Configuration)
                .AddInMemoryCollection(new Dictionary<string, string> { ["ServiceUrls:IotPlatform"] = $"http://127.0.0.1:{port}/iot" }).Build();
            var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddLogging().AddPandaCommon(configuration);
            using (var provider = services.BuildServiceProvider())
            using (var scope = provider.CreateScope())
            {
                var ex = await Assert.ThrowsAsync<Exception>(() => scope.ServiceProvider.GetRequiredService<IIotService>().IotInternalcall("GetZones", "{}"));
                Assert.Equal($"调用物联方法【GetZones】失败：Connection refused (127.0.0.1:{port})", ex.Message);
            }
        }

        [Fact]
        public async Task StandInRunsTheServicesTSqlAndNamesWhatItRejects()
        {
            await fixture.AddDeviceType("泵站", new[] { "压力" }, new[] { "P1", "P2" });
            var db = fixture.Get<IDapperService>();
            // The CASE has no ELSE, so every row but P1 gets a NULL 设备简称. That is why P2, which
            // TOP 1 picks under ORDER BY DESC, shows 无.
            await fixture.Sql("UPDATE [设备_台账_泵站] SET [录入时间] = '2024-01-31 08:30:00', [设备简称] = CASE WHEN [编码] = 'P1' THEN '一号' END");
            var row = (await db.QueryAsync(@"SELECT TOP 1 [编码] + '-' + ISNULL([设备简称], '无') AS 名称, CONVERT(varchar(19), DATEADD(day, 1, [录入时间]), 120) AS 次日
                FROM [dbo].[设备_台账_泵站] WITH(NOLOCK) ORDER BY [编码] DESC")).Rows.Cast<System.Data.DataRow>().Single();
            // Adding one day to the month's last day rolls over into the next month, and style 120
            // formats the result as year-month-day hour:minute:second.
            Assert.Equal(("P2-无", "2024-02-01 08:30:00"), ((string)row["名称"], (string)row["次日"]));

            var first = await db.ExecuteScalarAsync<int>("INSERT INTO [SCADA_SensorType] ([Name]) VALUES (@name); SELECT SCOPE_IDENTITY()", new { name = "浊度" });
            var second = await db.ExecuteScalarAsync<int>("INSERT INTO [SCADA_SensorType] ([Name]) VALUES (@name); SELECT SCOPE_IDENTITY()", new { name = "余氯" });
            // Each insert takes the next identity value, one more than the last.
            Assert.Equal(first + 1, second);
            Assert.Equal("余氯", await db.QueryFirstOrDefaultAsync<string>("SELECT [Name] FROM [SCADA_SensorType] WHERE [ID] = @second", new { second }));

            // The unsupported UNPIVOT clause makes the database throw NotSupportedException with
            // the clause named in the message, instead of giving a wrong result.
            var ex = await Assert.ThrowsAsync<NotSupportedException>(() => db.QueryAsync("SELECT [编码], 值 FROM [设备_台账_泵站] UNPIVOT (值 FOR 列 IN ([设备名称], [详细地址])) u"));
            Assert.Contains("UNPIVOT", ex.Message);
        }

        /// <summary>
        /// 1AND must be read as the number 1 followed by AND; otherwise the CASE would not parse
        /// and would not give 1.
        /// </summary>
        [Fact]
        public async Task StandInReadsANumberTouchingAKeywordAsTwoTokens() =>
            Assert.Equal(1, await fixture.Get<IDapperService>().ExecuteScalarAsync<int>("SELECT CASE WHEN 1 = 1AND 2 = 2 THEN 1 ELSE 0 END"));

        [Fact]
        public async Task StandInComparesTextWithoutCase() =>
            Assert.Equal(1, await fixture.Get<IDapperService>().ExecuteScalarAsync<int>("SELECT CASE WHEN @name = 'ABC' THEN 1 ELSE 0 END", new { name = "abc" }));

        /// <summary>
        /// The branches are int 0 and the float parameter, so CASE takes the float type and 2.5 is
        /// not cut down to 2.
        /// </summary>
        [Fact]
        public async Task StandInTypesCaseByItsBranchOfHighestPrecedence() =>
            Assert.Equal(2.5, await fixture.Get<IDapperService>().ExecuteScalarAsync<double>("SELECT CASE WHEN @v IS NULL THEN 0 ELSE @v END", new { v = 2.5 }));

        /// <summary>
        /// Both a and b have a column n, but ORDER BY n means the selected a.n, so descending order
        /// gives 2 then 1.
        /// </summary>
        [Fact]
        public async Task StandInOrdersByTheSelectedColumnOfThatName() =>
            Assert.Equal(new[] { 2, 1 }, await fixture.Get<IDapperService>().QueryAsync<int>("SELECT a.n FROM (VALUES (1), (2)) a(n) JOIN (VALUES (1), (2)) b(n) ON b.n = a.n ORDER BY n DESC"));
    }
}
