/*
 * Checks the pipe-pressure, source-water, unified-access, video and water/electricity services
 * against one shared fixture database. Each test seeds rows through fixture helpers and raw SQL,
 * resolves a service through fixture.Get, and compares the service results with figures worked out
 * from those rows. The fixture and its data persist across the tests of the class, so each test
 * uses its own device-type names. AddEnergyType returns early when its statistics table already
 * exists, so the energy tests and the guard test can each seed it in any order. Some tests post
 * tasks over HTTP to fixture.PlatformsUrl or set SiteCode to S1 before querying camera and
 * platform data.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J58–J68: pipe pressure, water sources, platform overview, video and energy use.</summary>
    public class PipeVideoEnergyTests : IClassFixture<MonitorFixture>
    {
        /// <summary>
        /// xUnit shares one instance across every test in the class through IClassFixture. Device
        /// types, tables and rows added by one test therefore remain visible to the others.
        /// </summary>
        private readonly MonitorFixture fixture;

        public PipeVideoEnergyTests(MonitorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Returns the first column of the first row as int. The inserts that use it end with
        /// SELECT SCOPE_IDENTITY(), so the new row's identity comes back and can fill later
        /// foreign-key columns.
        /// </summary>
        private Task<int> Scalar(string sql, object param = null) => fixture.Get<IDapperService>().ExecuteScalarAsync<int>(sql, param);

        /// <summary>
        /// Passed as the names argument of the energy service calls. The guard test shows that
        /// passing only the first of these two names is rejected with "names参数错误".
        /// </summary>
        private const string EnergyNames = "出水累计流量,累计电量";

        /// <summary>
        /// Type 能耗泵房 (once per database): daily water and electricity used on 2024-05-01..03, EN001 300 and 150,
        /// EN002 100.25 and 150, plus a row on June 1 (day 32).
        /// </summary>
        private async Task AddEnergyType()
        {
            // J67, J68 and the guard test all call this method on the same shared database, in no
            // fixed order. The table check makes sure the type and its rows are added only once.
            if (await fixture.Get<IDapperService>().ExistTable("数据_统计_能耗泵房"))
            {
                return;
            }
            await fixture.AddDeviceType("能耗泵房", EnergyNames.Split(','), new[] { "EN001", "EN002" });
            // Each tuple is code, day offset, water, electricity. EN001 sums to water 100+120+80 =
            // 300 and electricity 50+60+40 = 150. EN002 sums to water 50+50.25 = 100.25 and
            // electricity 80+70 = 150. The 50.25 widens the water element to double for every
            // tuple.
            foreach (var (code, day, water, elect) in new[] { ("EN001", 1, 100, 50), ("EN001", 2, 120, 60), ("EN001", 3, 80, 40), ("EN002", 1, 50, 80), ("EN002", 2, 50.25, 70), ("EN002", 32, 999, 999) })
            {
                // Each day gets a Sub row for both indexes plus a Max row of 1000 for electricity.
                // The totals expected later equal the Sub sums alone, so the Max rows must not be
                // counted.
                await fixture.Sql(@"INSERT INTO [数据_统计_能耗泵房] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值])
                    VALUES (@code, '出水累计流量', '日', @time, 'Sub', @water), (@code, '累计电量', '日', @time, 'Sub', @elect), (@code, '累计电量', '日', @time, 'Max', 1000)",
                    new { code, time = new DateTime(2024, 5, 1).AddDays(day - 1).ToString("yyyy-MM-dd"), water, elect });
            }
        }

        [Fact]
        public async Task J58_PipePressureShowsAlarmsLimitsAndStatistics()
        {
            await fixture.AddDeviceType("熊猫压力表", new[] { "压力" }, new[] { "YL001" });
            var today = DateTime.Today;
            // The single real-time row is online, flagged as alarming, and holds 0.284, which is
            // above the 0.25 upper limit set below. The expected RealValue of 0.28 is that reading
            // at two decimals.
            await fixture.Sql("INSERT INTO [数据_实时_熊猫压力表] ([设备编码], [采集时间], [是否在线], [是否报警], [压力]) VALUES ('YL001', @now, 1, 1, 0.284)", new { now = today.AddHours(8) });
            // The scheme is tied to the device type. Its configuration row supplies the 0.1 and
            // 0.25 that come back as LowerLimit and UpperLimit.
            var schemeId = await Scalar("INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [是否启用], [是否删除]) VALUES ('高压', '熊猫压力表', 1, 0); SELECT SCOPE_IDENTITY()");
            var configId = await Scalar("INSERT INTO [报警_设备类型配置表] ([方案ID], [报警低限], [报警高限], [是否删除]) VALUES (@schemeId, 0.1, 0.25, 0); SELECT SCOPE_IDENTITY()", new { schemeId });
            // The record links to the sensor named 压力 through its SCADA_Sensor ID. It starts at
            // 07:00 today, inside the queried day, which gives AlarmCount 1.
            await fixture.Sql(@"INSERT INTO [报警_记录表] ([方案ID], [配置ID], [Code], [SensorID], [开始时间], [是否删除])
                SELECT @schemeId, @configId, 'YL001', [ID], @start, 0 FROM [SCADA_Sensor] WHERE [Name] = '压力'", new { schemeId, configId, start = today.AddHours(7) });
            // These three readings give the history figures: count 3, maximum 0.3 at 02:00,
            // minimum 0.2, and average (0.2+0.3+0.25)/3 = 0.25.
            foreach (var (hour, value) in new[] { (1, 0.2), (2, 0.3), (3, 0.25) })
            {
                await fixture.Sql("INSERT INTO [数据_历史_熊猫压力表] ([设备编码], [采集时间], [压力]) VALUES ('YL001', @time, @value)", new { time = today.AddHours(hour), value });
            }
            // Daily statistics for today, yesterday and the day before, each with Max = Avg + 0.1.
            // Today gives CurrentAvgValue 0.3 and CurrentMaxValue 0.4, and yesterday's 0.25
            // becomes PreviousAvgValue.
            foreach (var (day, avg) in new[] { (0, 0.3), (-1, 0.25), (-2, 0.2) })
            {
                await fixture.Sql(@"INSERT INTO [数据_统计_熊猫压力表] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值])
                    VALUES ('YL001', '压力', '日', @time, 'Avg', @avg), ('YL001', '压力', '日', @time, 'Max', @max)", new { time = today.AddDays(day).ToString("yyyy-MM-dd"), avg, max = avg + 0.1 });
            }
            var service = fixture.Get<IPipeManageService>();

            var real = Assert.Single((await service.GetRealPressureInfo(new Q_Pressure { deviceType = "熊猫压力表", sensorName = "压力", dateFrom = today, dateTo = today.AddDays(1), pageIndex = 1, pageSize = 10 })).list);
            Assert.Equal(("YL001", "报警", 1, 0.25f, 0.1f), (real.Code, real.Status, real.AlarmCount, real.UpperLimit, real.LowerLimit));

            var history = Assert.Single(await service.GetRealPressureStaticResult(new RealPressureParam { deviceType = "熊猫压力表", sensorName = "压力", dateFrom = today, dateTo = today.AddDays(1), codes = { "YL001" } }));
            Assert.Equal((3, 0.3m, 0.2m, 0.25m), (history.HistoryCount, history.MaxPressure, history.MinPressure, history.AvgPressure));
            // MaxPressureTime is returned as a string, so the expected value is built with the
            // same "yyyy-MM-dd HH:mm:ss" format from the 02:00 reading.
            Assert.Equal(today.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"), history.MaxPressureTime);

            // DateType "day" with CurrentTime today compares today's statistic rows against the
            // earlier days seeded above.
            var stat = Assert.Single((await service.GetPressureStaticList(new Q_PressureStatic { DeviceType = "熊猫压力表", SensorName = "压力", DateType = "day", CurrentTime = today, PageIndex = 1, PageSize = 10 })).list);
            Assert.Equal((0.28, 0.3, 0.4, 0.25, 0.2, 0.25), (stat.RealValue, stat.CurrentAvgValue, stat.CurrentMaxValue, stat.PreviousAvgValue, stat.CurrentAmplitude, stat.PreviousAmplitude));

            // a point of another type that never reported: offline, its history read from its own table
            await fixture.AddDeviceType("管网压力点", new[] { "压力" }, new[] { "GW001" });
            // GW001 gets one history row but no real-time row, so the real-time query reports it
            // as 离线. The history query still counts that one row from 数据_历史_管网压力点.
            await fixture.Sql("INSERT INTO [数据_历史_管网压力点] ([设备编码], [采集时间], [压力]) VALUES ('GW001', @time, 0.2)", new { time = today.AddHours(1) });
            Assert.Equal("离线", Assert.Single((await service.GetRealPressureInfo(new Q_Pressure { deviceType = "管网压力点", sensorName = "压力", dateFrom = today, pageIndex = 1, pageSize = 10 })).list).Status);
            Assert.Equal(1, Assert.Single(await service.GetRealPressureStaticResult(new RealPressureParam { deviceType = "管网压力点", sensorName = "压力", dateFrom = today, dateTo = today.AddDays(1), codes = { "GW001" } })).HistoryCount);
        }

        [Fact]
        public async Task J59_PumpRunsAreSummedPerDeviceAndListedByFlow()
        {
            await fixture.AddDeviceType("泵井", new[] { "1#泵状态" }, new[] { "SJ001", "SJ002" });
            // The test creates this table itself. The inserts below list no column names, so they
            // depend on this exact column order.
            await fixture.Sql(@"CREATE TABLE [数据_触发_泵井数据表] ([触发器配置ID] int, [设备编码] nvarchar(100), [指标名称] nvarchar(100), [起始状态] int,
                [开始时间] datetime, [结束时间] datetime, [持续时长] int, [取水量] float, [用电量] float, [总取水量] float, [总用电量] float)");
            // The new configuration ID fills the 触发器配置ID column of each run row.
            var triggerId = await Scalar("INSERT INTO [数据_触发_配置表] ([设备类型名], [触发数据源], [触发类型]) VALUES ('泵井', '1#泵状态', 1); SELECT SCOPE_IDENTITY()");
            // Each tuple is code, day in May 2024, run length in seconds, water, electricity.
            foreach (var (code, day, seconds, water, elect) in new[] { ("SJ001", 1, 3600, 100.0, 40.0), ("SJ001", 2, 1800, 60.5, 20.0), ("SJ002", 3, 7200, 10.0, 5.0) })
            {
                // Every run starts at 08:00 and ends its seconds later. The two totals columns are
                // fixed at 1000 and 500 on every row.
                await fixture.Sql(@"INSERT INTO [数据_触发_泵井数据表] VALUES (@triggerId, @code, '1#泵状态', 1, @start, @end, @seconds, @water, @elect, 1000, 500)",
                    new { triggerId, code, start = new DateTime(2024, 5, day, 8, 0, 0), end = new DateTime(2024, 5, day, 8, 0, 0).AddSeconds(seconds), seconds, water, elect });
            }
            var service = fixture.Get<ISourceWaterService>();

            // SJ001 has 2 runs, with water 100+60.5 = 160.5 and electricity 40+20 = 60. Its run
            // time is (3600+1800)/3600 = 1.5 h, its average flow 160.5/1.5 = 107, and its DSDH
            // 60/160.5 ≈ 0.374. SJ002 is the second of the two devices in TotalCount.
            var report = await service.GetDeviceRegulationSchemeReport("泵井", "1", "1#泵状态", "用电量", "取水量", "", 0, "2024-05-01", "2024-05-31", 1, 10, 0, false);
            Assert.Equal(2, report.TotalCount);
            var first = report.list.First();
            // DeviceGroup is built from the code, then 号, then the type name.
            Assert.Equal(("SJ001号泵井", 2, 160.5, 60.0, 1.5, 107.0, 0.374), (first.DeviceGroup, first.UsedNum, first.WaterUsed, first.ElectUsed, first.TimeRun, first.AvgFlow, first.DSDH));

            // With the bounds "110" and "200", the one run expected is day 2: 60.5 over 1800 s,
            // which is 0.5 h and 121 per hour. Day 1's run averages 100 and is not listed.
            // TotalWater 1000 comes from the fixed totals column.
            var runs = await service.GetDeviceRegulationSchemeList("泵井", "1", "1#泵状态", new[] { "用电量", "取水量", "总用电量", "总取水量" }, "SJ001", "2024-05-01", "2024-05-31", "110", "200", 1, 10, 0, false);
            var run = Assert.Single(runs.list);
            Assert.Equal((60.5, 20.0, 121.0, 1000.0, 0.5), (run.WaterUsed, run.ElectUsed, run.AvgFlow, run.TotalWater, run.TimeRun));
            // An empty device type throws a plain Exception with this message, even when the dates
            // are null.
            Assert.Equal("设备类型不能为空", (await Assert.ThrowsAsync<Exception>(() => service.GetDeviceRegulationSchemeReport("", "1", "1#泵状态", "用电量", "取水量", "", 0, null, null, 1, 10, 0, false))).Message);
            Assert.Equal("设备类型不能为空", (await Assert.ThrowsAsync<Exception>(() => service.GetDeviceRegulationSchemeList("", "1", "1#泵状态", new[] { "用电量", "取水量" }, "", null, null, null, null, 1, 10, 0, false))).Message);
        }

        [Fact]
        public async Task J60_WellLevelsAreComputedDailyAndSummed()
        {
            await fixture.AddDeviceType("水源井", new[] { "液位", "是否运行" }, new[] { "SJ101" });
            var yesterday = DateTime.Today.AddDays(-1);
            // Six readings taken yesterday from 08:00, ten minutes apart. Three have 是否运行 0 around
            // 12.5 and three have 1 around 9.3. The day's row is expected to hold static 12.5,
            // dynamic 9.3 and difference 3.2.
            foreach (var (minute, running, level) in new[] { (0, 0, 12.5), (10, 0, 12.5), (20, 0, 12.6), (30, 1, 9.3), (40, 1, 9.3), (50, 1, 9.4) })
            {
                await fixture.Sql("INSERT INTO [数据_历史_水源井] ([设备编码], [采集时间], [液位], [是否运行]) VALUES ('SJ101', @time, @level, @running)", new { time = yesterday.AddHours(8).AddMinutes(minute), level, running });
            }
            // The insert is positional: code, date, static 12.0, dynamic 9.5, difference 2.5. This
            // five-day-old row is the earlier point the trend is measured from.
            await fixture.Sql("INSERT INTO [数据_统计_水源井水位] VALUES ('SJ101', @date, 12.0, 9.5, 2.5)", new { date = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd") });
            // The text stored under this dictionary key is what comes back as Result_StaticWater.
            await fixture.AddDictionary("水源井动静水位健康建议", "静水位上升", "静水位回升");
            var service = fixture.Get<ISourceWaterService>();

            // This call must run before the query, so that yesterday's computed row exists. That
            // row is datas[1], after the five-day-old one.
            await service.SaveFlowRealTimeData(new SaveFlowRealTimeParam { Code = "SJ101" });
            var result = await service.GetFlowRealTimeResult(new FlowRealTimeParam { DeviceCode = "SJ101", DateFrom = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd"), DateTo = DateTime.Today.ToString("yyyy-MM-dd") });
            Assert.Equal((12.5, 9.3, 3.2), (result.datas[1].StaticWater, result.datas[1].DynamicWater, result.datas[1].SubWater));
            // The static average is (12.0+12.5)/2 = 12.25 and the rise is 12.5−12.0 = 0.5. The
            // expected rate of 0.05 equals that 0.5 spread over the ten days between DateFrom and
            // DateTo.
            Assert.Equal((12.25, 0.5, 0.05, "静水位回升"), (result.Avg_StaticWater, result.Sub_StaticWater, result.Rate_StaticWater, result.Result_StaticWater));
            // The dynamic change is 9.3 − 9.5 = −0.2.
            Assert.Equal((-0.2, "动水位下降，需警惕供水不足风险， 建议适当降低该井供水压力。"), (result.Sub_DynamicWater, result.Result_DynamicWater));
            var sameDay = await service.GetFlowRealTimeResult(new FlowRealTimeParam { DeviceCode = "SJ101", DateFrom = yesterday.ToString("yyyy-MM-dd 00:00:00"), DateTo = yesterday.ToString("yyyy-MM-dd 23:59:59") });
            Assert.Equal((0.0, (double?)null), (sameDay.Sub_StaticWater, sameDay.Rate_StaticWater)); // no daily rate within one day
        }

        [Fact]
        public async Task J61_PermitsAreFilteredByNameAndYear()
        {
            // Four permits are seeded: a current one, one that ended in 2023, a deleted one, and
            // one for another water point.
            await fixture.Sql(@"INSERT INTO [监控_原水_取水许可台账表] ([取水点名称], [水源井编码], [起始时间], [终止时间], [许可吨数], [是否删除]) VALUES
                ('一号井取水点', 'SJ001', '2024-01-01', '2026-12-31', 50000, 0), ('一号井旧证', 'SJ001', '2020-01-01', '2023-12-31', 40000, 0),
                ('一号井作废', 'SJ001', '2024-01-01', '2026-12-31', 1, 1), ('二号井取水点', 'SJ002', '2024-01-01', '2026-12-31', 30000, 0)");
            // The name fragment "一号" with year 2024 leaves only the first permit. The old one ends
            // before 2024, the deleted one drops out, and 二号井取水点 does not match the name.
            var permit = Assert.Single(await fixture.Get<ISourceWaterService>().GetPermit("一号", null, null, 2024));
            Assert.Equal(("一号井取水点", "SJ001", 50000f, new DateTime(2026, 12, 31)), (permit.WaterIntakingName, permit.waterSourceCode, permit.TotalTonnage, permit.EndTime));
        }

        [Fact]
        public async Task J62_IotAndVideoDevicesAreCountedByTypeProtocolAndFactory()
        {
            await fixture.AddDeviceType("概览泵房", new[] { "出水压力" }, new[] { "GL001", "GL002", "GL003" });
            // Marking all three stations as OPC puts them in the OPC protocol group as well as
            // their type group.
            await fixture.Sql("UPDATE [SCADA_Station] SET [采集类型] = 'OPC' WHERE [Code] LIKE 'GL%'");
            // GL001 is online, GL002 is offline, and GL003 has no real-time row. Type and protocol
            // both report 3 devices with 1 online.
            await fixture.Sql("INSERT INTO [数据_实时_概览泵房] ([设备编码], [是否在线]) VALUES ('GL001', 1), ('GL002', 0)");
            await fixture.SetConfig("SiteCode", "S1");
            var service = fixture.Get<IUnifiedAccessService>();

            var iot = await service.GetIotDevieSum(0, false);
            var type = iot.DeviceTypeDetails.Single(x => x.Name == "概览泵房");
            Assert.Equal((3, 1), (type.DeviceCount, type.OnlieCount));
            var opc = iot.ProtocolDetails.Single(x => x.Name == "OPC");
            Assert.Equal((3, 1), (opc.DeviceCount, opc.OnlieCount));

            var vms = await service.GetVmsStatic(0, false);
            // 83.33% is 5 of 6 cameras online, written with two decimals and a percent sign.
            Assert.Equal((6, "83.33%"), (vms.deviceTotalCount, vms.onlineRate));
            var dahua = vms.factorylDetails.Single(x => x.Name == "Dahua");
            Assert.Equal((3, 2), (dahua.DeviceCount, dahua.OnlieCount));
            // The ids are sorted so the check does not depend on the order returned.
            Assert.Equal(new[] { "c1", "c2", "c3", "c4", "c5", "c6" }, (await service.GetVmsList(0, false)).Select(x => x.id).OrderBy(x => x));
        }

        [Fact]
        public async Task J63_PlatformSumCountsDevicesSensorsAndDatabaseGrowth()
        {
            await fixture.AddDeviceType("平台泵房", new[] { "出水压力", "进水压力" }, new[] { "PT001", "PT002" });
            await fixture.Sql("INSERT INTO [数据_实时_平台泵房] ([设备编码], [是否在线]) VALUES ('PT001', 1), ('PT002', 1)");
            // The first size falls at noon yesterday and the second at 01:00 today. The growth
            // shown is 120.75 − 100.5 = 20.25 MB.
            await fixture.Sql("INSERT INTO [系统_数据库] ([static_date], [database_size]) VALUES (@yesterday, 100.5), (@today, 120.75)",
                new { yesterday = DateTime.Today.AddHours(-12), today = DateTime.Today.AddHours(1) });
            var service = fixture.Get<IUnifiedAccessService>();

            var sum = await service.GetPlatformSum();
            var type = sum.DeviceTypeDetails.Single(x => x.deviceType == "平台泵房");
            // 2 devices with 2 indexes each give 4 sensors. Both devices are online, so the rate
            // is "100%".
            Assert.Equal((2, 4, "100%"), (type.deviceCount, type.sensorCount, type.OnlineRate));
            Assert.Equal("20.25 MB", sum.TodayIncrese);
            Assert.EndsWith(" MB", sum.DataSize);

            // PerformanceMonitoring is synchronous and returns percent strings. Memory is parsed
            // after the trailing % is trimmed.
            var performance = service.PerformanceMonitoring();
            var memory = double.Parse(performance.Memory.TrimEnd('%'));
            Assert.InRange(memory, 0.01, 100);
            Assert.EndsWith("%", performance.Cpu);
        }

        [Fact]
        public async Task J64_ReceiveLogMergesStationsDoorsCamerasAndTasks()
        {
            await fixture.AddDeviceType("日志泵房", new[] { "出水压力" }, new[] { "RZ001", "RZ002" });
            // MQTT here and the 采集频率 of 300 below come back as the protocal and frequency of each
            // station's log entry.
            await fixture.Sql("UPDATE [SCADA_Station] SET [采集类型] = 'MQTT' WHERE [Code] LIKE 'RZ%'");
            await fixture.Sql("UPDATE [配置_物联设备类型配置表] SET [采集频率] = 300 WHERE [设备类型] = '日志泵房'");
            // The entry time is set to GETDATE(), so this access device falls inside the
            // today-to-tomorrow range queried below.
            await fixture.Sql("INSERT INTO [安防_门禁设备表] ([设备名称], [设备型号], [接入协议], [序列号], [门禁品牌], [录入时间], [是否删除]) VALUES ('日志门禁', 'DS-K1T', 'ISUP', 'SN1', '海康威视', GETDATE(), 0)");
            using (var http = new HttpClient())
            {
                // EnsureSuccessStatusCode fails the test at once if the platform rejects the task.
                var task = new { taskName = "日志同步任务", sourceName = "营收", sourceType = "MySQL", jobId = "J1", createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                var content = new StringContent(JsonConvert.SerializeObject(task), Encoding.UTF8, "application/json");
                (await http.PostAsync(fixture.PlatformsUrl + "/CivData/DLTask/AddTask", content)).EnsureSuccessStatusCode();
            }
            await fixture.SetConfig("SiteCode", "S1");
            var service = fixture.Get<IUnifiedAccessService>();

            // The keyword "日志" and today's range match both stations, the access device and the
            // posted task, for 4 entries.
            var log = await service.GetDeviceReciveLog(null, null, DateTime.Today, DateTime.Today.AddDays(1), "日志", 0, false);
            Assert.Equal(4, log.TotalCount);
            Assert.Equal(new[] { "平台", "物联", "物联", "门禁" }, log.list.Select(x => x.type).OrderBy(x => x));
            Assert.Equal(("MQTT", "300", "日志泵房"), log.list.Where(x => x.type == "物联").Select(x => (x.protocal, x.frequency, x.content)).First());

            // The type 视频 and factory Dahua are given without dates or keyword, so only the three
            // Dahua camera names are returned.
            var cameras = await service.GetDeviceReciveLog("视频", "Dahua", null, null, null, 0, false);
            Assert.Equal(new[] { "二号泵房录像机", "二号泵房水泵间", "二号泵房水箱间" }, cameras.list.Select(x => x.name).OrderBy(x => x));

            // Both tasks begin with "1#", so only a match on the whole keyword "1#泵房" returns just
            // one of them.
            foreach (var taskName in new[] { "1#泵房同步任务", "1#水厂同步任务" })
            {
                using var http = new HttpClient();
                var content = new StringContent(JsonConvert.SerializeObject(new { taskName, createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }), Encoding.UTF8, "application/json");
                (await http.PostAsync(fixture.PlatformsUrl + "/CivData/DLTask/AddTask", content)).EnsureSuccessStatusCode();
            }
            var byName = await service.GetDeviceReciveLog("平台", null, null, null, "1#泵房", 0, false);
            Assert.Equal(new[] { "1#泵房同步任务" }, byName.list.Select(x => x.name)); // the name reaches the platform whole

            // GetLogSelect groups its options by type. The 平台 group lists the platform sources.
            var platforms = (await service.GetLogSelect()).Single(x => x.type == "平台");
            Assert.Equal(new[] { "营收系统MySQL", "管网GIS PostgreSQL" }, platforms.select.Select(x => x.value));
        }

        [Fact]
        public async Task J65_CameraBindingsAreSavedListedAndRemoved()
        {
            await fixture.AddDeviceType("绑定泵房", new[] { "出水压力" }, new[] { "BD001", "BD002" });
            await fixture.SetConfig("SiteCode", "S1");
            var service = fixture.Get<IVideoService>();
            // BD001 is bound to c1 and c3, and BD002 to c1 only.
            await service.SaveDeviceVideoRelationship(new SaveDeviceVideoRelationshipParam { DeviceType = "绑定泵房", DeviceCode = "BD001", BindChannelIDs = { "c1", "c3" } });
            await service.SaveDeviceVideoRelationship(new SaveDeviceVideoRelationshipParam { DeviceType = "绑定泵房", DeviceCode = "BD002", BindChannelIDs = { "c1" } });

            var bound = (await service.GetVideoBandList("BD001")).OrderBy(x => x.VMSID).ToList();
            // c1 is shared by both devices, so its BandNum is 2 and both device names are joined
            // with a comma.
            Assert.Equal(new[] { ("c1", "通道1", 2, "BD001号绑定泵房,BD002号绑定泵房"), ("c3", "二号泵房水泵间", 1, "BD001号绑定泵房") },
                bound.Select(x => (x.VMSID, x.ChannelName, x.BandNum, x.BandDeviceNames)));
            // The door code is saved against the ID of BD001's c1 binding row.
            await service.SaveDeviceVideoMenJin(new SaveDeviceVideoMenJinParam { ID = bound[0].ID, MenJinCode = "MJ01" });
            Assert.Equal("MJ01", (await service.GetVideoBandList("BD001")).Single(x => x.VMSID == "c1").MenJinCode);

            // Saving BD001 again with only c3 drops its c1 binding. Deleting by the c3 ID read
            // before that save then empties BD001, so the re-save keeps the c3 row's ID.
            await service.SaveDeviceVideoRelationship(new SaveDeviceVideoRelationshipParam { DeviceType = "绑定泵房", DeviceCode = "BD001", BindChannelIDs = { "c3" } });
            await service.DeleteDeviceVideoRelationship(bound[1].ID);
            Assert.Empty(await service.GetVideoBandList("BD001"));
            // BD002 still holds c1, but now as its only binding.
            Assert.Equal((1, "BD002号绑定泵房"), (await service.GetVideoBandList("BD002")).Select(x => (x.BandNum, x.BandDeviceNames)).Single());
        }

        [Fact]
        public async Task J66_CamerasAreBrowsedPerDeviceAndPaged()
        {
            await fixture.AddDeviceType("视频井", new[] { "液位" }, new[] { "SP001", "SP002" });
            await fixture.Sql("UPDATE [设备_台账_视频井] SET [设备简称] = '二号井' WHERE [编码] = 'SP002'");
            // v5 is marked deleted, so each device keeps two live bindings.
            await fixture.Sql(@"INSERT INTO [安防_视频设备挂接表] ([ID], [设备类型], [设备编码], [VMSID], [是否删除]) VALUES
                ('v1', '视频井', 'SP001', 'c2', 0), ('v2', '视频井', 'SP001', 'c4', 0), ('v3', '视频井', 'SP002', 'c5', 0), ('v4', '视频井', 'SP002', 'c8', 0), ('v5', '视频井', 'SP002', 'c6', 1)");
            // SP001's channel field lists two IDs, "1,2".
            await fixture.Sql("INSERT INTO [配置_视频信息表] ([设备编码], [通道ID], [是否删除]) VALUES ('SP001', '1,2', 0)");
            await fixture.SetConfig("SiteCode", "S1");
            var service = fixture.Get<IVideoService>();

            var tree = Assert.Single(await service.GetVideoDeviceListByDeviceType(new QueryVideoDeviceRelationshipParam { deviceType = "视频井" }));
            // SP001 has no short name, so its name is code, 号 and type. SP002 shows the short name
            // set above.
            Assert.Equal(new[] { ("SP001", "SP001号视频井", 2), ("SP002", "二号井", 2) }, tree.Devices.Select(x => (x.DeviceCode, x.DeviceName, x.BindVideoNum)).OrderBy(x => x.DeviceCode));

            // The keyword matches SP002's short name.
            var named = Assert.Single(await service.GetVideoDeviceListByDeviceType(new QueryVideoDeviceRelationshipParam { deviceType = "视频井", keyWord = "二号" }));
            Assert.Equal("SP002", Assert.Single(named.Devices).DeviceCode);

            // SP002 is bound to c5 and c8, but only c5 is expected in the play list.
            var play = await service.GetVideoPlayListByDeviceCode(new QueryPlayParam { UserID = 5, DeviceCode = "SP002" });
            Assert.Equal(("c5", "水厂监控分组", "rtsp://127.0.0.1:554/c5"), play.Select(x => (x.VMS_DeviceID, x.ChannelName, x.address)).Single());

            var counts = await service.GetVideoNumList(new QueryVideoNumParam { DeviceType = "视频井" });
            // Total counts both live bindings per device, split into Good and Bad.
            Assert.Equal(new[] { ("SP001", 2, 2, 0), ("SP002", 2, 1, 1) }, counts.Select(x => (x.Code, x.Total, x.Good, x.Bad)).OrderBy(x => x.Item1));

            var page = await service.GetVideoList(new QueryVideoParam { Factory = "Dahua", PageIndex = 1, PageSize = 3 });
            Assert.Equal((3, 1), (page.TotalCount, page.TotalPages));
            Assert.Equal(new[] { ("c3", "二号泵房水泵间", "NVR"), ("c4", "二号泵房水箱间", "NVR") }, page.list.Select(x => (x.id, x.ChannelName, x.DeviceType)));

            // Only SP001 has a 配置_视频信息表 row, and Num 2 matches the two IDs in "1,2".
            var videos = await fixture.Get<IDeviceService>().GetDeviceVideoList("视频井", null, 0, 1, 10, 1);
            Assert.Equal(("SP001", 2, true), videos.Select(x => (x.Code, x.Num, x.Flag)).Single());
        }

        [Fact]
        public async Task J67_UnitEnergyIsSummedRankedAndBanded()
        {
            await AddEnergyType();
            var service = fixture.Get<IWaterElecUsedService>();

            var sum = await service.GetWaterElectUsedSum("能耗泵房", "month", "2024-05-01", "2024-05-31", 0, false, "", EnergyNames);
            // DSDH is electricity over water: 300/400.25 ≈ 0.7495.
            Assert.Equal((400.25, 300.0, 0.7495), (sum.WaterSum, sum.ElectSum, sum.DSDH));

            // The thresholds are passed unsorted. Three sections result: below 0.4 holds nobody,
            // 0.4–1 holds EN001 at 150/300 = 0.5, and above 1 holds EN002 at 150/100.25 ≈ 1.496.
            var bands = await service.GetDeviceEnergyType("能耗泵房", new[] { 1f, 0.4f }, "month", "2024-05-01", "2024-05-31", 0, false, "", EnergyNames);
            Assert.Equal(new[] { ("0.4", 0, 0.0), ("0.4-1", 1, 0.5), ("1", 1, 1.496) }, bands.Select(x => (x.Section, x.Num, x.AvgEnergy)));

            // "Energy desc" puts EN002 first. "坐标位置" asks for that ledger field in each row's
            // Info.
            var rank = await service.GetWaterElectRankReport("能耗泵房", "month", "2024-05-01", "2024-05-31", 0, false, null, null, "Energy desc", "坐标位置", 1, 10, EnergyNames);
            Assert.Equal("120.1,30.2", rank.list[0].Info["坐标位置"]);
            // A device without a short name shows its name.
            Assert.Equal("EN002号能耗泵房", rank.list[0].DeviceShortName);
            Assert.Equal(new[] { ("EN002", 100.25, 150.0, 1.496), ("EN001", 300.0, 150.0, 0.5) }, rank.list.Select(x => (x.DeviceCode, x.WaterUsed.Value, x.ElectUsed.Value, x.DSDH.Value)));

            // May has 31 daily points. From May 4 there are no rows, so those values are null.
            var series = Assert.Single(await service.WaterElectUsedInfos("能耗泵房", "month", "2024-05-01", "2024-05-31", 0, false, "EN001", null, EnergyNames));
            Assert.Equal((300.0, 150.0, 0.5, 31), (series.WaterUsed, series.ElectUsed, series.DSDH, series.WaterList.Count));
            Assert.Equal(new double?[] { 100, 120, 80, null }, series.WaterList.Take(4).Select(x => x.Value));
        }

        [Fact]
        public async Task J68_RunSituationGivesUsageAlarmsAndRunTime()
        {
            await AddEnergyType();
            // This scheme has no device type.
            var schemeId = await Scalar("INSERT INTO [报警_方案配置表] ([方案名称], [是否启用], [是否删除]) VALUES ('电量', 1, 0); SELECT SCOPE_IDENTITY()");
            var configId = await Scalar("INSERT INTO [报警_设备类型配置表] ([方案ID], [是否删除]) VALUES (@schemeId, 0); SELECT SCOPE_IDENTITY()", new { schemeId });
            // One alarm is written per sensor of EN001's station. The two indexes give AlarmNum 2.
            await fixture.Sql(@"INSERT INTO [报警_记录表] ([方案ID], [配置ID], [Code], [SensorID], [开始时间], [是否删除])
                SELECT @schemeId, @configId, s.[Code], e.[ID], @start, 0 FROM [SCADA_Sensor] e JOIN [SCADA_Station] s ON e.[StationID] = s.[ID] WHERE s.[Code] = 'EN001'",
                new { schemeId, configId, start = new DateTime(2024, 5, 2, 9, 0, 0) });
            // The expected RunTime of 5.5 equals the part of the first 0-state row that falls
            // inside May (00:00–04:00, 4 h) plus the second row's 1.5 h. The 10-hour row with 实时值
            // 1 is not counted.
            await fixture.Sql(@"INSERT INTO [数据_触发_数据表] ([设备编码], [指标名称], [实时值], [开始时间], [结束时间]) VALUES
                ('EN001', '1#泵状态', 0, '2024-04-30 22:00:00', '2024-05-01 04:00:00'), ('EN001', '1#泵状态', 0, '2024-05-02 08:00:00', '2024-05-02 09:30:00'),
                ('EN001', '1#泵状态', 1, '2024-05-02 10:00:00', '2024-05-02 20:00:00')");
            var service = fixture.Get<IWaterElecUsedService>();

            // runTimeIndic picks 1#泵状态. EN002 has no trigger rows, so its RunTime is null.
            var page = await service.GetRunSituationInfo(new RunSituationParam { deviceType = "能耗泵房", dateType = "month", dateFrom = "2024-05-01", dateTo = "2024-05-31", runTimeIndic = "1#泵状态", pageIndex = 1, pageSize = 10 });
            Assert.Equal(new[] { ("EN001", 300.0, 0.5, 2, 5.5), ("EN002", 100.25, 1.496, 0, (double?)null) },
                page.list.Select(x => (x.DeviceCode, x.WaterUsed.Value, x.DSDH.Value, x.AlarmNum ?? 0, x.RunTime)));

            // EN002's electricity on May 1–3 is 80 and 70, then null for May 3, which has no row.
            var chart = await service.GetRunSituationStaticResult(new RunSituationStaticParam { deviceType = "能耗泵房", dateType = "month", dateFrom = "2024-05-01", dateTo = "2024-05-03", codes = { "EN002" } });
            Assert.Equal(new double?[] { 80, 70, null }, Assert.Single(chart).ElectList.Select(x => x.Value));

            // Full date-time bounds keep May 1; a child station's 2 alarms add to the 2 of EN001's own station.
            var childId = await Scalar("INSERT INTO [SCADA_Station] ([Name], [Code], [PId], [是否删除]) SELECT 'EN001子站', 'EN001-1', [Id], 0 FROM [SCADA_Station] WHERE [Code] = 'EN001'; SELECT SCOPE_IDENTITY()");
            var sensorId = await Scalar("INSERT INTO [SCADA_Sensor] ([Name], [StationID], [是否删除]) VALUES ('子站压力', @childId, 0); SELECT SCOPE_IDENTITY()", new { childId });
            await fixture.Sql("INSERT INTO [报警_记录表] ([方案ID], [配置ID], [Code], [SensorID], [开始时间], [是否删除]) VALUES (@schemeId, @configId, 'EN001-1', @sensorId, @start, 0), (@schemeId, @configId, 'EN001-1', @sensorId, @start, 0)",
                new { schemeId, configId, sensorId, start = new DateTime(2024, 5, 3, 9, 0, 0) });
            // No runTimeIndic is given here.
            var full = await service.GetRunSituationInfo(new RunSituationParam { deviceType = "能耗泵房", dateType = "month", dateFrom = "2024-05-01 00:00:00", dateTo = "2024-05-31 23:59:59", pageIndex = 1, pageSize = 10 });
            Assert.Equal(new[] { ("EN001", 300.0, 4), ("EN002", 100.25, 0) }, full.list.Select(x => (x.DeviceCode, x.WaterUsed.Value, x.AlarmNum ?? 0)));
            // A missing or blank sort orders by device code.
            foreach (var sort in new[] { null, " " })
                Assert.Equal(new[] { "EN001", "EN002" }, (await service.GetRunSituationInfo(new RunSituationParam { deviceType = "能耗泵房", dateType = "month", dateFrom = "2024-05-01", dateTo = "2024-05-31", sortInfo = sort, pageIndex = 1, pageSize = 10 })).list.Select(x => x.DeviceCode));
        }

        [Fact]
        public async Task Guards_RejectUnknownTypesBadPagesAndNames()
        {
            var pipes = fixture.Get<IPipeManageService>();
            // An unknown type fails before any paging parameters are checked.
            Assert.Equal("当前设备类型不存在", (await Assert.ThrowsAsync<Exception>(() => pipes.GetRealPressureInfo(new Q_Pressure { deviceType = "无此类型", sensorName = "压力" }))).Message);
            Assert.Equal("请先配置设备类型台账！", (await Assert.ThrowsAsync<Exception>(() => pipes.GetPressureStaticList(new Q_PressureStatic { DeviceType = "无此类型" }))).Message);
            var videos = fixture.Get<IVideoService>();
            // PageIndex 0 is rejected.
            Assert.Equal("请输入正确的分页参数值!", (await Assert.ThrowsAsync<Exception>(() => videos.GetVideoList(new QueryVideoParam { PageIndex = 0, PageSize = 10 }))).Message);
            // UserID 0 is rejected even with a valid device code.
            Assert.Equal("请输入正确的参数!", (await Assert.ThrowsAsync<Exception>(() => videos.GetVideoPlayListByDeviceCode(new QueryPlayParam { UserID = 0, DeviceCode = "SP001" }))).Message);
            await AddEnergyType();
            // Passing a single name where two are required raises this message.
            Assert.Equal("names参数错误", (await Assert.ThrowsAsync<Exception>(() => fixture.Get<IWaterElecUsedService>().WaterElectUsedInfos("能耗泵房", "month", "2024-05-01", "2024-05-31", 0, false, null, null, "出水累计流量"))).Message);
        }
    }
}
