/*
 * Integration tests for the monitor's alarm features, run against a shared MonitorFixture that
 * supplies services, raw SQL access, configuration keys and an HTTP platform endpoint. Pumps seeds
 * device types, devices and two alarm schemes, and returns the pump-room scheme and its rule line.
 * Alarm inserts one alarm row into either the live table or the history table, so each test builds
 * exactly the records it queries. Tests then call IAlarmService, IDeviceService or
 * IMobileDeviceService and check the results against that data, reading tables directly or the
 * platform's JSON state where the service writes elsewhere. Several tests set keys such as 物联平台报警,
 * 报警版本, SiteCode and 设备状态优先级 before calls whose expected outcome depends on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J25–J38: alarms.</summary>
    public class AlarmTests : IClassFixture<MonitorFixture>
    {
        private readonly MonitorFixture fixture;

        public AlarmTests(MonitorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Resolved from the fixture on every access rather than stored, so each call goes through
        /// fixture.Get.
        /// </summary>
        private IAlarmService Alarms => fixture.Get<IAlarmService>();

        /// <summary>
        /// Runs a query and reads its first value as an int. The insert helpers append SELECT
        /// SCOPE_IDENTITY() in the same batch, so this returns the new row's identity; counts and
        /// sums come back the same way.
        /// </summary>
        private Task<int> Scalar(string sql, object param = null) => fixture.Get<IDapperService>().ExecuteScalarAsync<int>(sql, param);

        /// <summary>
        /// Once per class: device type 二供泵房 (BF001–BF004; 出水压力, 进水压力), a second type 水厂 (SC001; 出水浊度, 余氯),
        /// an enabled alarm scheme for all 二供泵房 devices with one rule line (出水压力, level 2, 直接取值, 0.1–0.6),
        /// and a child type 机组 (JZ001 under BF001, which is online; 频率) with its scheme 机组频率 (频率, level 2, 直接取值).
        /// Each test keeps to its own devices, months or schemes. Returns the scheme and rule line ids.
        /// </summary>
        private async Task<(int scheme, int rule)> Pumps()
        {
            // ISNULL(MAX(...), 0) yields one row even when no scheme of that name exists, so 0
            // marks a database not yet seeded. Once it is seeded, later calls from any test skip
            // the block and only look the ids up.
            var scheme = await Scalar("SELECT ISNULL(MAX([Id]), 0) FROM [报警_方案配置表] WHERE [方案名称] = '泵房压力'");
            if (scheme == 0)
            {
                await fixture.AddDeviceType("二供泵房", new[] { "出水压力", "进水压力" }, new[] { "BF001", "BF002", "BF003", "BF004" });
                await fixture.AddDeviceType("水厂", new[] { "出水浊度", "余氯" }, new[] { "SC001" });
                // The scheme applies to every device of type 二供泵房 and is inserted enabled and not
                // deleted; its identity is read back for the rule line below.
                scheme = await Scalar(@"INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [方案类型], [报警类型], [组合规则], [是否启用], [是否删除])
                    VALUES ('泵房压力', '二供泵房', '针对所有设备有效', '报警', '', 1, 0); SELECT SCOPE_IDENTITY()");
                // The one rule line: 出水压力 at level 2 with limits 0.1 and 0.6. J32 expects it back
                // as the scheme-wide rule for BF004, and J28 shows it as 0.1<指标取值<0.6.
                await fixture.Sql(@"INSERT INTO [报警_设备类型配置表] ([方案ID], [标签名], [报警等级], [取值方式], [报警低限], [报警高限], [是否删除])
                    VALUES (@scheme, '出水压力', 2, '直接取值', 0.1, 0.6, 0)", new { scheme });
                // The last argument names 二供泵房 for the 机组 type; the next batch makes JZ001 a child
                // of BF001.
                await fixture.AddDeviceType("机组", new[] { "频率" }, new[] { "JZ001" }, "二供泵房");
                // The UPDATE has no WHERE, so every row of the 机组 ledger (here only JZ001) gets
                // BF001 as parent. BF001 is marked online in the pump-room live table.
                // SCOPE_IDENTITY() in the last insert picks up the 机组频率 scheme inserted one
                // statement earlier in the same batch, so its rule line needs no separate lookup.
                await fixture.Sql(@"UPDATE [设备_台账_机组] SET [父设备编码] = 'BF001';
                    INSERT INTO [数据_实时_二供泵房] ([设备编码], [是否在线]) VALUES ('BF001', 1);
                    INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [方案类型], [报警类型], [组合规则], [是否启用], [是否删除]) VALUES ('机组频率', '机组', '针对所有设备有效', '报警', '', 1, 0);
                    INSERT INTO [报警_设备类型配置表] ([方案ID], [标签名], [报警等级], [取值方式], [报警高限], [是否删除]) VALUES (SCOPE_IDENTITY(), '频率', 2, '直接取值', 50, 0)");
            }
            // Reads the pump-room scheme's rule line; the seed above gives that scheme exactly one
            // line.
            var rule = await Scalar("SELECT [ID] FROM [报警_设备类型配置表] WHERE [方案ID] = @scheme", new { scheme });
            return (scheme, rule);
        }

        /// <summary>
        /// Finds a sensor's id by its station code and sensor name; alarms and device-specific rule
        /// lines refer to sensors by this id.
        /// </summary>
        private Task<int> Sensor(string code, string name) => Scalar(
            "SELECT s.[ID] FROM [SCADA_Sensor] s JOIN [SCADA_Station] t ON t.[ID] = s.[StationID] WHERE t.[Code] = @code AND s.[Name] = @name", new { code, name });

        /// <summary>An alarm row of the given table; returns its id.</summary>
        private async Task<int> Alarm(string table, int scheme, int rule, string code, string sensor, int level, DateTime start, DateTime? end, string content = "出水压力偏高")
        {
            var sensorId = await Sensor(code, sensor);
            // The table name is interpolated because an identifier cannot be a parameter; callers
            // pass only 报警_记录表 or 报警_记录表_实时表. A null end leaves the alarm open. Value '0.71' and
            // limit '0.6' are the same on every row, which is why J25 expects 0.71 as AlertValue.
            return await Scalar($@"INSERT INTO [{table}] ([方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警值], [报警内容], [报警限值], [报警等级], [是否删除])
                VALUES (@scheme, @rule, @code, @sensorId, @start, @end, '0.71', @content, '0.6', @level, 0); SELECT SCOPE_IDENTITY()",
                new { scheme, rule, code, sensorId, start, end, content, level });
        }

        [Fact]
        public async Task J25_CurrentAlarmsAreListedPerStationWithTheirLevel()
        {
            // Seeds an open live alarm at level 2 on BF001's 出水压力, which the device service is
            // expected to show under the station with the level name 紧急.
            var (scheme, rule) = await Pumps();
            await Alarm("报警_记录表_实时表", scheme, rule, "BF001", "出水压力", 2, DateTime.Now.AddHours(-1), null, "出水压力过高");
            var devices = fixture.Get<IDeviceService>();
            var search = new AlarmRealTimeSearch { deviceType = "二供泵房", level = "1,2", type = "阈值报警", code = "BF001", pageIndex = 1, pageSize = 10 };

            var station = Assert.Single((await devices.GetAlarmRealTime(search)).list);
            Assert.Equal("BF001", station.StationCode);
            var record = Assert.Single(station.AlarmRecords);
            Assert.Equal(("紧急", "阈值报警", "出水压力", "0.71"), (record.AlertLevel, record.AlertType, record.SensorName, record.AlertValue));

            var row = Assert.Single((await devices.GetAlarmListRealTime(search)).list);
            // The message is expected as the device's display name, BF001号二供泵房, followed by the
            // alarm content.
            Assert.Equal(("BF001", "出水压力", "BF001号二供泵房出水压力过高"), (row.StationCode, row.SensorName, row.AlertMsg));
            Assert.Equal(new[] { "出水压力" }, await devices.GetAlarmSensorNameTotal(
                new AlarmSensorNameSearch { deviceType = "二供泵房", level = "1,2", type = "阈值报警", code = "BF001", isRealData = true }));
            // Level info is looked up per station code and reports that station's level name.
            var level = Assert.Single(await devices.GetAlarmRealLevelInfo(new List<string> { "BF001" }));
            Assert.Equal(("BF001", "紧急"), (level.Name, level.Value));
            // Setting name to the device type name still finds BF001.
            search.name = "二供泵房";
            Assert.Equal("BF001", Assert.Single((await devices.GetAlarmRealTime(search)).list).StationCode);

            // priority 离线 with only the child type asked: the unit's alarm is listed while its pump room is online
            var unitScheme = await Scalar("SELECT [Id] FROM [报警_方案配置表] WHERE [方案名称] = '机组频率'");
            // The unit alarm uses the 机组频率 scheme and its one rule line, looked up inline because
            // Pumps returns only the pump-room ids.
            await Alarm("报警_记录表_实时表", unitScheme, await Scalar("SELECT [ID] FROM [报警_设备类型配置表] WHERE [方案ID] = @unitScheme", new { unitScheme }), "JZ001", "频率", 2, DateTime.Now.AddHours(-1), null, "频率过高");
            await fixture.SetConfig("设备状态优先级", "离线");
            var unit = new AlarmRealTimeSearch { deviceType = "机组", level = "1,2", type = "阈值报警", pageIndex = 1, pageSize = 10 };
            row = Assert.Single((await devices.GetAlarmListRealTime(unit)).list);
            Assert.Equal(("JZ001", "BF001"), (row.StationCode, row.PCode));
            Assert.Equal(new[] { "频率" }, await devices.GetAlarmSensorNameTotal(new AlarmSensorNameSearch { deviceType = "机组", level = "1,2", type = "阈值报警", isRealData = true }));
            // Clears the priority again, so the checks that follow run with it empty.
            await fixture.SetConfig("设备状态优先级", "");

            // A trailing comma leaves an empty level entry, which GetAlarmListRealTime is expected
            // to reject with the message below.
            search.level = "1,";
            Assert.Equal("报警级别:,参数不合法", (await Assert.ThrowsAsync<Exception>(() => devices.GetAlarmListRealTime(search))).Message);
        }

        [Fact]
        public async Task J26_RepositoryListsTheOpenAlarmsOfADevice()
        {
            var (scheme, rule) = await Pumps();
            // BF002 gets an open level-1 alarm; level 1 is shown as 普通, where level 2 is shown as
            // 紧急.
            var id = await Alarm("报警_记录表_实时表", scheme, rule, "BF002", "出水压力", 1, DateTime.Now.AddMinutes(-5), null);

            var record = Assert.Single(await Alarms.GetAlarmRealTime("二供泵房", "1,2", "阈值报警", 0, null, null, "BF002", false));
            Assert.Equal((id, "阈值报警", "普通", "BF002号二供泵房出水压力偏高"), (record.LogID, record.Type, record.Level, record.Msg));
            // The paged variant filters to level 1 only and still returns the one alarm, with a
            // total of 1.
            var page = await Alarms.GetAlarmRealTimeV3("二供泵房", "1", "阈值报警", 0, null, null, "BF002", false, false, 1, 10, "StartTime", "desc", false, "BF002", false);
            Assert.Equal((1, id), (page.TotalCount, Assert.Single(page.list).LogID));

            // 'x' in the level list is not a number, so the repository rejects it; J25 shows the
            // different message GetAlarmListRealTime gives for a trailing comma.
            Assert.Equal("报警级别格式应为，隔开的数字", (await Assert.ThrowsAsync<Exception>(
                () => Alarms.GetAlarmRealTime("二供泵房", "1,x", "阈值报警", 0, null, null, null, false))).Message);
        }

        [Fact]
        public async Task J27_FeedbackIsStoredAndLinkedToTheAlarm()
        {
            var (scheme, rule) = await Pumps();
            var id = await Alarm("报警_记录表_实时表", scheme, rule, "BF003", "出水压力", 1, DateTime.Now.AddMinutes(-5), null);

            // The final true is expected to set IsTransWorkOrder on the alarm, and the feedback
            // row is expected to be linked through 反馈ID; the join below checks both at once.
            await Alarms.AddAlarmFeedBack(id, "张三", "已派人处理", true);

            var linked = await Scalar("SELECT COUNT(*) FROM [报警_记录表_实时表] a JOIN [SCADA_AlertFeedBack] f ON f.[ID] = a.[反馈ID] " +
                "WHERE a.[ID] = @id AND a.[IsTransWorkOrder] = 1 AND f.[反馈人] = '张三' AND f.[反馈内容] = '已派人处理'", new { id });
            Assert.Equal(1, linked);
        }

        [Fact]
        public async Task J28_HistoryListsPastAlarmsInTheWindowAndShowsTheirDetail()
        {
            var (scheme, rule) = await Pumps();
            // Three history alarms: two inside the March window on BF001 and BF002, and one a year
            // earlier that the window must exclude, which gives TotalCount 2.
            var id = await Alarm("报警_记录表", scheme, rule, "BF001", "出水压力", 2, new DateTime(2024, 3, 5, 8, 0, 0), new DateTime(2024, 3, 5, 9, 0, 0), "出水压力过高");
            await Alarm("报警_记录表", scheme, rule, "BF002", "出水压力", 1, new DateTime(2024, 3, 6, 8, 0, 0), new DateTime(2024, 3, 6, 9, 0, 0));
            await Alarm("报警_记录表", scheme, rule, "BF002", "出水压力", 1, new DateTime(2023, 3, 6, 8, 0, 0), new DateTime(2023, 3, 6, 9, 0, 0));
            var devices = fixture.Get<IDeviceService>();
            var search = new AlarmHistorySearch { deviceType = "二供泵房,水厂", level = "1,2", type = "阈值报警", pageIndex = 1, pageSize = 10,
                dateFrom = new DateTime(2024, 3, 1), dateTo = new DateTime(2024, 3, 31) };

            var page = await devices.GetAlarmHistoryByPage(search);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal(new[] { "BF001", "BF002" }, page.list.Select(x => x.StationCode).OrderBy(x => x));
            // With one row per page, the first page holds BF002, whose alarm starts later, so
            // pages are expected newest first.
            search.pageSize = 1;
            var first = Assert.Single((await devices.GetAlarmHistoryByPage(search)).list);
            Assert.Equal(("BF002", "2024-03-06 08:00:00"), (first.StationCode, Assert.Single(first.AlarmRecords).StartTime));
            search.pageSize = 10;
            var list = await devices.GetAlarmListHistory(search);
            // The flat list is also expected newest first, with BF002's start time before BF001's.
            Assert.Equal(new[] { "2024-03-06 08:00:00", "2024-03-05 08:00:00" }, list.list.Select(x => x.StartTime));
            // priority 离线 with only the child type asked: the unit's alarm is listed while its pump room is online
            var unitScheme = await Scalar("SELECT [Id] FROM [报警_方案配置表] WHERE [方案名称] = '机组频率'");
            await Alarm("报警_记录表", unitScheme, await Scalar("SELECT [ID] FROM [报警_设备类型配置表] WHERE [方案ID] = @unitScheme", new { unitScheme }), "JZ001", "频率", 2, new DateTime(2024, 3, 7, 8, 0, 0), new DateTime(2024, 3, 7, 9, 0, 0));
            // The history list is requested for 机组 only while 离线 is the priority; the priority is
            // cleared before the saved result is checked.
            await fixture.SetConfig("设备状态优先级", "离线");
            search.deviceType = "机组";
            var units = await devices.GetAlarmListHistory(search);
            await fixture.SetConfig("设备状态优先级", "");
            Assert.Equal("JZ001", Assert.Single(units.list).StationCode);

            // The detail joins the alarm with its scheme and rule: level 2 gives 紧急, the rule's
            // 0.1 and 0.6 limits give the rule text, and the scheme name comes from Pumps.
            var info = await devices.GetAlarmInfo("二供泵房", id, false);
            Assert.Equal(("BF001号二供泵房", "紧急", "0.1<指标取值<0.6", "泵房压力"), (info.DeviceName, info.AlarmLevel, info.AlarmRule, info.SchemeName));
            // id + 100 is expected to match no alarm.
            Assert.Equal("报警数据不存在", (await Assert.ThrowsAsync<Exception>(() => devices.GetAlarmInfo("二供泵房", id + 100, false))).Message);

            // an alarm turned into a work order is listed only in its station's work-order group
            var turned = await Alarm("报警_记录表", scheme, rule, "BF001", "出水压力", 1, new DateTime(2024, 3, 5, 10, 0, 0), new DateTime(2024, 3, 5, 11, 0, 0));
            // Setting the flag directly in the table keeps the feedback path out of this check.
            await fixture.Sql("UPDATE [报警_记录表] SET [IsTransWorkOrder] = 1 WHERE [ID] = @turned", new { turned });
            search.deviceType = "二供泵房";
            // BF001 is now expected in two groups, one per IsTransWorkOrder value, each holding
            // one alarm; ordering by the flag puts false first.
            var groups = (await devices.GetAlarmHistoryByPage(search)).list.Where(x => x.StationCode == "BF001").OrderBy(x => x.IsTransWorkOrder);
            Assert.Equal(new[] { (false, id), (true, turned) }, groups.Select(x => (x.IsTransWorkOrder, Assert.Single(x.AlarmRecords).AlertlogID)));
        }

        [Fact]
        public async Task J29_SchemeIsCreatedFilledEditedAndListed()
        {
            await Pumps();
            await fixture.SetConfig("物联平台报警", "0");
            // InsertAlarmSchemeName returns the new scheme id, which the detail below must carry
            // as ID.
            var id = await Alarms.InsertAlarmSchemeName(new AlarmSchem { name = "水厂出水水质", deviceType = "水厂", type = "报警", creator = "admin" });
            var detail = new AlarmInfoDetail { ID = id, name = "水厂出水水质", InfoType = "针对所有设备有效", Rule = "", StartDate = "2024-05-01" };
            // Higher is set and Lower is left unset, giving a line with only an upper limit.
            detail.DeviceTypeAlarms.Add(new DeviceTypeAlarm { TagName = "出水浊度", Level = 1, ComputeMode = "直接取值", Higher = 1 });
            await Alarms.SaveAlarmInfoDetail(detail);

            var saved = Assert.Single(await Alarms.GetAlarmSchemeDetail(id));
            var line = Assert.Single(saved.DeviceTypeAlarms);
            Assert.Equal(("出水浊度", 1.0, "2024-05-01"), (line.TagName, line.Higher, saved.StartDate));
            // The saved line is edited in place and reused, so the update carries its stored
            // identity. The added 余氯 line has Type 2 and only a lower limit.
            line.Higher = 0.8;
            detail.DeviceTypeAlarms = new List<DeviceTypeAlarm> { line, new DeviceTypeAlarm { Type = 2, TagName = "余氯", Level = 2, ComputeMode = "直接取值", Lower = 0.05 } };
            // An empty string is the expected result of a successful update.
            Assert.Equal("", await Alarms.UpdateAlarmInfoDetail(detail));

            var lines = Assert.Single(await Alarms.GetAlarmSchemeDetail(id)).DeviceTypeAlarms.OrderBy(x => x.TagName);
            // A null limit interpolates as nothing. So 余氯, with no upper limit, reads '余氯 0.05 ',
            // and 出水浊度, with no lower limit, has two spaces. Ordering puts 余氯 first.
            Assert.Equal(new[] { "余氯 0.05 ", "出水浊度  0.8" }, lines.Select(x => $"{x.TagName} {x.Lower} {x.Higher}"));
            // The list is filtered by type 报警 and the name fragment 出水水质, and is grouped by device
            // type with the schemes under it.
            var listed = Assert.Single(await Alarms.GetAlarmSchemeList(null, "报警", "出水水质", null, null));
            Assert.Equal(("水厂", "水厂出水水质"), (listed.DeviceType, Assert.Single(listed.SchemeList).Name));
            // A second insert with the same name is expected to fail, whatever the creator.
            Assert.Equal("方案名不能重复", (await Assert.ThrowsAsync<Exception>(
                () => Alarms.InsertAlarmSchemeName(new AlarmSchem { name = "水厂出水水质", deviceType = "水厂", type = "报警" }))).Message);

            // a device-specific scheme: each device keeps its own one line per indicator through an edit and an add
            var pair = new AlarmInfoDetail { ID = await Alarms.InsertAlarmSchemeName(new AlarmSchem { name = "泵房进水", deviceType = "二供泵房", type = "报警" }),
                name = "泵房进水", InfoType = "针对特定设备有效", Rule = "", DeviceCodes = new List<string> { "BF001", "BF002" } };
            // One sensor line for 进水压力 is expected to expand into one rule row per listed device,
            // as the query further down shows for BF001 and BF002.
            pair.SensorAlarms.Add(new SensorAlarm { TagName = "进水压力", Level = 1, ComputeMode = "直接取值", Higher = 0.35 });
            await Alarms.SaveAlarmInfoDetail(pair);
            // The second scheme reuses pair's device list and sensor lines. Pair's SensorAlarms is
            // later replaced with a new list, and this scheme's 0.35 limits are expected to stay
            // as they are.
            var other = new AlarmInfoDetail { ID = await Alarms.InsertAlarmSchemeName(new AlarmSchem { name = "泵房进水二", deviceType = "二供泵房", type = "报警" }),
                name = "泵房进水二", InfoType = "针对特定设备有效", Rule = "", DeviceCodes = pair.DeviceCodes, SensorAlarms = pair.SensorAlarms };
            await Alarms.SaveAlarmInfoDetail(other);
            // open alarms of the scheme are matched to an edited line by their sensor: the edited one ends, one whose 配置ID is that sensor's id does not
            var inletLine = await Scalar("SELECT [ID] FROM [报警_传感器配置表] WHERE [方案ID] = @ID AND [sensorID] = @sensor", new { pair.ID, sensor = await Sensor("BF001", "进水压力") });
            await Alarm("报警_记录表", pair.ID, inletLine, "BF001", "进水压力", 1, DateTime.Now.AddHours(-1), null);
            var untouched = await Alarm("报警_记录表", pair.ID, await Sensor("BF001", "进水压力"), "BF001", "出水压力", 1, DateTime.Now.AddHours(-1), null);
            // Key names the existing 进水压力 line to edit to 0.4; the Type 2 line adds 出水压力 at 0.6
            // for both devices.
            pair.SensorAlarms = new List<SensorAlarm> { new SensorAlarm { Key = "进水压力", TagName = "进水压力", Level = 1, ComputeMode = "直接取值", Higher = 0.4 },
                new SensorAlarm { Type = 2, TagName = "出水压力", Level = 2, ComputeMode = "直接取值", Higher = 0.6 } };
            await Alarms.UpdateAlarmInfoDetail(pair);
            // Only the alarm whose 配置ID is not a rule row id stays open; the one tied to the
            // edited rule row is expected to be closed.
            Assert.Equal(new[] { untouched }, await fixture.Get<IDapperService>().QueryAsync<int>("SELECT [ID] FROM [报警_记录表] WHERE [方案ID] = @ID AND [结束时间] IS NULL ORDER BY [ID]", pair));
            // Each device ends with one row per indicator, holding the edited limit 0.4 and the
            // added 0.6; ORDER BY 1 sorts by the built text.
            Assert.Equal(new[] { "BF001 出水压力 0.6", "BF001 进水压力 0.4", "BF002 出水压力 0.6", "BF002 进水压力 0.4" }, await fixture.Get<IDapperService>().QueryAsync<string>(
                @"SELECT t.[Code] + ' ' + s.[Name] + ' ' + CAST(a.[报警高限] AS varchar(10)) FROM [报警_传感器配置表] a JOIN [SCADA_Sensor] s ON s.[ID] = a.[sensorID]
                  JOIN [SCADA_Station] t ON t.[ID] = s.[StationID] WHERE a.[方案ID] = @ID ORDER BY 1", pair));
            // The other scheme still holds its two 0.35 rows.
            Assert.Equal(new[] { 0.35, 0.35 }, await fixture.Get<IDapperService>().QueryAsync<double>("SELECT [报警高限] FROM [报警_传感器配置表] WHERE [方案ID] = @ID", other));
            // a deleted line ends (and deletes) its open alarms before it goes
            var removed = await Alarm("报警_记录表", pair.ID, inletLine, "BF001", "进水压力", 1, DateTime.Now.AddHours(-1), null);
            // A line with Type 1 and the key of 进水压力 is expected to remove that indicator's rows
            // for every device of the scheme.
            pair.SensorAlarms = new List<SensorAlarm> { new SensorAlarm { Type = 1, Key = "进水压力", TagName = "进水压力" } };
            await Alarms.UpdateAlarmInfoDetail(pair);
            Assert.Equal(1, await Scalar("SELECT COUNT(1) FROM [报警_记录表] WHERE [ID] = @removed AND [结束时间] IS NOT NULL AND [是否删除] = 1", new { removed }));
            Assert.Equal(0, await Scalar("SELECT COUNT(1) FROM [报警_传感器配置表] a JOIN [SCADA_Sensor] s ON s.[ID] = a.[sensorID] WHERE a.[方案ID] = @ID AND s.[Name] = '进水压力'", pair));
        }

        [Fact]
        public async Task J30_EditorLooksUpIndicatorsAndAlarmEventTypes()
        {
            await Pumps();
            // Type 1 takes device type names and type 3 takes device codes; both are expected to
            // yield the indicator names of the matching device type.
            Assert.Equal(new[] { "出水压力", "进水压力" }, (await Alarms.GetTagNameList(new IndecatorM { type = "1", query = new List<string> { "二供泵房" } })).OrderBy(x => x));
            Assert.Equal(new[] { "余氯", "出水浊度" }, (await Alarms.GetTagNameList(new IndecatorM { type = "3", query = new List<string> { "SC001" } })).OrderBy(x => x));
            var fields = new[] { "报警记录ID", "报警级别", "报警来源", "报警站点", "报警指标", "报警数据", "报警类型", "报警内容", "报警时间", "备注" };
            // Two event types; their main tables get field rows in the loop below.
            await fixture.Sql("INSERT INTO [工单事件配置表] ([事件名称], [事件主表]) VALUES ('系统报警', 'SCADA报警事件表'), ('管网巡检', '巡检事件表')");
            // SCADA报警事件表 gets all ten fields and 巡检事件表 gets all but 报警记录ID; only 系统报警 is expected
            // back from the event type list.
            foreach (var (table, field) in fields.Select(f => ("SCADA报警事件表", f)).Concat(fields.Skip(1).Select(f => ("巡检事件表", f))))
            {
                await fixture.Sql("INSERT INTO [工单表字段配置表] ([表名], [字段名]) VALUES (@table, @field)", new { table, field });
            }

            var alarmEvent = Assert.Single(await Alarms.GetAlarmEventTypeList());
            Assert.Equal(("系统报警", "SCADA报警事件表"), (alarmEvent.EventName, alarmEvent.EventTable));
            // An empty query list is rejected with the same message as a missing one.
            Assert.Equal("type、query参数不能为空", (await Assert.ThrowsAsync<Exception>(
                () => Alarms.GetTagNameList(new IndecatorM { type = "1", query = new List<string>() }))).Message);
        }

        /// <summary>
        /// One client for all tests in the class; it only reads the platform's state and case
        /// endpoints.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>The IoT stand-in's state of one site: active alarm schemes, alarm service, recipient cache refreshes.</summary>
        private async Task<JsonNode> IotSite(string siteCode)
        {
            // The platform reports every site at once. The site is picked by SiteCode, and a site
            // that has never synced gives null.
            var state = JsonNode.Parse(await http.GetStringAsync(fixture.PlatformsUrl + "/iot/State"));
            return state["sites"].AsArray().FirstOrDefault(x => (string)x["SiteCode"] == siteCode);
        }

        [Fact]
        public async Task J31_SchemeIsSwitchedAndDeletedWithTheIotPlatformWhereTheSiteSyncs()
        {
            await Pumps();
            var id = await Alarms.InsertAlarmSchemeName(new AlarmSchem { name = "水厂余氯", deviceType = "水厂", type = "报警", creator = "admin" });
            // Makes the scheme apply to every 水厂 device, so the 余氯 rule line below covers SC001.
            await fixture.Sql("UPDATE [报警_方案配置表] SET [方案类型] = '针对所有设备有效' WHERE [Id] = @id", new { id });
            var rule = await Scalar("INSERT INTO [报警_设备类型配置表] ([方案ID], [标签名], [报警等级], [取值方式], [是否删除]) VALUES (@id, '余氯', 1, '直接取值', 0); SELECT SCOPE_IDENTITY()", new { id });
            // An open alarm of the scheme, so the test can see that stopping the scheme closes its
            // alarms.
            var open = await Alarm("报警_记录表", id, rule, "SC001", "余氯", 1, DateTime.Now.AddHours(-1), null, "余氯偏低");
            await fixture.SetConfig("物联平台报警", "1");
            // The site code under which the sync is expected to appear in the platform's state.
            await fixture.SetConfig("SiteCode", "AlarmSite31");

            await Alarms.StartAlarmScheme(id);
            Assert.Contains(id, (await IotSite("AlarmSite31"))["ActiveCases"].AsArray().Select(x => (int)x));
            // Stopping is expected to remove the scheme from the site's active cases, close its
            // open alarm with 备注 方案停用, and disable the scheme.
            await Alarms.StopAlarmScheme(id);
            Assert.DoesNotContain(id, (await IotSite("AlarmSite31"))["ActiveCases"].AsArray().Select(x => (int)x));
            Assert.Equal(1, await Scalar("SELECT COUNT(*) FROM [报警_记录表] WHERE [ID] = @open AND [结束时间] IS NOT NULL AND [备注] = '方案停用'", new { open }));
            Assert.Equal(0, await Scalar("SELECT [是否启用] FROM [报警_方案配置表] WHERE [Id] = @id", new { id }));

            // With sync off, the scheme is started again, and the delete is still expected to
            // leave the site with no active cases.
            await fixture.SetConfig("物联平台报警", "0");
            await Alarms.StartAlarmScheme(id);
            await Alarms.DeleteAlarmScheme(id);
            Assert.Empty((await IotSite("AlarmSite31"))["ActiveCases"].AsArray());
            // Both flags were inserted as 0, so a sum of 2 means the scheme and its rule line are
            // both flagged deleted.
            Assert.Equal(2, await Scalar("SELECT (SELECT [是否删除] FROM [报警_方案配置表] WHERE [Id] = @id) + (SELECT [是否删除] FROM [报警_设备类型配置表] WHERE [ID] = @rule)", new { id, rule }));

            await fixture.SetConfig("物联平台报警", "1");
            await fixture.SetConfig("SiteCode", "");
            // Sync on with an empty SiteCode is expected to fail with the message below.
            Assert.Equal("获取不到siteCode导致同步物联平台状态失败", (await Assert.ThrowsAsync<Exception>(() => Alarms.StartAlarmScheme(id))).Message);
        }

        [Fact]
        public async Task J32_RulesInForceAreTakenFromEachScope()
        {
            var (scheme, _) = await Pumps();
            // A device-specific scheme for BF004 only, with one sensor rule on 进水压力 from 0.2 to
            // 0.5.
            var own = await Scalar(@"INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [方案类型], [报警类型], [是否启用], [是否删除])
                VALUES ('BF004进水压力', '二供泵房', '针对特定设备有效', '报警', 1, 0); SELECT SCOPE_IDENTITY()");
            await fixture.Sql(@"INSERT INTO [报警_传感器配置表] ([方案ID], [sensorID], [报警等级], [取值方式], [报警低限], [报警高限], [是否删除])
                VALUES (@own, @sensor, 1, '直接取值', 0.2, 0.5, 0)", new { own, sensor = await Sensor("BF004", "进水压力") });

            // For BF004, the 出水压力 rule comes from the scheme-wide line seeded by Pumps and the
            // 进水压力 rule from the device-specific line, one rule per indicator.
            var rules = await Alarms.GetSensorAlarmRule("BF004", "出水压力,进水压力");
            Assert.Equal(new[] { "出水压力 0.1 0.6", "进水压力 0.2 0.5" }, rules.Select(x => $"{x.SenName} {x.AlarmLowLimit} {x.AlarmHighLimit}").OrderBy(x => x));
            // Device-level rules are expected to list only devices with sensor rules of their own,
            // here BF004 with 进水压力.
            var device = Assert.Single(await Alarms.GetDeviceAlarmRule("二供泵房"));
            Assert.Equal(("BF004", "进水压力"), (device.DeviceCode, Assert.Single(device.SensorAlarmInfos).SenName));
            var schemes = await fixture.Get<IDeviceService>().GetDeviceAlarmScheme(new List<AlarmSchemeSearch>
                { new AlarmSchemeSearch { deviceType = "二供泵房", deviceCode = "BF004", sensorName = "出水压力,进水压力" } });
            // Each requested sensor's upper limit is expected in the order the names were given,
            // since no ordering is applied.
            Assert.Equal(new[] { "出水压力 0.6", "进水压力 0.5" }, schemes.Select(x => $"{x.sensorName} {x.HLimit}"));
        }

        [Fact]
        public async Task J33_AlarmJobsAreSwitchedOnAndOffAndOpenAlarmsClosed()
        {
            var (scheme, rule) = await Pumps();
            // Under version 4.0 the listener is checked through IsJobStart and the SQL Agent jobs
            // in msdb; J34 runs the same calls under 4.1 against the platform.
            await fixture.SetConfig("报警版本", "4.0");
            await fixture.SetConfig("物联平台报警", "0");
            Assert.False(await Alarms.IsJobStart());

            await Alarms.RegAlarmListener();
            Assert.True(await Alarms.IsJobStart());
            // Starting a job that is already running is expected to return code 2001 rather than
            // throw.
            var again = await Alarms.StartDBJob();
            Assert.Equal(("2001", "作业已是启用状态，启用作业失败！"), (again.statusCode, again.errMsg));
            // A null statusCode marks success.
            Assert.Null((await Alarms.StopDBJob()).statusCode);
            Assert.False(await Alarms.IsJobStart());
            Assert.Null((await Alarms.StartDBJob()).statusCode);
            Assert.True(await Alarms.IsJobStart());
            await Alarms.DeleteAlarmListener();
            Assert.False(await Alarms.IsJobStart());
            // After the listener is deleted, no SQL Agent job in msdb is left enabled.
            Assert.Equal(0, await Scalar("SELECT COUNT(*) FROM msdb.dbo.sysjobs WHERE enabled = 1"));

            // The trigger is disabled before the open alarm below is inserted.
            await Alarms.DisableTrigger();
            await Alarm("报警_记录表", scheme, rule, "BF004", "出水压力", 1, DateTime.Now.AddHours(-1), null);
            await Alarms.EndAlarm();
            // EndAlarm is expected to close every open history alarm, not only the one just added.
            Assert.Equal(0, await Scalar("SELECT COUNT(*) FROM [报警_记录表] WHERE [结束时间] IS NULL"));
        }

        [Fact]
        public async Task J34_IotAlarmServiceIsStartedStoppedAndRecachesRecipients()
        {
            await fixture.SetConfig("SiteCode", "AlarmSite34");
            await fixture.SetConfig("报警版本", "4.1");
            await fixture.SetConfig("物联平台报警", "0");
            Assert.False(await Alarms.IsIOTAlarm());

            await Alarms.RegAlarmListener();
            Assert.True(await Alarms.IsIOTAlarm());
            // The platform's state for the site is expected to show the alert service running
            // after registration and stopped after deletion.
            Assert.True((bool)(await IotSite("AlarmSite34"))["AlertServiceRunning"]);
            await Alarms.DeleteAlarmListener();
            Assert.False((bool)(await IotSite("AlarmSite34"))["AlertServiceRunning"]);
            // AlertCacheUsers is expected to report true, and the platform to count one refresh
            // for the site.
            Assert.True(await Alarms.AlertCacheUsers());
            Assert.Equal(1, (int)(await IotSite("AlarmSite34"))["CacheUserRefreshes"]);

            await fixture.SetConfig("SiteCode", "");
            // With no site code, the refresh is expected to throw.
            Assert.Equal("获取siteCode失败!", (await Assert.ThrowsAsync<Exception>(() => Alarms.AlertCacheUsers())).Message);
        }

        [Fact]
        public async Task J35_UrgentAlarmsOfASmartSchemeBecomeRepairCases()
        {
            var (_, rule) = await Pumps();
            // A workflow user named admin and a dictionary entry pointing WorkFlow服务 at the
            // fixture's platform URL, where the repair cases are then read back.
            await fixture.Sql("INSERT INTO [FLOW_USERS] ([名称], [工号]) VALUES ('admin', 'admin')");
            await fixture.AddDictionary("服务器信息", "WorkFlow服务", fixture.PlatformsUrl);
            // 智能工单 set to 紧急 names the level whose alarms are expected to become cases.
            var scheme = await Scalar(@"INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [方案类型], [报警类型], [是否启用], [是否删除], [智能工单])
                VALUES ('泵房智能工单', '二供泵房', '针对所有设备有效', '报警', 1, 0, '紧急'); SELECT SCOPE_IDENTITY()");
            // Two open alarms: the level-2 one is expected to become a case and the level-1 one is
            // not.
            var urgent = await Alarm("报警_记录表", scheme, rule, "BF002", "出水压力", 2, new DateTime(2024, 2, 1, 8, 0, 0), null, "J35出水压力过高");
            await Alarm("报警_记录表", scheme, rule, "BF002", "出水压力", 1, new DateTime(2024, 2, 1, 9, 0, 0), null, "J35出水压力偏高");

            await Alarms.AutoTurnToRepairOrder();

            // Cases from other tests may sit on the same platform, so only posts whose 报警内容 starts
            // with J35 are taken; Single then also proves that the level-1 alarm was not posted.
            var cases = JsonNode.Parse(await http.GetStringAsync(fixture.PlatformsUrl + "/PandaWorkFlow/WorkFlow/EventManage/Cases")).AsArray()
                .Select(x => x["Post"]?["flowNodeMeta"]?["Values"] as JsonArray)
                .Where(x => x != null && x.Any(v => (string)v["FieldName"] == "报警内容" && ((string)v["FieldValue"])?.StartsWith("J35") == true));
            // Maps field names to values, so each posted field can be checked by name, including
            // the start time in yyyy-MM-dd HH:mm:ss form.
            var posted = Assert.Single(cases).ToDictionary(v => (string)v["FieldName"], v => (string)v["FieldValue"]);
            Assert.Equal((urgent.ToString(), "紧急", "BF002号二供泵房", "出水压力", "2024-02-01 08:00:00"),
                (posted["报警记录ID"], posted["报警级别"], posted["报警来源"], posted["报警指标"], posted["报警时间"]));
        }

        [Fact]
        public async Task J36_DashboardCountsTheAlarmsOfEachDayLevelStatusAndDuration()
        {
            var (scheme, rule) = await Pumps();
            // The first alarm falls before the window and is the previous period's only alarm. The
            // other three fall in the window: one lasts 10 minutes, one lasts 26 hours, and one is
            // still open.
            await Alarm("报警_记录表", scheme, rule, "BF001", "出水压力", 1, new DateTime(2024, 4, 15, 8, 0, 0), new DateTime(2024, 4, 15, 9, 0, 0));
            await Alarm("报警_记录表", scheme, rule, "BF001", "出水压力", 1, new DateTime(2024, 5, 3, 8, 0, 0), new DateTime(2024, 5, 3, 8, 10, 0));
            var urgent = await Alarm("报警_记录表", scheme, rule, "BF001", "出水压力", 2, new DateTime(2024, 5, 10, 9, 0, 0), new DateTime(2024, 5, 11, 11, 0, 0), "出水压力过高");
            await Alarm("报警_记录表", scheme, rule, "BF002", "出水压力", 1, new DateTime(2024, 5, 20, 10, 0, 0), null);
            // Feedback half an hour after the urgent alarm started, linked to it through 反馈ID.
            await fixture.Sql(@"INSERT INTO [SCADA_AlertFeedBack] ([反馈人], [反馈时间], [反馈内容]) VALUES ('张三', '2024-05-10 09:30:00', '已处理');
                UPDATE [报警_记录表] SET [反馈ID] = SCOPE_IDENTITY() WHERE [ID] = @urgent", new { urgent });

            var curve = (await Alarms.GetAlarmHistoryCurve("二供泵房", "2024-05-01", "2024-05-31", "month", 0, false)).ToList();
            // A month window yields one point per day, 31 here; only the three alarm days have Num
            // 1.
            Assert.Equal(31, curve.Count);
            Assert.Equal(new[] { "2024-05-03", "2024-05-10", "2024-05-20" }, curve.Where(x => x.Num == 1).Select(x => x.Time));
            Assert.Equal(0.9, await Alarms.GetSensorPassRate("BF001", null, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31)), 6);

            var compare = await Alarms.GetAlarmCompare("二供泵房", "2024-05-01", "2024-05-31", "month", 0, false);
            // Three alarms in the window against one in the month before; the expected 200 fits (3
            // − 1) / 1 × 100.
            Assert.Equal((3, 1.0, 0.0, 200.0), (compare.Num, compare.HNum, compare.TNum, compare.HRatio));
            // Each day's Value is keyed by level name.
            Assert.Equal((31, 1, 1), (compare.list.Count, compare.list.Single(x => x.Time == "2024-05-10").Value["紧急"], compare.list.Single(x => x.Time == "2024-05-20").Value["普通"]));

            var statics = await Alarms.GetAlarmTypeStatics("二供泵房", "2024-05-01", "2024-05-31", 0, false);
            string Counts(List<AlarmTypeData> list) => string.Join(",", list.OrderBy(x => x.Type).Select(x => $"{x.Type}{x.Num}"));
            Assert.Equal("报警总数3,阈值报警3", Counts(statics.TypeList));
            Assert.Equal("普通2,紧急1", Counts(statics.DegreeList));
            // The ended alarm without feedback counts as 已恢复, the one with feedback as 已确认, and
            // the open one as 未处理.
            Assert.Equal("已恢复1,已确认1,未处理1", Counts(statics.StatusList));
            // The 10-minute alarm lands in 0-10分钟, the 26-hour alarm in 1-7天, and the open one,
            // still running, in 7天以上.
            Assert.Equal("0-10分钟1,1-7天1,7天以上1", Counts(statics.DurationList));
            // Counts per device: BF001 has two alarms in the window and BF002 has one.
            Assert.Equal(new[] { "BF001号二供泵房2", "BF002号二供泵房1" }, statics.FrequencyList.Select(x => x.Type + x.Num));

            var evaluation = await Alarms.GetCapabilityEvaluation("二供泵房", "2024-05-01", "2024-05-31", 0, false);
            Assert.Equal((3.0, 2, 1), (evaluation.TotalNum, evaluation.CommonNum, evaluation.UrgentNum));
            // The expected numbers fit the data: (10 + 1560) / 2 = 785 minutes of average
            // duration, 30 minutes from start to feedback, 1560 minutes for the one urgent alarm,
            // and 2 of 3 alarms ended, rounded to 0.67.
            Assert.Equal((785.0, 30.0, 1560.0, 0.67), (evaluation.Capability1.ExcuteRate, evaluation.Capability1.RsponseRate,
                evaluation.Capability1.UrgentCapability, evaluation.Capability1.RepairCapability));
            // A null date type is rejected.
            Assert.Equal("日期类型必填！", (await Assert.ThrowsAsync<Exception>(() => Alarms.GetAlarmHistoryCurve("二供泵房", "2024-05-01", "2024-05-31", null, 0, false))).Message);
        }

        [Fact]
        public async Task J37_FaultsRisksAndAdviceAreRankedForTheWindow()
        {
            var (scheme, rule) = await Pumps();
            // A fault scheme with 是否为故障 set, a prevention advice and a custom alarm content.
            var fault = await Scalar(@"INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [方案类型], [报警类型], [是否启用], [是否删除], [是否为故障], [防范建议], [自定义报警内容])
                VALUES ('泵房故障', '二供泵房', '针对所有设备有效', '报警', 1, 0, 1, '定期检修水泵', '水泵故障'); SELECT SCOPE_IDENTITY()");
            foreach (var day in new[] { 2, 3 })
            {
                // Each pass adds a fault alarm with a fault cause on BF001 and, ten days later, a
                // normal pump-room alarm on BF002, all within June.
                var id = await Alarm("报警_记录表", fault, rule, "BF001", "进水压力", 2, new DateTime(2024, 6, day, 8, 0, 0), new DateTime(2024, 6, day, 9, 0, 0), "水泵停机");
                await fixture.Sql("UPDATE [报警_记录表] SET [故障原因] = '轴承磨损' WHERE [ID] = @id", new { id });
                await Alarm("报警_记录表", scheme, rule, "BF002", "出水压力", 1, new DateTime(2024, 6, day + 10, 8, 0, 0), new DateTime(2024, 6, day + 10, 9, 0, 0));
            }
            // Only the first entry names indicators that have alarms; the 余氯 entry has none and is
            // not expected among the advice.
            await fixture.Sql(@"INSERT INTO [台账_专家知识库] ([类型], [标题], [详情], [指标名称], [是否删除]) VALUES
                ('设备', '压力异常', '检查减压阀和水泵', '出水压力,进水压力', 0), ('水质', '余氯低', '加氯', '余氯', 0)");
            string Rank(IEnumerable<AlarmFaultModel> list) => string.Join(",", list.Select(x => $"{x.DeviceName} {x.Contnet} {x.Num}"));

            // The fault rank groups by device and fault cause: two 轴承磨损 faults on BF001.
            Assert.Equal("BF001号二供泵房 轴承磨损 2", Rank(await Alarms.GetAlarmFaultRank("二供泵房", "2024-06-01", "2024-06-30", 0, false)));
            // The risk rank counts BF002's two alarms under their default content 出水压力偏高.
            Assert.Equal("BF002号二供泵房 出水压力偏高 2", Rank(await Alarms.GetAlarmRiskRank("二供泵房", "2024-06-01", "2024-06-30", 0, false)));
            // The suggestions come from the fault scheme's advice, counted twice for BF001.
            Assert.Equal("BF001号二供泵房 定期检修水泵 2", Rank(await Alarms.GetAlarmRiskSuggestions("二供泵房", "2024-06-01", "2024-06-30", 0, false)));
            // The risk factor is expected with an empty device name, so the text starts with a
            // space, and with the scheme's custom content.
            Assert.Equal(" 水泵故障 2", Rank(await Alarms.GetAlarmRiskFactor("二供泵房", "2024-06-01", "2024-06-30", 0, false)));
            var advice = Assert.Single(await Alarms.GetAlarmAdvice("二供泵房", "2024-06-01", "2024-06-30", 0, false));
            // The count of 4 sums the two 进水压力 fault alarms and the two 出水压力 alarms, since the
            // entry names both indicators.
            Assert.Equal(("压力异常", "检查减压阀和水泵", 4), (advice.Title, advice.Advice, advice.Num));
            // An unknown device type is rejected.
            Assert.Equal("设备类型不存在!", (await Assert.ThrowsAsync<Exception>(() => Alarms.GetAlarmFaultRank("无此类型", "2024-06-01", "2024-06-30", 0, false))).Message);
        }

        [Fact]
        public async Task J38_MobileCountsCommonAndUrgentAlarmsPerDevice()
        {
            var (scheme, rule) = await Pumps();
            // BF003 gets two level-1 and one level-2 ended history alarms, expected as 2 common
            // and 1 urgent.
            foreach (var (code, level, day) in new[] { ("BF003", 1, 2), ("BF003", 2, 3), ("BF003", 1, 4) })
            {
                await Alarm("报警_记录表", scheme, rule, code, "出水压力", level, new DateTime(2024, 7, day, 8, 0, 0), new DateTime(2024, 7, day, 9, 0, 0));
            }
            await Alarm("报警_记录表_实时表", scheme, rule, "BF004", "出水压力", 2, new DateTime(2024, 7, 6, 8, 0, 0), null);

            var page = await fixture.Get<IMobileDeviceService>().GetAlarmStatic(new Q_AlarmStatic
                { DeviceTypes = "二供泵房", DateFrom = new DateTime(2024, 7, 1), DateTo = new DateTime(2024, 7, 31), pageIndex = 1, pageSize = 10 });
            // BF004: urgent alarms only, and that one open (no 结束时间)
            Assert.Equal(new[] { ("BF003", "BF003号二供泵房", 2, 1), ("BF004", "BF004号二供泵房", 0, 1) },
                page.list.Select(x => (x.Code, x.Name, x.CommonNum, x.UrgentNum)));
        }
    }
}
