/*
 * Integration tests that drive the device-permission, grouping and patrol services against a
 * database and services provided by a shared MonitorFixture. DevicePermissionTests seeds a
 * pump-room device type and a department on first use, creates groups, users and relations with
 * raw SQL, then checks what the services list, count, import, export and delete. PatrolTests seeds
 * real-time readings once, creates and edits schemes through the service, and checks the saved
 * scheme, its scheduler agent fetched over HTTP and the records of runs. Each class gets one
 * fixture instance per class, so its tests share database state, which is why seeding is guarded
 * by counts and every test uses its own group or scheme name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NPOI.HSSF.UserModel;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J51–J54: device data permissions and user/device groups.</summary>
    public class DevicePermissionTests : IClassFixture<MonitorFixture>
    {
        /// <summary>
        /// Set by xUnit's IClassFixture, so every test of this class receives the same fixture
        /// instance.
        /// </summary>
        private readonly MonitorFixture fixture;

        public DevicePermissionTests(MonitorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Resolved from the fixture on each access rather than cached.
        /// </summary>
        private IDapperService Dapper => fixture.Get<IDapperService>();

        /// <summary>The pump-room type with BF001–BF004 and the department 生产部, once per database.</summary>
        private async Task<int> Department()
        {
            // Seeding is keyed on the device-type config table being empty, so only the first
            // caller in a database creates the type and the department; later calls just look the
            // department up.
            if (await Dapper.ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [配置_物联设备类型配置表]") == 0)
            {
                await fixture.AddDeviceType("二供泵房", new[] { "出水压力" }, new[] { "BF001", "BF002", "BF003", "BF004" });
                await Group("生产部", 1);
            }
            // Runs whether or not seeding just happened, so every caller gets the department id.
            return await Dapper.ExecuteScalarAsync<int>("SELECT [机构ID] FROM [FLOW_GROUPS] WHERE [名称] = '生产部'");
        }

        /// <summary>
        /// Inserts a new row on each call, with no check for an existing name, and returns its
        /// identity; the department is created with type 1, other groups with the default 3.
        /// </summary>
        private Task<int> Group(string name, int type = 3) => Dapper.ExecuteScalarAsync<int>(
            "INSERT INTO [FLOW_GROUPS] ([名称], [类型], [级别], [VISIBLE]) VALUES (@name, @type, 1, 'all'); SELECT SCOPE_IDENTITY()", new { name, type });

        /// <summary>A user of the department, member of the given groups.</summary>
        private async Task<int> User(string name, params int[] groups)
        {
            var id = await Dapper.ExecuteScalarAsync<int>("INSERT INTO [FLOW_USERS] ([名称]) VALUES (@name); SELECT SCOPE_IDENTITY()", new { name });
            // The department is appended after the given groups, so every user belongs to 生产部 plus
            // any listed groups; User("张三", group) writes two role rows. Calling Department() here
            // also seeds on first use.
            foreach (var group in groups.Append(await Department()))
            {
                await fixture.Sql("INSERT INTO [FLOW_USER_ROLE] ([用户ID], [机构ID]) VALUES (@id, @group)", new { id, group });
            }
            return id;
        }

        /// <summary>
        /// Table and key are interpolated into the SQL as identifiers and only the id is a
        /// parameter; the codes are sorted so tests can compare them with ordered arrays.
        /// </summary>
        private Task<IEnumerable<string>> Codes(string table, string key, int id) =>
            Dapper.QueryAsync<string>($"SELECT [设备编码] FROM [{table}] WHERE [{key}] = @id ORDER BY [设备编码]", new { id });

        [Fact]
        public async Task J51_GroupsUsersAndDevicesOfAPermissionGroup()
        {
            await Department();
            var group = await Group("一厂");
            var worker = await User("张三", group);
            var viewer = await User("李四");
            // BF001 reaches the group through the group relation, while BF002 is given to the
            // viewer directly, not through any group.
            await fixture.Sql("INSERT INTO [配置_设备分组关系表] ([设备编码], [机构ID]) VALUES ('BF001', @group)", new { group });
            await fixture.Sql("INSERT INTO [配置_设备用户关系表] ([设备编码], [用户ID]) VALUES ('BF002', @viewer)", new { viewer });
            var access = fixture.Get<IDeviceAccessService>();

            var listed = Assert.Single((await access.GetGroupsInfo("一厂", 0, 0, false, null, 1, 10)).list);
            // The group has one user (the worker; the viewer is only in the department) and one
            // device, BF001.
            Assert.Equal((group, 1, 1), (listed.GroupId, listed.UserNum, listed.DeviceNum));
            var devices = await access.GetGroupDevicesInfo(group, 0, 0, false, "二供泵房", null, 1, 10, "已选", null);
            var device = Assert.Single(devices.Pages.list);
            // The expected name is the code followed by 号 and the type name.
            Assert.Equal(("BF001", "BF001号二供泵房", true), (device.Code, device.Name, device.Checked));
            var user = Assert.Single((await access.GetGroupUsersInfo(group, null, 0, null, 1, 10)).list);
            Assert.Equal(("张三", "生产部"), (user.UserName, user.DeptName));
            // The worker sees BF001 only through membership of the group.
            Assert.Equal("BF001", Assert.Single((await access.GetUserAllDevices(worker, "二供泵房", null, 1, 10)).list).Code);
            // UserId comes back as a string, hence the ToString on the inserted id.
            Assert.Equal(viewer.ToString(), Assert.Single((await access.GetDeviceAllUsers("BF002", null, null, 1, 10)).list).UserId);
            // a user's own entry heads the first page only, and the total counts it once
            await Group("一厂东区");
            // 一厂东区 also matches the filter 一厂, so the two groups plus the viewer's entry give a
            // total of 3, and with page size 1 the second page holds 一厂.
            var second = await access.GetGroupsInfo("一厂", viewer, 0, false, null, 2, 1);
            Assert.Equal(("一厂", 3), (Assert.Single(second.list).Name, second.TotalCount));
        }

        [Fact]
        public async Task J52_ImportSaveAndDeleteAPermissionGroup()
        {
            await Department();
            var group = await Group("二厂");
            var access = fixture.Get<IDeviceAccessService>();

            // The sheet's header 设备编码 marks the code column, and both codes below it are imported,
            // hence the count of 2.
            Assert.Equal("成功导入设备2条", await access.ImportAccessDevice(group, 0, Sheet("设备编码", "BF003", "BF004")));
            var first = await User("王五");
            var second = await User("赵六");
            // The first save sets the users to the first user, adds BF001 and removes the imported
            // BF003.
            await access.SaveAccessInfo(1, false, new DeviceAccessGroup { GroupType = "分组", GroupId = group, UserIds = new List<string> { first.ToString() },
                AddDeviceCodes = new List<string> { "BF001" }, DelDeviceCodes = new List<string> { "BF003" } });
            // Giving only UserIds replaces the membership and leaves the device relations alone,
            // so the group ends with BF001 and BF004 and only the second user.
            await access.SaveAccessInfo(1, false, new DeviceAccessGroup { GroupType = "分组", GroupId = group, UserIds = new List<string> { second.ToString() } });
            Assert.Equal(new[] { "BF001", "BF004" }, await Codes("配置_设备分组关系表", "机构ID", group));
            Assert.Equal(new[] { second }, await Dapper.QueryAsync<int>("SELECT [用户ID] FROM [FLOW_USER_ROLE] WHERE [机构ID] = @group", new { group }));

            // With GroupType 设备类型 the whole type is granted, so the second user gets four rows in
            // FLOW_USER_Device, one for each of BF001–BF004.
            await access.SaveAccessInfo(1, false, new DeviceAccessGroup { GroupType = "设备类型", GroupId = group, DeviceTypes = new List<string> { "二供泵房" } });
            Assert.Equal("二供泵房", Assert.Single((await access.GetGroupDevicesInfo(group, 0, 0, false, null, null, 1, 10, null, null)).DeviceTypes));
            Assert.Equal(4, await Dapper.ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [FLOW_USER_Device] WHERE [UserId] = @second", new { second }));
            // An empty type list clears the types and the user-device rows they produced.
            await access.SaveAccessInfo(1, false, new DeviceAccessGroup { GroupType = "设备类型", GroupId = group, DeviceTypes = new List<string>() });
            Assert.Empty((await access.GetGroupDevicesInfo(group, 0, 0, false, null, null, 1, 10, null, null)).DeviceTypes);
            Assert.Equal(0, await Dapper.ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [FLOW_USER_Device] WHERE [UserId] = @second", new { second }));

            // Deleting the group also removes its device relations and its user-role rows.
            Assert.True(await access.DeleteGroup(group, 1));
            Assert.Empty(await Codes("配置_设备分组关系表", "机构ID", group));
            Assert.Equal(0, await Dapper.ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [FLOW_USER_ROLE] WHERE [机构ID] = @group", new { group }));
        }

        [Fact]
        public async Task J53_CountsAndExportOfAGroupsDevices()
        {
            await Department();
            var group = await Group("三厂");
            await User("钱七", group);
            await fixture.Sql("INSERT INTO [配置_设备分组关系表] ([设备编码], [机构ID]) VALUES ('BF003', @group), ('BF004', @group)", new { group });
            var access = fixture.Get<IDeviceAccessService>();

            // Counting by 设备 groups the group's two devices under their type.
            var count = Assert.Single(await access.GetAccessStatistic(group.ToString(), "分组", "设备", null));
            Assert.Equal(("二供泵房", 2), (count.Name, count.Num));
            // Counting by 用户 groups the users by department: the single user 钱七 in 生产部.
            var users = Assert.Single(await access.GetAccessStatistic(group.ToString(), "分组", "用户", null));
            Assert.Equal(("生产部", 1), (users.Name, users.Num));
            var type = Assert.Single(await access.GetDeiceTypeStatistic(group, 0, 0, false, "二供泵房", null, null));
            // Of the four devices of the type, two are checked as members of this group.
            Assert.Equal(("二供泵房", 4, 2), (type.Type, type.Total, type.Checked));

            var file = await access.ExportAccessDeviceList(group, 0, "二供泵房", null, "已选", null);
            using (file.stream)
            {
                var sheet = new HSSFWorkbook(file.stream).GetSheetAt(0);
                // The sheet header is in row 0; the code sits in cell 1 and the group name in cell
                // 4, and the codes are sorted because the row order is not asserted.
                Assert.Equal("设备编码", sheet.GetRow(0).GetCell(1).StringCellValue);
                Assert.Equal(new[] { "BF003", "BF004" }, new[] { 1, 2 }.Select(r => sheet.GetRow(r).GetCell(1).StringCellValue).OrderBy(c => c));
                Assert.Equal("三厂", sheet.GetRow(1).GetCell(4).StringCellValue);
            }
            file = await access.ExportAccessDeviceList(group, 0, "二供泵房", null, "未选", null);
            using (file.stream)
            {
                // also the devices in no group (BF002), as the 未选 list of GetGroupDevicesInfo
                var sheet = new HSSFWorkbook(file.stream).GetSheetAt(0);
                // LastRowNum is the zero-based index of the last row, so Range(1, LastRowNum)
                // covers every row after the header; Distinct folds codes that appear on more than
                // one row.
                Assert.Equal(new[] { "BF001", "BF002" }, Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r).GetCell(1).StringCellValue).Distinct().OrderBy(c => c));
            }

            // a query field with no device type looks in every type's ledger
            await fixture.AddDeviceType("远传流量计", new[] { "瞬时流量" }, new[] { "YC001" });
            // Sets the address on every row of the new type's ledger, which holds only YC001.
            await fixture.Sql("UPDATE [设备_台账_远传流量计] SET [详细地址] = '北环路9号'");
            await fixture.Sql("INSERT INTO [配置_设备分组关系表] ([设备编码], [机构ID]) VALUES ('YC001', @group)", new { group });
            // With no type and the field 详细地址, only YC001 matches, so one type with one device,
            // already in the group, comes back.
            var byAddress = Assert.Single(await access.GetDeiceTypeStatistic(group, 0, 0, false, null, "北环路9号", "详细地址"));
            Assert.Equal(("远传流量计", 1, 1), (byAddress.Type, byAddress.Total, byAddress.Checked));
        }

        [Fact]
        public async Task J54_RelateDevicesAndUsersToAGroup()
        {
            await Department();
            var group = await Group("四厂");
            var groups = fixture.Get<IGroupService>();
            var first = await User("孙八");
            var second = await User("周九");

            await groups.GroupRelateDevices(new DeviceGroup { GroupID = group, Codes = "BF002,BF003" });
            // The second relate call replaces the first set, so BF002 is gone and BF001 and BF003
            // remain.
            await groups.GroupRelateDevices(new DeviceGroup { GroupID = group, Codes = "BF001,BF003" });
            // Users, like device codes, are passed as one comma-separated string.
            await groups.GroupRelateUsers(new UserGroup { GroupID = group, UserIds = $"{first},{second}" });
            var info = Assert.Single(await groups.GetDeviceByGroup(group.ToString(), true));
            Assert.Equal(new[] { "BF001号二供泵房", "BF003号二供泵房" }, info.DeviceLists.Select(d => d.Name).OrderBy(n => n));
            var members = Assert.Single(await groups.GetUsersByGroup(group.ToString())).UserLists;
            // Sorted numerically so the order matches creation order, first before second.
            Assert.Equal(new[] { first, second }.Select(x => x.ToString()), members.Select(u => u.UserId).OrderBy(x => int.Parse(x)));
            Assert.Equal("四厂", Assert.Single((await groups.GetGroupsInfo(group.ToString(), null, 1, 10)).list).Name);
            // The first user sees the group's two devices through membership of it.
            var devices = Assert.Single(await groups.GetDevicesByUser(first, "二供泵房"));
            Assert.Equal(new[] { "BF001", "BF003" }, devices.DeviceList.Select(d => d.Code).OrderBy(c => c));

            Assert.True(await groups.DeleteGroup(group));
            // After deletion the group yields no device entries at all.
            Assert.Empty(await groups.GetDeviceByGroup(group.ToString(), false));
        }

        [Fact]
        public async Task GuardsRefuseAnImportWithoutTargetOrCodeColumn()
        {
            var access = fixture.Get<IDeviceAccessService>();
            // Group 0 and user 0 together are refused before any import.
            var none = await Assert.ThrowsAsync<Exception>(() => access.ImportAccessDevice(0, 0, Sheet("编码", "BF001")));
            Assert.Equal("groupID 和 userID 不能同时为空！", none.Message);
            // A sheet whose only header is 名称 has no code column and is refused.
            var noCode = await Assert.ThrowsAsync<Exception>(() => access.ImportAccessDevice(1, 0, Sheet("名称", "一号")));
            Assert.Equal("导入文件中不存包含编码的列！", noCode.Message);
            // A null name with user 1 and the filter BF001 must throw ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => access.GetGroupsInfo(null, 1, 0, false, "BF001", 1, 10));
        }

        /// <summary>An .xls whose first sheet has one column: the header, then the values.</summary>
        private static Stream Sheet(string header, params string[] values)
        {
            // Row 0 holds the header and rows 1 onward the values, all in cell 0.
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("设备");
            foreach (var (text, row) in values.Prepend(header).Select((x, i) => (x, i)))
            {
                sheet.CreateRow(row).CreateCell(0).SetCellValue(text);
            }
            var stream = new MemoryStream();
            // The second argument keeps the MemoryStream open after writing, and the position is
            // reset so readers start at the header; the caller owns the stream.
            book.Write(stream, true);
            stream.Position = 0;
            return stream;
        }
    }

    /// <summary>Jobs J55–J57: patrol schemes, patrol runs and their records.</summary>
    public class PatrolTests : IClassFixture<MonitorFixture>
    {
        private readonly MonitorFixture fixture;

        public PatrolTests(MonitorFixture fixture) => this.fixture = fixture;

        private IPatrolService Patrol => fixture.Get<IPatrolService>();

        /// <summary>
        /// A new scheme over the pump rooms BF001 (出水压力 0.8, just read) and BF002 (0.3), checking 出水压力 against 0.1–0.6.
        /// </summary>
        private async Task<int> Scheme(string name, string type = "针对所有设备有效", string[] codes = null)
        {
            // Guarded like Department: only the first scheme in a database seeds the type and its
            // readings, BF001 at 0.8 and BF002 at 0.3 for 出水压力.
            if (await fixture.Get<IDapperService>().ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [配置_物联设备类型配置表]") == 0)
            {
                await fixture.AddDeviceType("二供泵房", new[] { "出水压力", "进水压力" }, new[] { "BF001", "BF002" });
                await fixture.Sql("INSERT INTO [数据_实时_二供泵房] ([设备编码], [更新时间], [出水压力], [进水压力]) VALUES ('BF001', GETDATE(), 0.8, 0.2), ('BF002', GETDATE(), 0.3, 0.2)");
            }
            // The scheme is looked up by name to get its ID; both Assert.Single calls need the
            // name to be unique, so each test passes its own.
            await Patrol.AddInspectionScheme(new SchemeAdd { schemeName = name, deviceType = "二供泵房", userId = 1 });
            var id = Assert.Single(Assert.Single(await Patrol.GetInspectionSchemeList(name)).schemeInfos).ID;
            // A daily cycle starting today with limits 0.1–0.6 means BF001 (0.8) fails and BF002
            // (0.3) passes.
            await Patrol.EditInspectionScheme(new SchemeInfo
            {
                ID = id, schemeName = name, schemeType = type, deviceCodes = codes, cycle = 1, unit = "Day", startDate = DateTime.Today,
                sensorConfigs = new List<SchemeSensor> { new SchemeSensor { sensorName = "出水压力", computeMode = "限值指标", lowLimit = 0.1f, highLimit = 0.6f } },
            });
            return id;
        }

        /// <summary>The OMS scheduler's agent of a scheme, null when it has none.</summary>
        private async Task<JsonNode> Agent(int id)
        {
            using var client = new HttpClient();
            // Reads the OMS agent list from the platform; FirstOrDefault yields null when no agent
            // carries the scheme's name.
            var agents = JsonNode.Parse(await client.GetStringAsync(fixture.PlatformsUrl + "/PandaOMS/OMS/MessageConfig/Agents")).AsArray();
            return agents.FirstOrDefault(a => (string)a["Name"] == "巡检定时任务-方案" + id);
        }

        [Fact]
        public async Task J55_SchemeIsSavedRegisteredAndRemoved()
        {
            var id = await Scheme("泵房日巡");

            var info = await Patrol.GetInspectionSchemeInfo(id);
            var sensor = Assert.Single(info.sensorConfigs);
            Assert.Equal(("出水压力", 0.1f, 0.6f), (sensor.sensorName, sensor.lowLimit, sensor.highLimit));
            Assert.Equal(new[] { "BF001", "BF002" }, (await Patrol.GetSchemeDevices(id)).Devices.Select(d => d.code).OrderBy(c => c));
            // Saving the scheme registered an agent that calls ExcutePatrolJob with the scheme id.
            Assert.Equal("PandaMonitor/Monitor/Patrol/ExcutePatrolJob?schemeId=" + id, (string)(await Agent(id))["Url"]);

            // On an enabled scheme this sets enable to 0 and takes the agent away, and saving the
            // scheme again brings the agent back.
            await Patrol.SettingInspectionSchemeState(id);
            Assert.Equal(0, Assert.Single(Assert.Single(await Patrol.GetInspectionSchemeList("泵房日巡")).schemeInfos).enable);
            Assert.Null(await Agent(id));
            await Patrol.EditInspectionScheme(info);
            Assert.NotNull(await Agent(id));
            // Deleting removes both the scheme and its agent.
            await Patrol.DelInspectionScheme(id);
            Assert.Empty(await Patrol.GetInspectionSchemeList("泵房日巡"));
            Assert.Null(await Agent(id));
        }

        [Fact]
        public async Task J56_TheSchedulerRunsAPatrolJobThroughTheProgram()
        {
            var id = await Scheme("泵房周巡");
            // Only the ConfCenter and ServiceUrls settings are handed to the program, as
            // command-line arguments.
            var settings = fixture.Configuration.AsEnumerable().Where(x => x.Value != null && (x.Key.StartsWith("ConfCenter:") || x.Key.StartsWith("ServiceUrls:")))
                .Select(x => $"--{x.Key}={x.Value}");
            // The scheduler calls some time after the edit: a second later at least, so the run's next time follows the pending one's.
            await Task.Delay(1000);
            // Port 0 lets the system pick a free port; the real address is read from
            // IServerAddressesFeature after start.
            await using (var app = Program.Build(settings.Append("--urls=http://127.0.0.1:0").ToArray()))
            {
                await app.StartAsync();
                var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
                using var client = new HttpClient();
                // The agent URL begins with PandaMonitor/, which is stripped so the path can be
                // appended to the host address.
                var url = ((string)(await Agent(id))["Url"]).Substring("PandaMonitor/".Length);
                (await client.GetAsync(address + "/" + url)).EnsureSuccessStatusCode();
                await app.StopAsync();
            }
            // LogHelper is static and took the program's logging, which is gone with it.
            LogHelper.LoggerFactory = fixture.Get<ILoggerFactory>();

            var log = Assert.Single(await Patrol.GetPatrolJobLogs(id.ToString()));
            // Of the two devices, BF002 (0.3) passes and BF001 (0.8) fails the 0.1–0.6 limit.
            Assert.Equal(("泵房周巡", 2, 1, 1), (log.schemeName, log.total, log.passCount, log.notPassCount));
            // A cycle of one day puts the next run within the minute before one day from now.
            Assert.InRange(DateTime.Parse(log.nextExcuteTime), DateTime.Now.AddDays(1).AddMinutes(-1), DateTime.Now.AddDays(1));
        }

        [Fact]
        public async Task J57_RecordsOfARunListedDetailedAndExported()
        {
            var id = await Scheme("一号泵房巡检", "针对特定设备有效", new[] { "BF001" });
            // Runs the job directly in the test, without the scheduler.
            await Patrol.ExcutePatrolJob(id, false);

            var record = Assert.Single((await Patrol.GetPartrolRecordList(new Q_PatrolRecord { schemeName = "一号泵房巡检" })).list);
            // The scheme covers only BF001, whose 0.8 fails, so 1 device, no passes, 1 failure and
            // a rate of 0.
            Assert.Equal((1, 0, 1, 0d), (record.deviceCount, record.passCount, record.notPassCount, record.passRate));
            var detail = Assert.Single(await Patrol.GetPatrolRecordDetail(new Q_PatrolDetail { schemeId = id, recordTime = DateTime.Parse(record.recordTime) }));
            var tag = Assert.Single(detail.tags);
            // The reading comes back as the string "0.8" with a failing result.
            Assert.Equal(("BF001", "出水压力", "0.8", false), (detail.deviceCode, tag.tagName, tag.realValue, tag.result));

            var file = await Patrol.ExportPartrolRecordList(new Q_PatrolRecord { schemeName = "一号泵房巡检" });
            using (file.stream)
            {
                var sheet = new HSSFWorkbook(file.stream).GetSheetAt(0);
                Assert.Equal("一号泵房巡检", sheet.GetRow(1).GetCell(0).StringCellValue);
                // Row 1 is the first data row: the scheme name in cell 0 and the number 1 in cell
                // 4.
                Assert.Equal(1, sheet.GetRow(1).GetCell(4).NumericCellValue);
            }
        }

        [Fact]
        public async Task GuardsRefuseUnknownSchemesAndAVersionSchemeWithoutVersion()
        {
            // No scheme with id 999 is expected to exist.
            var unknown = await Assert.ThrowsAsync<Exception>(() => Patrol.SettingInspectionSchemeState(999));
            Assert.Equal("巡检方案不存在", unknown.Message);
            // The throw comes from inside Scheme, after the scheme has been added, when it is
            // edited to the version type with no version given.
            var version = await Assert.ThrowsAsync<Exception>(() => Scheme("版本巡检", "针对特定版本有效"));
            Assert.Equal("请选择指定的版本", version.Message);
        }
    }
}
