using System;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J58–J68: pipe pressure, water sources, platform overview, video and energy use.</summary>
    public class PipeVideoEnergyTests : IClassFixture<MonitorFixture>
    {
        private readonly MonitorFixture fixture;

        public PipeVideoEnergyTests(MonitorFixture fixture) => this.fixture = fixture;

        private Task<int> Scalar(string sql, object param = null) => fixture.Get<IDapperService>().ExecuteScalarAsync<int>(sql, param);

        [Fact]
        public async Task J58_PipePressureShowsAlarmsLimitsAndStatistics()
        {
            await fixture.AddDeviceType("熊猫压力表", new[] { "压力" }, new[] { "YL001" });
            var today = DateTime.Today;
            await fixture.Sql("INSERT INTO [数据_实时_熊猫压力表] ([设备编码], [采集时间], [是否在线], [是否报警], [压力]) VALUES ('YL001', @now, 1, 1, 0.284)", new { now = today.AddHours(8) });
            var schemeId = await Scalar("INSERT INTO [报警_方案配置表] ([方案名称], [设备类型], [是否启用], [是否删除]) VALUES ('高压', '熊猫压力表', 1, 0); SELECT SCOPE_IDENTITY()");
            var configId = await Scalar("INSERT INTO [报警_设备类型配置表] ([方案ID], [报警低限], [报警高限], [是否删除]) VALUES (@schemeId, 0.1, 0.25, 0); SELECT SCOPE_IDENTITY()", new { schemeId });
            await fixture.Sql(@"INSERT INTO [报警_记录表] ([方案ID], [配置ID], [Code], [SensorID], [开始时间], [是否删除])
                SELECT @schemeId, @configId, 'YL001', [ID], @start, 0 FROM [SCADA_Sensor] WHERE [Name] = '压力'", new { schemeId, configId, start = today.AddHours(7) });
            foreach (var (hour, value) in new[] { (1, 0.2), (2, 0.3), (3, 0.25) })
            {
                await fixture.Sql("INSERT INTO [数据_历史_熊猫压力表] ([设备编码], [采集时间], [压力]) VALUES ('YL001', @time, @value)", new { time = today.AddHours(hour), value });
            }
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
            Assert.Equal(today.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"), history.MaxPressureTime);

            var stat = Assert.Single((await service.GetPressureStaticList(new Q_PressureStatic { DeviceType = "熊猫压力表", SensorName = "压力", DateType = "day", CurrentTime = today, PageIndex = 1, PageSize = 10 })).list);
            Assert.Equal((0.28, 0.3, 0.4, 0.25, 0.2, 0.25), (stat.RealValue, stat.CurrentAvgValue, stat.CurrentMaxValue, stat.PreviousAvgValue, stat.CurrentAmplitude, stat.PreviousAmplitude));
        }

        [Fact]
        public async Task J59_PumpRunsAreSummedPerDeviceAndListedByFlow()
        {
            await fixture.AddDeviceType("泵井", new[] { "1#泵状态" }, new[] { "SJ001", "SJ002" });
            await fixture.Sql(@"CREATE TABLE [数据_触发_泵井数据表] ([触发器配置ID] int, [设备编码] nvarchar(100), [指标名称] nvarchar(100), [起始状态] int,
                [开始时间] datetime, [结束时间] datetime, [持续时长] int, [取水量] float, [用电量] float, [总取水量] float, [总用电量] float)");
            var triggerId = await Scalar("INSERT INTO [数据_触发_配置表] ([设备类型名], [触发数据源], [触发类型]) VALUES ('泵井', '1#泵状态', 1); SELECT SCOPE_IDENTITY()");
            foreach (var (code, day, seconds, water, elect) in new[] { ("SJ001", 1, 3600, 100.0, 40.0), ("SJ001", 2, 1800, 60.0, 20.0), ("SJ002", 3, 7200, 10.0, 5.0) })
            {
                await fixture.Sql(@"INSERT INTO [数据_触发_泵井数据表] VALUES (@triggerId, @code, '1#泵状态', 1, @start, @end, @seconds, @water, @elect, 1000, 500)",
                    new { triggerId, code, start = new DateTime(2024, 5, day, 8, 0, 0), end = new DateTime(2024, 5, day, 8, 0, 0).AddSeconds(seconds), seconds, water, elect });
            }
            var service = fixture.Get<ISourceWaterService>();

            var report = await service.GetDeviceRegulationSchemeReport("泵井", "1", "1#泵状态", "用电量", "取水量", "", 0, "2024-05-01", "2024-05-31", 1, 10, 0, false);
            Assert.Equal(2, report.TotalCount);
            var first = report.list.First();
            Assert.Equal(("SJ001号泵井", 2, 160.0, 60.0, 1.5, 106.667, 0.375), (first.DeviceGroup, first.UsedNum, first.WaterUsed, first.ElectUsed, first.TimeRun, first.AvgFlow, first.DSDH));

            var runs = await service.GetDeviceRegulationSchemeList("泵井", "1", "1#泵状态", new[] { "用电量", "取水量", "总用电量", "总取水量" }, "SJ001", "2024-05-01", "2024-05-31", "110", "200", 1, 10, 0, false);
            var run = Assert.Single(runs.list);
            Assert.Equal((60.0, 20.0, 120.0, 1000.0, 0.5), (run.WaterUsed, run.ElectUsed, run.AvgFlow, run.TotalWater, run.TimeRun));
        }

        [Fact]
        public async Task J60_WellLevelsAreComputedDailyAndSummed()
        {
            await fixture.AddDeviceType("水源井", new[] { "液位", "是否运行" }, new[] { "SJ101" });
            var yesterday = DateTime.Today.AddDays(-1);
            foreach (var (minute, running, level) in new[] { (0, 0, 12.5), (10, 0, 12.5), (20, 0, 12.6), (30, 1, 9.3), (40, 1, 9.3), (50, 1, 9.4) })
            {
                await fixture.Sql("INSERT INTO [数据_历史_水源井] ([设备编码], [采集时间], [液位], [是否运行]) VALUES ('SJ101', @time, @level, @running)", new { time = yesterday.AddHours(8).AddMinutes(minute), level, running });
            }
            await fixture.Sql("INSERT INTO [数据_统计_水源井水位] VALUES ('SJ101', @date, 12.0, 9.5, 2.5)", new { date = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd") });
            await fixture.AddDictionary("水源井动静水位健康建议", "静水位上升", "静水位回升");
            var service = fixture.Get<ISourceWaterService>();

            await service.SaveFlowRealTimeData(new SaveFlowRealTimeParam { Code = "SJ101" });
            var result = await service.GetFlowRealTimeResult(new FlowRealTimeParam { DeviceCode = "SJ101", DateFrom = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd"), DateTo = DateTime.Today.ToString("yyyy-MM-dd") });
            Assert.Equal((12.5, 9.3, 3.2), (result.datas[1].StaticWater, result.datas[1].DynamicWater, result.datas[1].SubWater));
            Assert.Equal((12.25, 0.5, 0.05, "静水位回升"), (result.Avg_StaticWater, result.Sub_StaticWater, result.Rate_StaticWater, result.Result_StaticWater));
            Assert.Equal((-0.2, "动水位下降，需警惕供水不足风险， 建议适当降低该井供水压力。"), (result.Sub_DynamicWater, result.Result_DynamicWater));
        }

        [Fact]
        public async Task J61_PermitsAreFilteredByNameAndYear()
        {
            await fixture.Sql(@"INSERT INTO [监控_原水_取水许可台账表] ([取水点名称], [水源井编码], [起始时间], [终止时间], [许可吨数], [是否删除]) VALUES
                ('一号井取水点', 'SJ001', '2024-01-01', '2026-12-31', 50000, 0), ('一号井旧证', 'SJ001', '2020-01-01', '2023-12-31', 40000, 0),
                ('一号井作废', 'SJ001', '2024-01-01', '2026-12-31', 1, 1), ('二号井取水点', 'SJ002', '2024-01-01', '2026-12-31', 30000, 0)");
            var permit = Assert.Single(await fixture.Get<ISourceWaterService>().GetPermit("一号", null, null, 2024));
            Assert.Equal(("一号井取水点", "SJ001", 50000f, new DateTime(2026, 12, 31)), (permit.WaterIntakingName, permit.waterSourceCode, permit.TotalTonnage, permit.EndTime));
        }
    }
}
