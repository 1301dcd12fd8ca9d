/*
 * Exercises the monitoring application services against a database prepared by the shared
 * MonitorFixture. Each test seeds rows with raw SQL, calls one or more services resolved from the
 * fixture, and checks both the returned models and the rows left behind. One fixture instance
 * serves every test of the class, so tests use distinct device types, codes and user ids to keep
 * out of each other's data. Calls that reach the IoT platform are checked through IotRequests,
 * which reads the list of requests the platform service at PlatformsUrl reports it received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J39–J50: menus, notices, follows, data correction, prediction, map tips and monitoring configuration.</summary>
    public class ConfigurationTests : IClassFixture<MonitorFixture>
    {
        /// <summary>
        /// Given by xUnit and shared by all tests of this class, so rows written by one test stay
        /// visible to the others.
        /// </summary>
        private readonly MonitorFixture fixture;

        public ConfigurationTests(MonitorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Returns the first column of the first row through the fixture's IDapperService. It is
        /// used both for counts and for INSERT ... SELECT SCOPE_IDENTITY() to read back a new row's
        /// key.
        /// </summary>
        private Task<T> Scalar<T>(string sql, object param = null) => fixture.Get<IDapperService>().ExecuteScalarAsync<T>(sql, param);

        /// <summary>The bodies of the requests the IoT stand-in received on a path.</summary>
        private async Task<JObject[]> IotRequests(string path)
        {
            using var http = new HttpClient();
            // The /iot/State answer holds a requests array whose entries carry a path and a JSON
            // body. Only bodies whose path equals the argument exactly are returned, in the order
            // the array lists them.
            var state = JObject.Parse(await http.GetStringAsync(fixture.PlatformsUrl + "/iot/State"));
            return state["requests"].Where(r => (string)r["path"] == path).Select(r => (JObject)r["body"]).ToArray();
        }

        [Fact]
        public async Task J39_UserMenuIsReplacedAndReadBackInOrder()
        {
            // This existing menu row for user 39 must be gone afterwards. The expected list holds
            // only the two saved entries, in the order they were passed (m2 before m1), not sorted
            // by id.
            await fixture.Sql("INSERT INTO [配置_用户菜单表] ([菜单Id], [用户Id], [背景色], [序号]) VALUES ('old', 39, 'red', 0)");
            var devices = fixture.Get<IDeviceService>();
            await devices.SetUserMenuList(new UserMenuModel
            {
                userId = 39,
                models = { new MenuModel { menuId = "m2", color = "blue" }, new MenuModel { menuId = "m1", color = "green" } }
            });
            var menu = await devices.GetUserMenuList(39);
            Assert.Equal(new[] { "m2:blue", "m1:green" }, menu.models.Select(m => m.menuId + ":" + m.color));
        }

        [Fact]
        public async Task J40_OpeningANoticeMarksItReadForTheUser()
        {
            // SCOPE_IDENTITY gives the new notice key, which the read records below point at.
            var id = await Scalar<int>("INSERT INTO [台账_通知公告] ([标题], [内容], [是否删除]) VALUES ('停水', '明日停水', 0); SELECT SCOPE_IDENTITY()");
            // A deleted notice, which GetNoticeList is expected to leave out of the list.
            await fixture.Sql("INSERT INTO [台账_通知公告] ([标题], [内容], [是否删除]) VALUES ('旧', '已删', 1)");
            // Three unread records. Opening the notice as user 5 should mark that one read, giving
            // read 1 and unread 2 (users 6 and 7).
            await fixture.Sql("INSERT INTO [通知公告记录表] ([公告Id], [用户Id], [已读]) VALUES (@id, 5, 0), (@id, 6, 0), (@id, 7, 0)", new { id });
            var devices = fixture.Get<IDeviceService>();
            Assert.Equal(new[] { "停水" }, (await devices.GetNoticeList()).Select(n => n.title));
            var notice = await devices.GetNoticeInfo(id, 5);
            Assert.Equal(("明日停水", 1, 2), (notice.content, notice.read, notice.unread));
        }

        [Fact]
        public async Task J41_FollowAndUnfollowDevicesAndCameras()
        {
            await fixture.AddDeviceType("关注泵房", new[] { "出水压力" }, new[] { "GZ001" });
            var stationId = await Scalar<int>("SELECT [Id] FROM [SCADA_Station] WHERE [Code] = 'GZ001'");
            // Counts the follow rows of one user on this station. The local function captures
            // stationId.
            Task<int> Follows(int user) => Scalar<int>("SELECT COUNT(1) FROM [SCADA_StationAttention] WHERE [UserID] = @user AND [StationID] = @stationId", new { user, stationId });

            var devices = fixture.Get<IDeviceService>();
            // SetDeviceAttention toggles. The first call adds a follow and the second removes it,
            // so the count goes 1 then 0.
            await devices.SetDeviceAttention(41, "GZ001");
            Assert.Equal(1, await Follows(41));
            await devices.SetDeviceAttention(41, "GZ001");
            Assert.Equal(0, await Follows(41));

            var attention = fixture.Get<IStationAttentionService>();
            // AddAttention does not toggle. It rejects a second follow with an exception whose
            // message names the user and the device.
            Assert.True(await attention.AddAttention(42, "GZ001"));
            Assert.Equal(1, await Follows(42));
            var twice = await Assert.ThrowsAsync<Exception>(() => attention.AddAttention(42, "GZ001"));
            Assert.Equal("用户42已关注设备GZ001", twice.Message);
            Assert.True(await attention.CancelAttention(42, "GZ001"));
            Assert.Equal(0, await Follows(42));

            var video = fixture.Get<IVideoService>();
            // Video follows toggle in the same way, keyed by user and VMSID.
            await video.SaveVideoAttentionInfo(new SaveVideoAttentionParam { UserID = 41, VMSID = "cam-1" });
            Assert.Equal(1, await Scalar<int>("SELECT COUNT(1) FROM [安防_视频关注表] WHERE [用户ID] = 41 AND [VMSID] = 'cam-1'"));
            await video.SaveVideoAttentionInfo(new SaveVideoAttentionParam { UserID = 41, VMSID = "cam-1" });
            // This check counts all of user 41's video follows, so no other camera row may exist
            // for that user.
            Assert.Equal(0, await Scalar<int>("SELECT COUNT(1) FROM [安防_视频关注表] WHERE [用户ID] = 41"));
        }
    

        [Fact]
        public async Task J42_CorrectionsChangeTheDataAndLeaveAnAuditTrail()
        {
            // One history row holding 9.9, and two daily cumulative-flow statistics on 05-01 and
            // 05-03, with 05-02 absent.
            await fixture.AddDeviceType("纠错泵房", new[] { "出水压力" }, new[] { "JC001" });
            // Read back as a string because HisRecord and CorrectStatModel take userID as a
            // string. The name 张三 is what the audit records later report as Operator.
            var userId = await Scalar<string>("INSERT INTO [FLOW_USERS] ([名称]) VALUES ('张三'); SELECT SCOPE_IDENTITY()");
            await fixture.Sql("INSERT INTO [数据_历史_纠错泵房] ([设备编码], [采集时间], [出水压力]) VALUES ('JC001', '2024-05-01 10:00:00', 9.9)");
            await fixture.Sql(@"INSERT INTO [数据_统计_纠错泵房] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值], [统计值发生时间])
                VALUES ('JC001', '累计流量', '日', '2024-05-01', 'Sub', 10, '2024-05-01'), ('JC001', '累计流量', '日', '2024-05-03', 'Sub', 30, '2024-05-03')");
            var devices = fixture.Get<IDeviceService>();

            // Rewrites the 10:00 pressure from 9.9 to 0.3. LastPV is what the audit record checked
            // at the end reports as BeforeValue.
            await devices.UpdateHisRecord(new HisRecord
            {
                type = "update", deviceType = "纠错泵房", deviceCode = "JC001", userID = userId,
                Data = new List<DeviceAttribute> { new DeviceAttribute { SensorName = "出水压力", PT = "2024-05-01 10:00:00", PV = "0.3", LastPV = "9.9" } }
            });
            Assert.Equal(0.3, await Scalar<double>("SELECT [出水压力] FROM [数据_历史_纠错泵房] WHERE [设备编码] = 'JC001'"));

            // 05-02 is missing: the 30 of 05-03 is spread over the two days.
            await devices.CorrectStatRecord(new CorrectStatModel
            {
                deviceType = "纠错泵房", deviceCode = "JC001", indicatorName = "累计流量", cycle = "日", dateFrom = "2024-05-01", dateTo = "2024-05-03", userID = userId
            });
            // Reads only the rows after 05-01. The test expects a 05-02 row to have been created
            // and the 30 of 05-03 split evenly, 30 / 2 = 15 for each day.
            var spread = await fixture.Get<IDapperService>().QueryAsync<(string, double)>(
                "SELECT [统计时间], [统计值] FROM [数据_统计_纠错泵房] WHERE [统计时间] > '2024-05-01' ORDER BY [统计时间]");
            Assert.Equal(new[] { ("2024-05-02", 15.0), ("2024-05-03", 15.0) }, spread);

            // Asks the platform to recompute statistics for May. The test treats 0000 as success,
            // and the request body must carry the device code and a start time formatted with
            // seconds.
            var status = await devices.UpdateStatByIot(new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "纠错泵房", "JC001", userId);
            Assert.Equal("0000", status.statusCode);
            Assert.Contains(await IotRequests("Statistic/ManualStatistic"), r => (string)r["deviceCodeList"] == "JC001" && (string)r["startTime"] == "2024-05-01 00:00:00");

            // Audit records are filtered by device code and kind name. The history edit yields one
            // record and the statistic correction yields two, matching the two statistic rows it
            // touched.
            var history = await devices.GetErrorCorrectionRecords("JC001", "修改历史数据", null, null, null, 1, 10);
            var record = Assert.Single(history.list);
            Assert.Equal(("出水压力", "张三", "9.9", "0.3"), (record.IndicatorName, record.Operator, record.BeforeValue, record.AfterValue));
            var statistics = await devices.GetErrorCorrectionRecords("JC001", "修改统计数据", null, null, null, 1, 10);
            Assert.Equal(2, statistics.TotalCount);
        }

        [Fact]
        public async Task J43_StationAttributeChangeIsSentToThePlatformAndLogged()
        {
            await fixture.AddDeviceType("换表泵房", new[] { "累计流量" }, new[] { "HB001" });
            // SiteCode is a configuration value that the test expects to be copied into the
            // request sent to the platform.
            await fixture.SetConfig("SiteCode", "S1");
            var userId = await Scalar<string>("INSERT INTO [FLOW_USERS] ([名称]) VALUES ('李四'); SELECT SCOPE_IDENTITY()");
            // Replaces the cumulative flow reading 9999 with 100 from StartTime on.
            await fixture.Get<IDeviceService>().UpdateStationAttribute(new StationAttribute
            {
                DeviceType = "换表泵房", EquipLedgerCode = "HB001", SensorNames = "累计流量", Values = "100", LastValues = "9999",
                StartTime = "2024-05-01 00:00:00", userID = userId
            });
            // Assert.Single with a predicate requires exactly one UpdateStationAttribute request
            // for HB001 among all requests received, so no other test may send one for that code.
            var sent = Assert.Single(await IotRequests("UpdateStationAttribute"), r => (string)r["equipNo"] == "HB001");
            Assert.Equal(("累计流量", "100", "S1"), ((string)sent["propName"], (string)sent["value"], (string)sent["SiteCode"]));
            // The change is logged under the kind 换表, with the old value, the new value, and
            // StartTime as HappenTime.
            var record = Assert.Single((await fixture.Get<IDeviceService>().GetErrorCorrectionRecords("HB001", "换表", null, null, null, 1, 10)).list);
            Assert.Equal(("李四", "9999", "100", "2024-05-01 00:00:00"), (record.Operator, record.BeforeValue, record.AfterValue, record.HappenTime));
        }

        [Fact]
        public async Task CorrectionGuardsRejectIncompleteOrUnsupportedRequests()
        {
            await fixture.AddDeviceType("守卫泵房", new[] { "出水压力" }, new[] { "SW001" });
            var devices = fixture.Get<IDeviceService>();
            // Only the 小时 and 日 cycles are accepted, so a 月 correction fails before any data is
            // touched.
            var cycle = await Assert.ThrowsAsync<Exception>(() => devices.CorrectStatRecord(new CorrectStatModel
            {
                deviceType = "守卫泵房", deviceCode = "SW001", indicatorName = "出水压力", cycle = "月", dateFrom = "2024-05-01", dateTo = "2024-06-01"
            }));
            Assert.Equal("仅支持统计周期为'小时'或'日'!", cycle.Message);
            // PT must parse as a time. 昨天 does not, so the whole request fails with the format
            // message.
            var format = await Assert.ThrowsAsync<Exception>(() => devices.UpdateHisRecord(new HisRecord
            {
                type = "update", deviceType = "守卫泵房", deviceCode = "SW001", Data = new List<DeviceAttribute> { new DeviceAttribute { SensorName = "出水压力", PT = "昨天", PV = "0.3" } }
            }));
            Assert.Equal("请求参数列表数据格式不正确", format.Message);
            // Toggling a follow on a code with no station is rejected.
            var unknown = await Assert.ThrowsAsync<Exception>(() => devices.SetDeviceAttention(5, "NONE"));
            Assert.Equal("设备不存在", unknown.Message);
        }
    

        [Fact]
        public async Task J44_PredictionCurvesSetForecastsBesideActualValues()
        {
            await fixture.AddDeviceType("预测泵房", new[] { "出水压力" }, new[] { "YC001" });
            // The forecast table for the type is created here. Each row carries a time, a
            // Unix-second stamp, a cycle and the max, min and average.
            await fixture.Sql(@"CREATE TABLE [数据_智能_预测_预测泵房] ([设备编码] nvarchar(100), [指标名称] nvarchar(100), [预测时间] datetime, [预测时间戳] bigint,
                [预测周期] nvarchar(20), [预测周期值] int, [最大值] float, [最小值] float, [平均值] float)");
            async Task Forecast(DateTime time, double max, double min, double avg) => await fixture.Sql(
                "INSERT INTO [数据_智能_预测_预测泵房] VALUES ('YC001', '出水压力', @time, @stamp, '5分钟', 60, @max, @min, @avg)",
                new { time = time.ToString("yyyy-MM-dd HH:mm:ss"), stamp = new DateTimeOffset(time).ToUnixTimeSeconds(), max, min, avg });
            async Task History(DateTime time, double value) => await fixture.Sql(
                "INSERT INTO [数据_历史_预测泵房] ([设备编码], [采集时间], [出水压力]) VALUES ('YC001', @time, @value)", new { time = time.ToString("yyyy-MM-dd HH:mm:ss"), value });

            // May 1 scene: one history value at 01:00, and forecasts at 07:00 and 13:00.
            var day = new DateTime(2024, 5, 1);
            await History(day.AddHours(1), 0.31);
            await Forecast(day.AddHours(7), 0.4, 0.2, 0.3);
            await Forecast(day.AddHours(13), 0.9, 0.1, 0.5);
            // With dateTo at 06:00, the test still expects the 07:00 forecast but not the 13:00
            // one, next to the 01:00 history value.
            var intelligent = await fixture.Get<IPredictionService>().GetIntelligentPredict(new Q_Predict
            {
                deviceType = "预测泵房", deviceCode = "YC001", sensorName = "出水压力", dateFrom = day, dateTo = day.AddHours(6)
            });
            Assert.Equal(new[] { "2024-05-01 07:00:00:0.4" }, intelligent.predicts.Select(p => p.time + ":" + p.Max));
            Assert.Equal(new[] { "2024-05-01 01:00:00:0.31" }, intelligent.hisDatas.Select(h => h.time + ":" + h.value));

            await fixture.Sql(@"INSERT INTO [AI_数据_预测历史] ([设备编码], [指标名称], [预测类型], [预测时间], [预测值], [预测周期])
                VALUES ('YC001', '出水压力', 'Avg', '2024-05-01 00:00:00', 0.314, '日'), ('YC001', '出水压力', 'Avg', '2024-05-02 00:00:00', 0.325, '日')");
            // Stored daily predictions. Expected values are rounded to two places (0.314 to 0.31,
            // 0.325 to 0.33), and 05-03, which has no row, still appears with an empty value.
            var stored = await fixture.Get<IDeviceService>().GetDevicePredictData(new PredictSearch
            {
                dateType = "month", startDate = day, endDate = day.AddDays(2), deviceCode = "YC001",
                nameType = new List<NameType> { new NameType { Name = "出水压力", Type = "Avg" } }
            });
            Assert.Equal(new[] { "2024-05-01:0.31", "2024-05-02:0.33", "2024-05-03:" }, Assert.Single(stored.dataList).NameDate.Select(n => n.Time + ":" + n.Value));

            // Curve scene relative to now: history values of 0.3 and 0.5 in the last two hours,
            // forecasts one and two hours ahead, an hourly Max statistic of 0.5, and an alarm
            // scheme with high limit 0.45.
            var now = DateTime.Now;
            await History(now.AddHours(-2), 0.3);
            await History(now.AddHours(-1), 0.5);
            await Forecast(now.AddHours(1), 3, 1, 2);
            await Forecast(now.AddHours(2), 4, 0.5, 2.5);
            await fixture.Sql(@"INSERT INTO [数据_统计_预测泵房] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值], [更新时间])
                VALUES ('YC001', '出水压力', '小时', @hour, 'Max', 0.5, @hour)", new { hour = now.AddHours(-1).ToString("yyyy-MM-dd HH") });
            var schemeId = await Scalar<int>("INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [是否删除]) VALUES ('高压', '预测泵房', 0); SELECT SCOPE_IDENTITY()");
            await fixture.Sql("INSERT INTO [报警_设备类型配置表] ([方案ID], [标签名], [报警高限], [是否删除]) VALUES (@schemeId, '出水压力', 0.45, 0)", new { schemeId });
            // The expected his and future lists read as max, min, avg. History gives max 0.5, min
            // 0.3 and avg (0.3 + 0.5) / 2 = 0.4. Forecasts give max 4, min 0.5 and avg (2 + 2.5) /
            // 2 = 2.25.
            var curve = Assert.Single(await fixture.Get<IPredictionService>().GetPredictCurve(new Q_PredictCurve
            {
                deviceType = "预测泵房", deviceCodes = new List<string> { "YC001" }, sensorName = "出水压力", timeType = "12小时"
            }));
            Assert.Equal((0.45, "MPa"), (curve.alarmHighLimit, curve.unit));
            Assert.Equal(0.5, Assert.Single(curve.hisDetail).Max);
            Assert.Equal(new double?[] { 0.5, 0.3, 0.4 }, curve.his.Select(h => h.val));
            Assert.Equal(new double?[] { 4, 0.5, 2.25 }, curve.future.Select(f => f.val));
            // The first future point carries the time of the forecast holding the maximum of 4,
            // two hours ahead, formatted with seconds.
            Assert.Equal(now.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"), curve.future[0].time);

            // A real-time row that is online and not alarming, with value 0.456. The expected
            // realValue is 0.46, rounded to two places.
            await fixture.Sql("INSERT INTO [数据_实时_预测泵房] ([设备编码], [更新时间], [采集时间], [是否在线], [是否报警], [出水压力]) VALUES ('YC001', @now, @now, 1, 0, 0.456)", new { now });
            await fixture.Sql("INSERT INTO [SCADA_StationAttention] ([StationID], [UserID]) SELECT [Id], 1 FROM [SCADA_Station] WHERE [Code] = 'YC001' UNION ALL SELECT [Id], 2 FROM [SCADA_Station] WHERE [Code] = 'YC001'");
            var real = Assert.Single(await fixture.Get<IPredictionService>().GetRealDeviceList("预测泵房", "出水压力", 0, false, null, null));
            Assert.Equal(("YC001号预测泵房", 0.46, "在线", "MPa"), (real.sName, real.realValue, real.status, real.unit));
        }
    

        [Fact]
        public async Task J45_MapTipsCarryCardIndicatorsAndWaterQualityState()
        {
            Assert.Empty(await fixture.Get<IFenmeViaService>().GetMapTipInfo(null, null)); // no type has card points yet
            await fixture.AddDeviceType("地图泵房", new[] { "出水压力" }, new[] { "DT001" });
            // The water-quality type has a text column 浊度标记 beside 浊度. A value of 正常 is expected
            // to read as 达标, and 超标 as 不达标.
            await fixture.AddDeviceType("地图水质", new[] { "浊度", "浊度标记" }, new[] { "SZ001", "SZ002" });
            // A type with no devices, used for the empty-ledger case below.
            await fixture.AddDeviceType("地图空水质", new[] { "浊度" }, new string[0]);
            await fixture.Sql("INSERT INTO [数据_实时_地图泵房] ([设备编码], [出水压力]) VALUES ('DT001', 0.32)");
            await fixture.Sql("INSERT INTO [数据_实时_地图水质] ([设备编码], [浊度], [浊度标记]) VALUES ('SZ001', 0.5, '正常'), ('SZ002', 3, '超标')");
            // Card indicators for each type. 配置规则 is NULL or empty for every type here.
            await fixture.Sql(@"INSERT INTO [配置_设备监控模型配置表] ([设备类型], [卡片重点指标], [配置规则]) VALUES ('地图泵房', '出水压力', NULL), ('地图水质', '浊度', ''), ('地图空水质', '浊度', NULL)");
            var tips = await fixture.Get<IFenmeViaService>().GetMapTipInfo(null, null);
            // info is a JSON array string. Each device entry carries a name, a coordinate and a
            // 卡片重点指标 array of indicator-to-value objects.
            var pump = JArray.Parse(Assert.Single(tips, t => t.type == "地图泵房").info);
            Assert.Equal(("DT001号地图泵房", "120.1,30.2", 0.32), ((string)pump[0]["设备名称"], (string)pump[0]["坐标位置"], (double)pump[0]["卡片重点指标"][0]["出水压力"]));
            var quality = JArray.Parse(Assert.Single(tips, t => t.type == "地图水质").info);
            Assert.Equal(new[] { "SZ001号地图水质:达标", "SZ002号地图水质:不达标" }, quality.Select(q => (string)q["设备名称"] + ":" + (string)q["状态"]));
            Assert.Equal("[]", Assert.Single(tips, t => t.type == "地图空水质").info); // a water-quality ledger with no devices
        }
    

        [Fact]
        public async Task J46_MonitorConfigurationIsMergedPerTypeAndTheme()
        {
            var service = fixture.Get<IDeviceMonitorConfigService>();
            Task<int> Rows() => Scalar<int>("SELECT COUNT(1) FROM [配置_设备监控模型配置表] WHERE [设备类型] = '监控泵房'");
            // Four saves follow: two generic saves for the type, one scheme save for theme 夜间, and
            // a repeat of the generic save.
            await service.AddOrUpdateMonitorConf(new DeviceMonitorConfig { DeviceType = "监控泵房", CardPoints = "出水压力,进水压力", ListPoints = "出水压力" });
            await service.AddOrUpdateMonitorConf(new DeviceMonitorConfig { DeviceType = "监控泵房", CardPoints = "出水压力,进水压力,流量,液位", ListPoints = "流量" });
            await service.AddOrUpdateMonitorConf(new DeviceMonitorConfig { DeviceType = "监控泵房", Type = "方案", Theme = "夜间", CardPoints = "液位" });
            // Saving the generic config again leaves the scheme's row alone.
            await service.AddOrUpdateMonitorConf(new DeviceMonitorConfig { DeviceType = "监控泵房", CardPoints = "出水压力,进水压力,流量,液位", ListPoints = "流量" });
            // Two rows remain: the generic saves merge into one row and the scheme keeps its own.
            Assert.Equal(2, await Rows());
            Assert.Equal(new[] { "夜间" }, await service.GetThemeConfigList("监控泵房"));

            // The expected card and table points keep only the first three of the four names saved
            // last. ListPoints is the last saved value, and STipPoints is expected to be 出水压力.
            var generic = Assert.Single(await service.GetConfigsByDeviceTypeListAsync(new[] { "监控泵房" }, null, null, false));
            Assert.Equal(("出水压力,进水压力,流量", "出水压力,进水压力,流量", "流量", "出水压力"), (generic.CardPoints, generic.TablePoints, generic.ListPoints, generic.STipPoints));
            // Passing the theme returns the scheme row instead of the generic one.
            var night = Assert.Single(await service.GetConfigsByDeviceTypeListAsync(new[] { "监控泵房" }, "夜间", null, false));
            Assert.Equal(("液位", "夜间"), (night.CardPoints, night.Theme));

            // Deleting by type, 方案 and theme removes only the scheme row. An empty kind with a
            // null theme then removes the generic row.
            await service.DeleteMonitorConf("监控泵房", "方案", "夜间");
            Assert.Equal(1, await Rows());
            await service.DeleteMonitorConf("监控泵房", "", null);
            Assert.Equal(0, await Rows());
        }
    

        [Fact]
        public async Task J47_IndicatorMappingsAreAddedUpdatedAndDeleted()
        {
            var service = fixture.Get<IDeviceIndicatorConfigService>();
            await service.AddRangeDeviceIndicatorConfig(new List<DeviceIndicatorConfig>
            {
                new DeviceIndicatorConfig { DeviceType = "映射水厂", BusinessIndicator = "供水量", IndicatorName = "出水累计流量" },
                new DeviceIndicatorConfig { DeviceType = "映射水厂", BusinessIndicator = "液位指标", IndicatorName = "清水池液位" },
            });
            // A page index and size of 0 are expected to return every mapping.
            var added = (await service.GetDeviceIndicatorConfigs("映射水厂", 0, 0)).list;
            Assert.Equal(new[] { "供水量:出水累计流量", "液位指标:清水池液位" }, added.Select(c => c.BusinessIndicator + ":" + c.IndicatorName));

            // Id picks the row to update, and Id 0 adds a new mapping.
            await service.UpdateRangeDeviceIndicatorConfig(new List<DeviceIndicatorConfig>
            {
                new DeviceIndicatorConfig { Id = added[0].Id, DeviceType = "映射水厂", BusinessIndicator = "供水量", IndicatorName = "总出水累计流量" },
                new DeviceIndicatorConfig { Id = 0, DeviceType = "映射水厂", BusinessIndicator = "累流指标", IndicatorName = "进水累计流量" },
            });
            // After deleting the second original, two mappings remain (the updated one and the new
            // one). Page 1 of size 1 is expected to hold the updated first mapping.
            await service.DeleteDeviceIndicatorConfig(added[1].Id);
            var page = await service.GetDeviceIndicatorConfigs("映射水厂", 1, 1);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal((added[0].Id, "总出水累计流量"), (Assert.Single(page.list).Id, page.list[0].IndicatorName));
            // Deleting the same id a second time throws.
            var missing = await Assert.ThrowsAsync<Exception>(() => service.DeleteDeviceIndicatorConfig(added[1].Id));
            Assert.Equal("设备指标不存在,请检查设备指标主键ID!", missing.Message);
        }

        [Fact]
        public async Task J48_BusinessDefinitionsAreMergedNotDoubled()
        {
            var service = fixture.Get<IDeviceMonitorConfigService>();
            // Builds one business definition for 业务水厂 with a single business device. Its BizPoints
            // names the business indicators, and its Points map some of them to device indicators.
            BussinessConf Definition(string bizPoints, params (string biz, string name)[] points) => new BussinessConf
            {
                BizName = "供水", Product = "业务水厂",
                Devices = new List<BussinessDevice>
                {
                    new BussinessDevice
                    {
                        BizDeviceType = "水厂", DeviceType = "业务水厂", BizPoints = bizPoints, InUse = true,
                        Points = points.Select(p => new Point { Type = "业务水厂", BizName = p.biz, PName = p.name }).ToList()
                    }
                }
            };
            await service.SaveBussinessConfList(new List<BussinessConf> { Definition("供水量", ("供水量", "出水累计流量")) });
            // A second save for the same product replaces the mapping and adds 液位 to BizPoints.
            // The row counts stay at one definition and one indicator config, not two.
            await service.SaveBussinessConfList(new List<BussinessConf> { Definition("供水量,液位", ("供水量", "总出水累计流量")) });
            Assert.Equal(1, await Scalar<int>("SELECT COUNT(1) FROM [配置_设备类型业务定义表] WHERE [所属产品] = '业务水厂'"));
            Assert.Equal(1, await Scalar<int>("SELECT COUNT(1) FROM [配置_设备指标配置表] WHERE [设备类型] = '业务水厂'"));

            var device = Assert.Single(Assert.Single(await service.GetBussinessConf("业务水厂")).Devices);
            Assert.Equal(("水厂", "业务水厂", true), (device.BizDeviceType, device.DeviceType, device.InUse));
            // 液位 has no mapped point, so it reads back with an empty PName.
            Assert.Equal(new[] { "供水量:总出水累计流量", "液位:" }, device.Points.Select(p => p.BizName + ":" + p.PName));

            // Saved back as read, with a second business device of the same real type: the placeholder points have no PName.
            var read = await service.GetBussinessConf("业务水厂");
            // Adds a second business device with the same DeviceType. Its only point has a BizName
            // and no PName.
            read[0].Devices.Add(new BussinessDevice { BizDeviceType = "水池", DeviceType = "业务水厂", BizPoints = "液位", InUse = true, Points = new List<Point> { new Point { BizName = "液位" } } });
            await service.SaveBussinessConfList(read);
            Assert.Equal(new[] { "水厂", "水池" }, Assert.Single(await service.GetBussinessConf("业务水厂")).Devices.Select(d => d.BizDeviceType));
        }
    

        [Fact]
        public async Task J49_IndicatorCatalogueOfADeviceType()
        {
            await fixture.AddDeviceType("目录泵房", new[] { "出水压力", "进水压力", "泵开关" }, new[] { "ML001" });
            // In the point table named after the type, marks 泵开关 as a switch value and the two
            // pressures as float.
            await fixture.Sql(@"UPDATE [PointAddressEntry] SET [数据类型] = CASE WHEN [名称] = '泵开关' THEN '开关量' ELSE 'float' END
                WHERE [版本id] = (SELECT [ID] FROM [PointAddress] WHERE [FName] = '目录泵房点表')");
            // The keyword 压力 filters sensors by name, leaving the two pressures.
            var sensors = Assert.Single(await fixture.Get<IDeviceIndicatorConfigService>().GetDeviceSensors("目录泵房", "压力"));
            Assert.Equal("目录泵房", sensors.deviceType);
            Assert.Equal(new[] { "出水压力", "进水压力" }, sensors.sensors);

            // The norm list is expected to leave out 泵开关 and give each pressure unit MPa and 2
            // decimals. GetQuotaListByAccountNameAsync is expected to list all three.
            var norms = await fixture.Get<IDeviceService>().GetQutaList("目录泵房", 0, true);
            Assert.Equal(new[] { "出水压力:MPa:2", "进水压力:MPa:2" }, norms.Select(n => n.SensorName + ":" + n.Unit + ":" + n.DecimalPoint));
            var quotas = await fixture.Get<IDeviceMonitorConfigService>().GetQuotaListByAccountNameAsync("目录泵房", null, false);
            Assert.Equal(new[] { "出水压力", "进水压力", "泵开关" }, quotas.Select(q => q.Name));

            var typeId = await Scalar<int>("SELECT [ID] FROM [SCADA_SensorType] WHERE [Name] = '泵开关'");
            var type = Assert.Single(await fixture.Get<IScadaSensorTypeService>().GetSensorTypeListAsync(typeId));
            // The sensor type for 泵开关 is expected to come back with unit MPa.
            Assert.Equal(("泵开关", "MPa"), (type.Name, type.Unit));
        }

        [Fact]
        public async Task J50_StationAndPointSchemeLookUps()
        {
            await fixture.AddDeviceType("点表泵房", new[] { "出水压力", "控制阀" }, new[] { "DB001" });
            // The station's AddrSchemeID is compared below with the ID of the scheme found by
            // code.
            var station = await fixture.Get<IStationService>().GetStationByCode("DB001");
            Assert.Equal("DB001号点表泵房", station.Name);
            var groupId = await Scalar<int>("INSERT INTO [配置_点表分组配置表] ([分组名称], [分组排序]) VALUES ('控制', 1); SELECT SCOPE_IDENTITY()");
            // Makes 控制阀 writable and puts it in group 控制. 出水压力 stays ungrouped and reads back with
            // an empty group name.
            await fixture.Sql("UPDATE [PointAddressEntry] SET [是否写入] = 1, [点位分组ID] = @groupId WHERE [名称] = '控制阀'", new { groupId });

            var points = fixture.Get<IPointAddressEntryService>();
            var scheme = Assert.Single(await points.GetPointAddressModelAsync("DB001", 0));
            Assert.Equal(("DB001", station.AddrSchemeID, "点表泵房点表"), (scheme.Code, (int?)scheme.ID, scheme.Name));
            // The entries are looked up by the scheme's ID and name. Each reports its group name
            // and write flag.
            var entries = await points.GetPointAddressEntryModelAsync(scheme.ID, 0, "点表泵房点表");
            Assert.Equal(new[] { "出水压力::False", "控制阀:控制:True" }, entries.Select(e => e.Name + ":" + e.GroupName + ":" + e.IsWrite));
        }
    }
}
