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
    }
}
