/*
 * Integration tests that drive the monitoring services against a database prepared through
 * MonitorFixture. Each test creates its own device types and devices, writes realtime, history,
 * statistic, alarm and trigger rows with raw SQL, then calls IDeviceService, IAcrossTableService,
 * IFenmeViaService or IMobileDeviceService. The assertions check statuses, counts, rounded values,
 * time axes, outlier splits and exported workbooks. IClassFixture gives every test the same
 * fixture instance, so whatever state it holds is shared, and each test uses type names and codes
 * that no other test here uses. The private helpers at the end build the inserts, splicing table
 * and column names into the SQL text while device values travel as parameters, and ReadExcel turns
 * an exported .xls into arrays of cell strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J1–J12: device data.</summary>
    public class DeviceDataTests : IClassFixture<MonitorFixture>
    {
        /// <summary>
        /// The one MonitorFixture xUnit creates for this class; it supplies services through
        /// Get&lt;T&gt;, raw SQL through Sql, device-type setup through AddDeviceType, and the
        /// folder that ReadExcel reads exported workbooks from.
        /// </summary>
        private readonly MonitorFixture fixture;

        /// <summary>
        /// xUnit builds a new DeviceDataTests object for each test but passes the same fixture
        /// every time.
        /// </summary>
        public DeviceDataTests(MonitorFixture fixture) => this.fixture = fixture;

        [Fact]
        public async Task J1_DeviceTreeListsTheDevicesOfAType()
        {
            // AddDeviceType takes a type name, its indicator names and its device codes; a fourth
            // argument naming 二供泵房 is added further down.
            await fixture.AddDeviceType("二供泵房", new[] { "出水压力" }, new[] { "BF001", "BF002" });
            var tree = await fixture.Get<IDeviceService>().DeviceTree(new Q_DeviceTree { DeviceTypes = "二供泵房", pageIndex = 1, pageSize = 20 });
            // Exactly one node comes back for the single requested type, and its codes are sorted
            // before comparing because the service's own order is not asserted.
            var node = Assert.Single(tree.list);
            Assert.Equal("二供泵房", node.DeviceType);
            Assert.Equal(new[] { "BF001", "BF002" }, node.DeviceList.Select(d => d.Code).OrderBy(c => c));
            // A type with no devices yields a TotalCount of 0 rather than an error.
            Assert.Equal(0, (await fixture.Get<IDeviceService>().DeviceTree(new Q_DeviceTree { DeviceTypes = "无此类型", pageIndex = 1, pageSize = 20 })).TotalCount);
            // IsTop = false with no paging fields still returns both devices of the type in a
            // single node.
            var unpaged = await fixture.Get<IDeviceService>().DeviceTree(new Q_DeviceTree { DeviceTypes = "二供泵房", IsTop = false });
            Assert.Equal(2, Assert.Single(unpaged.list).DeviceList.Count);
            await fixture.AddDeviceType("二供水泵", new[] { "频率" }, new[] { "BF001-1" }, "二供泵房");
            // With GetChild set, the result may also hold the child type added just above, so the
            // parent node is picked by name; sorting on "顺序 desc" must keep its two devices,
            // neither dropped nor duplicated.
            var sorted = await fixture.Get<IDeviceService>().DeviceTree(new Q_DeviceTree { DeviceTypes = "二供泵房", GetChild = true, SortFields = "顺序 desc", pageIndex = 1, pageSize = 20 });
            Assert.Equal(2, sorted.list.Single(n => n.DeviceType == "二供泵房").DeviceList.Count);
        }

        [Fact]
        public async Task J2_RealTimeListShowsStatusAndValuesAndExportsThem()
        {
            await fixture.AddDeviceType("加压泵站", new[] { "出水压力" }, new[] { "JY001", "JY002" });
            // Sets three decimals on the sensor type with the highest ID, which relies on this
            // running directly after AddDeviceType so that the row it changes is the one just
            // created; the 0.322 check below depends on it.
            await fixture.Sql("UPDATE [SCADA_SensorType] SET [DecimalPoint] = 3 WHERE [ID] = (SELECT MAX([ID]) FROM [SCADA_SensorType])");
            // AddReal's arguments are online flag, alarm flag, then value: JY001 is online with
            // 0.3216, JY002 offline with 0.1.
            await AddReal("加压泵站", "JY001", 1, 0, 0.3216);
            await AddReal("加压泵站", "JY002", 0, 0, 0.1);
            // Names 出水压力 as the 列表指标 of 加压泵站; the GetDeviceRealInfo search further down asks for
            // that same column through normName.
            await fixture.Sql("INSERT INTO [配置_设备监控模型配置表] ([设备类型], [列表指标]) VALUES ('加压泵站', '出水压力')");
            var query = new Q_DeviceRealInfo { accountFieldParams = new List<AccountFieldParam> { new AccountFieldParam { AName = "加压泵站" } }, pageIndex = 1, pageSize = 10 };
            var page = await fixture.Get<IDeviceService>().DeviceRealInfo(query);
            Assert.Equal(2, page.TotalCount);
            // Statuses follow the devices: JY001 online reads 在线, JY002 offline reads 离线.
            Assert.Equal(new[] { "在线", "离线" }, page.list.Select(d => d.Status));
            // With three decimals on the sensor type, 0.3216 comes back from DeviceRealInfo as
            // 0.322.
            Assert.Equal(0.322, page.list[0].DataList.Single(d => d.DName == "出水压力").PV);

            // The same query object narrowed to 离线 returns only JY002 from DeviceRealInfoNew,
            // which also reports the configured list indicator as its single target.
            query.status = "离线";
            var result = await fixture.Get<IFenmeViaService>().DeviceRealInfoNew(query);
            Assert.Equal("JY002", Assert.Single(result.pagedList.list).Code);
            Assert.Equal("出水压力", Assert.Single(result.deviceTargets).target);

            var search = new DeviceRealInfoSearch { param = new List<DeviceFieldParam> { new DeviceFieldParam { deviceType = "加压泵站", normName = "列表指标" } }, pageIndex = 1, pageSize = 10 };
            var infos = await fixture.Get<IDeviceService>().GetDeviceRealInfo(search);
            Assert.Equal(2, infos.TotalCount);
            // GetDeviceRealInfo returns the stored 0.3216 unrounded, unlike DeviceRealInfo above.
            Assert.Equal(0.3216, infos.list.Single(d => d.Code == "JY001").DataList.Single(d => d.DName == "出水压力").PV);

            // Removing JY002's realtime row shows how the export treats a ledger device with no
            // live data.
            await fixture.Sql("DELETE FROM [数据_实时_加压泵站] WHERE [设备编码] = 'JY002'");
            var file = await fixture.Get<IAcrossTableService>().ExportDeviceRealInfo(new AccountFieldParamData
            {
                tableName = "泵房",
                fieldParams = new List<AccountFieldParam> { new AccountFieldParam { AName = "加压泵站", Fields = "出水压力" } },
            });
            // The export returns a name that ReadExcel resolves under the fixture folder; row 0 is
            // the header, four fixed columns followed by the requested field.
            var rows = ReadExcel(file);
            Assert.Equal(new[] { "序号", "父设备", "名称", "采集时间", "出水压力" }, rows[0]);
            // Column 2 is the display name, the code followed by 号 and the type name; column 4
            // keeps all four decimals, "0.3216".
            Assert.Equal(new[] { "JY001号加压泵站", "0.3216" }, new[] { rows[1][2], rows[1][4] });
            // Header plus one row per ledger device gives 3 rows, even though only JY001 still has
            // live data.
            Assert.Equal(3, rows.Count);
            // JY002's row is kept with an empty 采集时间 and "0" in the value column.
            Assert.Equal(new[] { "", "0" }, new[] { rows[2][3], rows[2][4] });
            // a type asked for with no fields exports its devices without value columns
            rows = ReadExcel(await fixture.Get<IAcrossTableService>().ExportDeviceRealInfo(new AccountFieldParamData { tableName = "泵房", fieldParams = new List<AccountFieldParam> { new AccountFieldParam { AName = "加压泵站" } } }));
            Assert.Equal(new[] { "序号", "父设备", "名称", "采集时间" }, rows[0]);

            // A child type whose single device is pointed at JY001 through 父设备编码 in the next
            // statement; the device's Properties JSON is then expected to carry JY001's display
            // name.
            await fixture.AddDeviceType("加压泵站子", new[] { "出水压力" }, new[] { "JZ001" }, "加压泵站");
            await fixture.Sql("UPDATE [设备_台账_加压泵站子] SET [父设备编码] = 'JY001'");
            var child = await fixture.Get<IDeviceService>().DeviceRealInfo(new Q_DeviceRealInfo { accountFieldParams = new List<AccountFieldParam> { new AccountFieldParam { AName = "加压泵站子" } }, pageIndex = 1, pageSize = 10 });
            Assert.Contains("\"父设备名称\":\"JY001号加压泵站\"", Assert.Single(child.list).Properties);

            // a search field that only one of the unioned ledgers has falls back to the name search
            await fixture.AddDeviceType("调压泵站", new[] { "出水压力", "进水压力" }, new[] { "TY001" });
            // Only the 调压泵站 ledger gets a 品牌 column, so that field cannot be searched across both
            // ledgers; every one of the three expected devices has 泵站 in its display name.
            await fixture.Sql("ALTER TABLE [设备_台账_调压泵站] ADD [品牌] nvarchar(50)");
            var found = await fixture.Get<IDeviceService>().DeviceRealInfo(new Q_DeviceRealInfo
            {
                accountFieldParams = new List<AccountFieldParam> { new AccountFieldParam { AName = "加压泵站" }, new AccountFieldParam { AName = "调压泵站" } },
                queryInfo = "泵站", queryFields = "品牌", pageIndex = 1, pageSize = 10,
            });
            Assert.Equal(new[] { "JY001", "JY002", "TY001" }, found.list.Select(d => d.Code).OrderBy(c => c));
            // a page that holds devices of one type only still lists them
            var paged = await fixture.Get<IDeviceService>().DeviceRealInfo(new Q_DeviceRealInfo
            {
                accountFieldParams = new List<AccountFieldParam> { new AccountFieldParam { AName = "加压泵站" }, new AccountFieldParam { AName = "调压泵站" } }, pageIndex = 1, pageSize = 1,
            });
            // With one row per page, page 1 holds JY001 alone while TotalCount still counts all
            // three devices across both types.
            Assert.Equal((3, "JY001"), (paged.TotalCount, Assert.Single(paged.list).Code));

            // named indicators only, not the type's merged ones besides
            await fixture.Sql("UPDATE [SCADA_SensorType] SET [Format] = '合并' WHERE [Name] = '进水压力'");
            await fixture.Sql("INSERT INTO [配置_设备监控模型配置表] ([设备类型], [列表指标]) VALUES ('调压泵站', '出水压力')");
            var named = await fixture.Get<IDeviceService>().GetDeviceRealInfo(new DeviceRealInfoSearch { param = new List<DeviceFieldParam> { new DeviceFieldParam { deviceType = "调压泵站", normName = "列表指标" } }, pageIndex = 1, pageSize = 10 });
            Assert.Equal(new[] { "出水压力" }, Assert.Single(named.list).DataList.Select(d => d.DName));
        }

        [Fact]
        public async Task J3_StatusStatisticsCountOnlineOfflineAlarmAndFollowed()
        {
            await fixture.AddDeviceType("二次供水", new[] { "出水压力" }, new[] { "EC001", "EC002", "EC003" });
            // EC001 online without alarm, EC002 offline, EC003 online with its alarm flag set.
            await AddReal("二次供水", "EC001", 1, 0, 0.3);
            await AddReal("二次供水", "EC002", 0, 0, 0.1);
            await AddReal("二次供水", "EC003", 1, 1, 0.5);
            // User 5 follows EC001 through SCADA_StationAttention; the statistics below are asked
            // for that user.
            await fixture.Sql("INSERT INTO [SCADA_StationAttention] ([StationID], [UserID]) SELECT [ID], 5 FROM [SCADA_Station] WHERE [Code] = 'EC001'");

            var total = await fixture.Get<IDeviceService>().DevicesStatisAnalysis(new DeviceStatisSearch { userID = 5, param = new List<DeviceFieldParam> { new DeviceFieldParam { deviceType = "二次供水" } } });
            // Normal 1 (EC001), Offline 1 (EC002) and Alarm 1 (EC003) add up to Sum 3; Focus
            // counts the followed EC001 separately.
            Assert.Equal((1, 1, 1, 1, 3), (total.Normal, total.Offline, total.Alarm, total.Focus, total.Sum));

            // The IAcrossTableService variant with HasData also returns per-device rows, so EC002
            // can be checked by code.
            var sum = Assert.Single(await fixture.Get<IAcrossTableService>().DevicesStatisAnalysis(new Q_DevicesStatisAnalysis { DeviceType = "二次供水", UserID = 5, HasData = true }));
            Assert.Equal((1, 1, 1, 1, 3), (sum.Normal, sum.Offline, sum.Alarm, sum.Focus, sum.Sum));
            Assert.Equal("离线", sum.Data.Single(d => d.Code == "EC002").Status);

            // Online rate is online devices over all devices: EC001 and EC003 of three gives 2/3,
            // compared to six decimal places.
            var online = await fixture.Get<IDeviceService>().GetDeviceOnLineStat("二次供水", 0, false);
            Assert.Equal(3, online.count);
            Assert.Equal(2 / 3.0, online.onlineRate.Value, 6);
        }

        [Fact]
        public async Task J4_LiveValuesOfOneIndicatorAcrossDevices()
        {
            await fixture.AddDeviceType("管网监测", new[] { "出水压力" }, new[] { "GW001", "GW002", "GW003" });
            await AddReal("管网监测", "GW001", 1, 0, 0.3216);
            await AddReal("管网监测", "GW002", 0, 0, 0.1);
            await AddReal("管网监测", "GW003", 1, 1, 0.5);
            // Maps business indicator 压力 to the 出水压力 column of 管网监测, and the next statement gives
            // 压力 a sensor type of its own with three decimals and unit kPa; RealDataBySensorType
            // is queried by that business name.
            await fixture.Sql("INSERT INTO [配置_设备指标配置表] ([设备类型], [业务指标], [指标名称]) VALUES ('管网监测', '压力', '出水压力')");
            await fixture.Sql("INSERT INTO [SCADA_SensorType] ([Name], [DecimalPoint], [Unit]) VALUES ('压力', 3, 'kPa')");
            // Opens a live alarm on each of GW003's sensors, found by joining SCADA_Sensor to
            // SCADA_Station on the device code.
            await fixture.Sql(@"INSERT INTO [报警_记录表_实时表] ([Code], [SensorID], [开始时间]) SELECT s.[Code], n.[ID], GETDATE()
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID] WHERE s.[Code] = 'GW003'");
            var service = fixture.Get<IDeviceService>();

            var page = await service.RealDataBySensorType(new Q_RealDataBySensor { SensorType = "压力", pageIndex = 1, pageSize = 10 });
            // GW001, GW002 and GW003 read 在线, 离线 and 报警 in that order.
            Assert.Equal(new[] { "在线", "离线", "报警" }, page.list.Select(d => d.Status));
            var value = page.list[0].DataList.Single();
            // Pv is a string here and keeps all four decimals, "0.3216", next to the kPa unit
            // given to 压力.
            Assert.Equal(("出水压力", "0.3216", "kPa"), (value.DName, value.Pv, value.Unit));
            var total = await service.RealStatAnalyBySensorType(new Q_RealDataBySensor { SensorType = "压力" });
            // The counts cover three devices, one in each bucket.
            Assert.Equal((1, 1, 1, 3), (total.Normal, total.Offline, total.Alarm, total.Sum));

            var mobile = fixture.Get<IMobileDeviceService>();
            // GW003 has a second alarm open on the same sensor: still one device
            await fixture.Sql(@"INSERT INTO [报警_记录表_实时表] ([Code], [SensorID], [开始时间]) SELECT [Code], [SensorID], GETDATE() FROM [报警_记录表_实时表] WHERE [Code] = 'GW003'");
            var devices = await mobile.RealIndicatorDevice(new Q_RealIndicator { deviceTypes = new List<string> { "管网监测" }, IndicatorName = "出水压力", pageIndex = 1, pageSize = 10 });
            Assert.Equal(new[] { "在线", "离线", "报警" }, devices.list.Select(d => d.Status));
            // The mobile list returns PV as a number rounded to two places: 0.3216 becomes 0.32.
            Assert.Equal(0.32, devices.list[0].PV);
            // Counts stay at one per bucket, so the doubled alarm rows do not count GW003 twice.
            var statics = await mobile.DeviceStatusStatics(new IndicatorStatusStatic { deviceTypes = new List<string> { "管网监测" }, IndicatorName = "出水压力" });
            Assert.Equal((1, 1, 1, 3), (statics.Normal, statics.Offline, statics.Alarm, statics.Sum));
            // an indicator whose name starts with a digit
            await fixture.AddDeviceType("泵站监测", new[] { "1#泵频率" }, new[] { "BZ001" });
            // AddReal brackets the indicator name when building the column list, so 1#泵频率 is
            // accepted as a column name.
            await AddReal("泵站监测", "BZ001", 1, 0, 45.5, "1#泵频率");
            var pump = await mobile.RealIndicatorDevice(new Q_RealIndicator { deviceTypes = new List<string> { "泵站监测" }, IndicatorName = "1#泵频率", pageIndex = 1, pageSize = 10 });
            // The 45.5 written for BZ001 comes back as its PV.
            Assert.Equal(45.5, Assert.Single(pump.list).PV);
        }

        [Fact]
        public async Task J5_HistoryCurvesThinOutAndCarryTheAlarms()
        {
            await fixture.AddDeviceType("压力监测", new[] { "出水压力" }, new[] { "YL001" });
            // Thirteen readings ten minutes apart from 00:00 to 02:00, each 0.01 above the last:
            // 00:20 is 0.32, 01:00 is 0.36, 01:50 is 0.41.
            await AddHistory("压力监测", "YL001", 10, 13, "0.3 + number * 0.01");
            // An extra reading of 5 at 01:45 is the far-off value that the outlier checks below
            // set aside.
            await fixture.Sql("INSERT INTO [数据_历史_压力监测] ([设备编码], [采集时间], [是否在线], [出水压力]) VALUES ('YL001', '2024-05-01 01:45', 1, 5)");
            // Builds the alarm chain in order: an enabled scheme, a type configuration taking the
            // scheme's MAX(Id), then a closed alarm 01:00–01:30 on YL001's sensors with content
            // 压力高, whose IDs come from the same MAX lookups.
            await fixture.Sql(@"INSERT INTO [报警_方案配置表] ([方案名称], [是否启用], [是否删除]) VALUES ('压力方案', 1, 0);
                INSERT INTO [报警_设备类型配置表] ([方案ID], [是否删除]) SELECT MAX([Id]), 0 FROM [报警_方案配置表];
                INSERT INTO [报警_记录表] ([方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警内容], [是否删除])
                SELECT (SELECT MAX([Id]) FROM [报警_方案配置表]), (SELECT MAX([ID]) FROM [报警_设备类型配置表]), 'YL001', n.[ID], '2024-05-01 01:00', '2024-05-01 01:30', '压力高', 0
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID] WHERE s.[Code] = 'YL001'");
            // an alarm wholly after the requested range stays out of the curve
            await fixture.Sql(@"INSERT INTO [报警_记录表] ([方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警内容], [是否删除])
                SELECT [方案ID], [配置ID], [Code], [SensorID], '2024-05-02 01:00', '2024-05-02 01:30', '次日压力低', 0 FROM [报警_记录表] WHERE [Code] = 'YL001'");
            var service = fixture.Get<IDeviceService>();

            var stream = new List<AcrossTableAbout> { new AcrossTableAbout { stationCode = "YL001", sensors = "出水压力", pointVersions = "压力监测", dateFrom = "2024-05-01 00:00", dateTo = "2024-05-01 02:00" } };
            // A 30-minute zoom gives one point per half hour, stamped 00:20, 00:50, 01:20 and
            // 01:50; none of them is the 5 at 01:45, and the first carries 0.30 + 2 × 0.01 = 0.32.
            var curves = await service.SensorsDataForStation(new Q_SensorsData { zoom = "30", unit = "min", stream = stream });
            var curve = Assert.Single(curves);
            Assert.Equal(("YL001号压力监测", "MPa"), (curve.EquipmentName, curve.unit));
            Assert.Equal(new[] { "00:20", "00:50", "01:20", "01:50" }, curve.dataModel.Select(d => d.PT.Substring(11, 5)));
            Assert.Equal(0.32, curve.dataModel[0].PV);
            // Only the alarm that overlaps the requested range is attached to the curve.
            Assert.Equal("压力高", Assert.Single(curve.alarmHisList).AlarmInfo);
            var outliers = Assert.Single(await service.SensorsDataForStation(new Q_SensorsData { ignoreOutliers = true, stream = stream }));
            // With ignoreOutliers and no zoom, the 5 alone moves to dataModelAbnormal and 12
            // readings stay in dataModel.
            Assert.Equal((12, 5.0), (outliers.dataModel.Count, Assert.Single(outliers.dataModelAbnormal).PV));

            var series = Assert.Single(await service.GetSensorsDataForStation(new SensorsStationSearch
            {
                dateFrom = new DateTime(2024, 5, 1), dateTo = new DateTime(2024, 5, 1, 1, 0, 0), isDilute = false,
                acrossTables = new List<AcrossTable> { new AcrossTable { deviceType = "压力监测", deviceCode = "YL001", sensors = "出水压力" } },
            }));
            // Without thinning, a 00:00–01:00 window includes both ends: 00:00 to 01:00 is 7
            // readings, the last 0.30 + 6 × 0.01 = 0.36.
            Assert.Equal(7, series.dataModel.Count);
            Assert.Equal(0.36, series.dataModel.Last().PV);
            var zoomed = Assert.Single(await service.GetSensorsDataForStation(new SensorsStationSearch
            {
                dateFrom = new DateTime(2024, 5, 1), dateTo = new DateTime(2024, 5, 1, 2, 0, 0), isDilute = true, zoom = "30", unit = "min", isBoxPlots = true,
                acrossTables = new List<AcrossTable> { new AcrossTable { deviceType = "压力监测", deviceCode = "YL001", sensors = "出水压力" } },
            }));
            // With isDilute and isBoxPlots the points are stamped at the start of each half hour
            // rather than at a reading's time.
            Assert.Equal(new[] { "00:00", "00:30", "01:00", "01:30" }, zoomed.dataModel.Select(d => d.PT.Substring(11, 5)));
            // MaxPV per half hour is 0.32, 0.35, 0.38, and then 0.41, the 01:50 reading, not the 5
            // recorded at 01:45.
            Assert.Equal(new double?[] { 0.32, 0.35, 0.38, 0.41 }, zoomed.dataModel.Select(d => d.MaxPV));

            // a stream whose device has history but no indicator rows is skipped, not the streams after it
            await AddHistory("压力监测", "YL009", 10, 2, "0.3");
            stream.Insert(0, new AcrossTableAbout { stationCode = "YL009", sensors = "出水压力", pointVersions = "压力监测", dateFrom = "2024-05-01 00:00", dateTo = "2024-05-01 02:00" });
            Assert.Equal("YL001", Assert.Single(await service.SensorsDataForStation(new Q_SensorsData { stream = stream })).stationCode);
            // a unit whose parent record is missing keeps its own name
            await fixture.AddDeviceType("压力机组", new[] { "频率" }, new[] { "JZ009" }, "压力监测");
            // Two constant readings of 50 at 00:00 and 00:10 under 频率.
            await AddHistory("压力机组", "JZ009", 10, 2, "50", "频率");
            var unitStream = new List<AcrossTableAbout> { new AcrossTableAbout { stationCode = "JZ009", sensors = "频率", pointVersions = "压力机组", dateFrom = "2024-05-01", dateTo = "2024-05-02" } };
            Assert.Equal("JZ009号压力机组", Assert.Single(await service.SensorsDataForStation(new Q_SensorsData { stream = unitStream })).EquipmentName);
            // constant readings have no spread at all and none of them is set aside
            Assert.Empty(Assert.Single(await service.SensorsDataForStation(new Q_SensorsData { ignoreOutliers = true, stream = unitStream })).dataModelAbnormal);
            // with no spread between the quartiles only the value far from the mean is set aside
            await AddHistory("压力机组", "JZ009", 1, 40, "CASE WHEN number = 39 THEN 60 ELSE 50 END", "频率");
            // The rows just added are 40 one-minute readings from 00:00, all 50 except 60 at
            // 00:39; with the two earlier rows there are 42, both quartiles are 50, and only the
            // 60 goes aside, leaving 41.
            var spread = Assert.Single(await service.SensorsDataForStation(new Q_SensorsData { ignoreOutliers = true, stream = unitStream }));
            Assert.Equal((41, 60.0), (spread.dataModel.Count, Assert.Single(spread.dataModelAbnormal).PV));
        }

        [Fact]
        public async Task J5_VerticalHistoryPutsValuesOutsideTheQuartileRangeAside()
        {
            await fixture.AddDeviceType("流量监测", new[] { "瞬时流量" }, new[] { "LL001", "LL002" });
            // Gives the type a 采集频率 of 60; the history rows below are one per minute for an hour.
            await fixture.Sql("UPDATE [配置_物联设备类型配置表] SET [采集频率] = 60 WHERE [设备类型] = '流量监测'");
            // Writes straight to SCADA_SensorHistory: LL001 reads 1 to 59 at minutes 1–59 and 1000
            // at minute 60, while LL002 reads 1000 + 10 × n, from 1010 to 1600.
            await fixture.Sql(@"INSERT INTO [SCADA_SensorHistory] ([SensorID], [PV], [PT])
                SELECT n.[ID], CASE WHEN s.[Code] = 'LL002' THEN 1000 + 10 * v.[number] WHEN v.[number] = 60 THEN 1000 ELSE v.[number] END, DATEADD(minute, v.[number], '2024-05-01')
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID]
                CROSS JOIN master..spt_values v WHERE s.[Code] IN ('LL001', 'LL002') AND v.[type] = 'P' AND v.[number] BETWEEN 1 AND 60");

            // each sensor's quartiles come from its own readings
            var curves = await fixture.Get<IDeviceService>().SensorsDataForStation(new Q_SensorsData
            {
                isVertical = true, ignoreOutliers = true,
                stream = new List<AcrossTableAbout> { new AcrossTableAbout { stationCode = "LL001,LL002", sensors = "瞬时流量", pointVersions = "流量监测", dateFrom = "2024-05-01", dateTo = "2024-05-02" } },
            });
            var curve = curves.Single(c => c.stationCode == "LL001");
            // LL001 keeps 1 to 59 in order and sets aside only its 1000.
            Assert.Equal(Enumerable.Range(1, 59).Select(v => (double?)v), curve.dataModel.Select(d => d.PV));
            Assert.Equal(1000, Assert.Single(curve.dataModelAbnormal).PV);
            var other = curves.Single(c => c.stationCode == "LL002");
            // All of LL002's readings lie far above LL001's values, yet none of its 60 is set
            // aside: each sensor is judged against its own quartiles.
            Assert.Equal((60, 0), (other.dataModel.Count, other.dataModelAbnormal.Count));

            // a day whose 3rd and 97th percentiles are equal has no quartile fence: only the readings off the mean go aside
            await fixture.Sql(@"INSERT INTO [SCADA_SensorHistory] ([SensorID], [PV], [PT])
                SELECT n.[ID], CASE v.[number] WHEN 1 THEN 6 WHEN 60 THEN 8 ELSE 7 END, DATEADD(minute, v.[number], '2024-05-03')
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID]
                CROSS JOIN master..spt_values v WHERE s.[Code] = 'LL001' AND v.[type] = 'P' AND v.[number] BETWEEN 1 AND 60");
            // On this day LL001 reads 6 at minute 1, 8 at minute 60 and 7 in between.
            var flat = Assert.Single(await fixture.Get<IDeviceService>().SensorsDataForStation(new Q_SensorsData
            {
                isVertical = true, ignoreOutliers = true,
                stream = new List<AcrossTableAbout> { new AcrossTableAbout { stationCode = "LL001", sensors = "瞬时流量", pointVersions = "流量监测", dateFrom = "2024-05-03", dateTo = "2024-05-04" } },
            }));
            // 60 readings less the 6 and the 8 leaves 58.
            Assert.Equal(58, flat.dataModel.Count);
            Assert.Equal(new double?[] { 6, 8 }, flat.dataModelAbnormal.Select(d => d.PV));
            // constant readings have no spread at all and none of them is set aside
            await fixture.Sql(@"INSERT INTO [SCADA_SensorHistory] ([SensorID], [PV], [PT]) SELECT n.[ID], 7, v.[PT]
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID] CROSS JOIN (SELECT '2024-05-05 01:00' [PT] UNION SELECT '2024-05-05 02:00') v WHERE s.[Code] = 'LL001'");
            // Two readings of 7, an hour apart, on a separate day.
            Assert.Empty(Assert.Single(await fixture.Get<IDeviceService>().SensorsDataForStation(new Q_SensorsData
            {
                isVertical = true, ignoreOutliers = true,
                stream = new List<AcrossTableAbout> { new AcrossTableAbout { stationCode = "LL001", sensors = "瞬时流量", pointVersions = "流量监测", dateFrom = "2024-05-05", dateTo = "2024-05-06" } },
            })).dataModelAbnormal);
        }

        [Fact]
        public async Task J6_CleanedHistorySetsTheOutlierApartAndDefaultsThePaging()
        {
            await fixture.AddDeviceType("水质监测", new[] { "余氯" }, new[] { "SZ001" });
            // Twenty readings ten minutes apart: 5 at number 5, otherwise 0.5 on even numbers and
            // 0.6 on odd ones.
            await AddHistory("水质监测", "SZ001", 10, 20, "CASE WHEN number = 5 THEN 5 ELSE 0.5 + number % 2 * 0.1 END", "余氯");
            var service = fixture.Get<IDeviceService>();

            var page = await service.GetDevicesCleanHisotryDatas(new DeviceMonitorSerach { DeviceType = "水质监测", SensorName = "余氯", BTime = "2024-05-01", ETime = "2024-05-02" });
            // No paging was set on the search, and the page reports PageIndex 1 and PageSize 5.
            Assert.Equal((1, 5), (page.PageIndex, page.PageSize));
            var device = Assert.Single(page.list);
            // Both figures leave the 5 out: nine readings of 0.6 and ten of 0.5 average 10.4 / 19
            // ≈ 0.547, shown as 0.55, and the amplitude is 0.6 − 0.5 = 0.1.
            Assert.Equal((0.55, 0.1), (device.AvgValue, device.AmplitudeValue));
            // Each of the four entries has a maximum of 0.6, so the 5 stays out of them as well.
            Assert.Equal(new double?[] { 0.6, 0.6, 0.6, 0.6 }, device.deviceMonitorSensorDatas.Select(h => h.MaxValue));

            var series = Assert.Single(await service.GetSensorsCleanDataForStation(new SensorsStationCleanSearch
            {
                dateFrom = new DateTime(2024, 5, 1), dateTo = new DateTime(2024, 5, 2),
                acrossTables = new List<AcrossCleanTable> { new AcrossCleanTable { deviceType = "水质监测", deviceCode = "SZ001", sensors = "余氯" } },
            }));
            // 19 of the 20 readings stay, giving a goodRate of 19 / 20 = 95.
            Assert.Equal((19, 95.0), (series.dataModel.Count, series.goodRate));
            Assert.Equal(5, Assert.Single(series.dataAbnormalModel).PV);
        }

        [Fact]
        public async Task J7_StatisticsReportTabulatesEachIndicatorPerPeriod()
        {
            await fixture.AddDeviceType("水厂", new[] { "出水累计流量", "出水压力" }, new[] { "SC001" });
            // Three decimals go to the sensor type with the highest ID, which follows right after
            // AddDeviceType created the type's indicators.
            await fixture.Sql("UPDATE [SCADA_SensorType] SET [DecimalPoint] = 3 WHERE [ID] = (SELECT MAX([ID]) FROM [SCADA_SensorType])");
            await AddStat("水厂", "SC001", "出水累计流量", "日", "Sub", "2024-05-01", 1200);
            await AddStat("水厂", "SC001", "出水累计流量", "日", "Sub", "2024-05-02", 1300.456);
            await AddStat("水厂", "SC001", "出水压力", "日", "Avg", "2024-05-02", 0.3125);
            // The hourly row is stamped with the current date and hour in yyyy-MM-dd HH form, so
            // GetRunHourDataReport further down can find it without being given any date.
            await AddStat("水厂", "SC001", "出水压力", "小时", "Avg", DateTime.Now.ToString("yyyy-MM-dd HH"), 0.33);
            // The second data source 供水量 lines up with the second field 出水累计流量.Sub, and the report
            // by 供水量 with Type "any" is expected to return the flow data.
            await fixture.Sql("INSERT INTO [数据_统计_配置表] ([设备类型名], [数据源集], [字段集]) VALUES ('水厂', '压力,供水量', '出水压力.Avg,出水累计流量.Sub')");
            var service = fixture.Get<IDeviceService>();
            // Builds a month-type query over the first three days for one indicator and one
            // statistic type.
            Q_DeviceReport Query(string name, string type) => new Q_DeviceReport
            {
                AccountName = "水厂", DateType = "month", DateFrom = "2024-05-01", DateTo = "2024-05-03", pageIndex = 1, pageSize = 10,
                NameTypeList = new List<NameType> { new NameType { Name = name, Type = type } },
            };

            // Shared check for four report methods: one slot per day with no row on the third day
            // reading null, 1300.456 shown as 1300.46, and the average over the two days with
            // data, (1200 + 1300.46) / 2 = 1250.23.
            void AssertFlow(EquipmentData equip)
            {
                var flow = Assert.Single(equip.dNameDataList);
                Assert.Equal(new[] { "2024-05-01", "2024-05-02", "2024-05-03" }, flow.NameDate.Select(d => d.Time));
                Assert.Equal(new double?[] { 1200, 1300.46, null }, flow.NameDate.Select(d => d.Value));
                Assert.Equal((1300.46, 1200.0, 1250.23), (flow.Max_PV, flow.Min_PV, flow.Avg_PV));
            }
            var report = await service.EquipmentDataReport(Query("出水累计流量", "Sub"));
            Assert.Equal(1, report.TotalCount);
            AssertFlow(Assert.Single(report.list));
            AssertFlow(Assert.Single((await service.EquipmentDataReportV2(Query("出水累计流量", "Sub"))).list));
            AssertFlow(Assert.Single((await service.EquipmentDataReportByBack(Query("供水量", "any"))).list));
            AssertFlow(Assert.Single(Assert.Single(await fixture.Get<IFenmeViaService>().GetRunLogHistorys(new List<Q_DeviceReport> { Query("出水累计流量", "Sub") })).list));

            // EquipmentDataReports runs several queries at once; the second entry is the pressure
            // one, where 0.3125 with three decimals reads 0.312 and the days without a row read
            // null.
            var both = await service.EquipmentDataReports(new Q_DeviceReports { DateType = "month", q_DeviceReports = new List<Q_DeviceReport> { Query("出水累计流量", "Sub"), Query("出水压力", "Avg") } });
            Assert.Equal(new double?[] { null, 0.312, null }, both.list[1].dNameDataList.Single().NameDate.Select(d => d.Value));

            // The one hourly row written for the current hour comes back as the only value, 0.33.
            var hours = await service.GetRunHourDataReport("水厂", "SC001", "出水压力", "Avg");
            Assert.Equal(0.33, Assert.Single(hours).Value);

            // one of two days below the lower limit: half the readings are good
            await fixture.Sql("UPDATE [PointAddressEntry] SET [阀值上限] = 0.5, [阀值下限] = 0.2 WHERE [名称] = '出水压力' AND [版本id] = (SELECT [Id] FROM [PointAddress] WHERE [FName] = '水厂点表')");
            // The first day's average 0.1 falls below the lower bound, while the second day's
            // 0.3125 lies within it.
            await AddStat("水厂", "SC001", "出水压力", "日", "Avg", "2024-05-01", 0.1);
            Q_DeviceReport TwoDays() { var q = Query("出水压力", "Avg"); q.DateTo = "2024-05-02"; return q; }
            // One good day out of two gives a Good_Rate of 50 in both report versions.
            Assert.Equal(50, Assert.Single(Assert.Single((await service.EquipmentDataReportV2(TwoDays())).list).dNameDataList).Good_Rate);
            Assert.Equal(50, Assert.Single(Assert.Single((await service.EquipmentDataReport(TwoDays())).list).dNameDataList).Good_Rate);
        }

        [Fact]
        public async Task J7_HistoryReportPairsEachPeriodsLastReadingWithThePreviousOne()
        {
            // The history added next is twelve readings six hours apart from 00:00, 100 + 10 per
            // step, so each day's last reading at 18:00 is 130, 170 and 210.
            await fixture.AddDeviceType("水源井", new[] { "累计流量" }, new[] { "SY001" });
            await AddHistory("水源井", "SY001", 360, 12, "100 + number * 10", "累计流量");
            var report = await fixture.Get<IDeviceService>().EquipmentDataHisReport(new Q_DeviceHisReport
            {
                DateType = "month",
                q_DeviceReport = new List<Q_DeviceHis> { new Q_DeviceHis { AccountName = "水源井", DeviceCode = "SY001", DateFrom = "2024-05-01", DateTo = "2024-05-03 23:59:59", NameTypeList = new List<string> { "累计流量" } } },
            });
            var days = Assert.Single(Assert.Single(report.list).dNameDataList).NameDate;
            Assert.Equal(new[] { "2024-05-01", "2024-05-02", "2024-05-03" }, days.Select(d => d.StatTime));
            // CurrData is each day's last reading.
            Assert.Equal(new double?[] { 130, 170, 210 }, days.Select(d => d.CurrData?.Value));
            // LastData is the previous day's last reading, null on the first day because the range
            // holds nothing before it.
            Assert.Equal(new double?[] { null, 130, 170 }, days.Select(d => d.LastData?.Value));
        }

        [Fact]
        public async Task J8_RunDataReportFillsTheWholeTimeAxis()
        {
            await fixture.AddDeviceType("加压站", new[] { "出水累计流量" }, new[] { "JZ001" });
            await AddStat("加压站", "JZ001", "出水累计流量", "日", "Sub", "2024-05-01", 1200);
            // Rows exist for the first and third day only.
            await AddStat("加压站", "JZ001", "出水累计流量", "日", "Sub", "2024-05-03", 900);
            var page = await fixture.Get<IDeviceService>().GetEquipmentDataReport(new EquipmentReportSearch
            {
                accountName = "加压站", dateType = "month", startDate = new DateTime(2024, 5, 1), endDate = new DateTime(2024, 5, 3), pageIndex = 1, pageSize = 10,
                nameType = new List<NameType> { new NameType { Name = "出水累计流量", Type = "Sub" } },
            });
            var flow = Assert.Single(Assert.Single(page.list).dNameDataList);
            Assert.Equal(new[] { "2024-05-01", "2024-05-02", "2024-05-03" }, flow.NameDate.Select(d => d.Time));
            // The missing middle day gets a null slot.
            Assert.Equal(new double?[] { 1200, null, 900 }, flow.NameDate.Select(d => d.Value));
            // Max 1200, Min 900 and Avg (1200 + 900) / 2 = 1050 use only the two days with rows.
            Assert.Equal((1200.0, 900.0, 1050.0), (flow.Max_PV, flow.Min_PV, flow.Avg_PV));

            // a day report with an hour window keeps the hours from 08 up to 10
            await AddStat("加压站", "JZ001", "出水累计流量", "小时", "Sub", "2024-05-01 08", 50);
            // Hourly rows for 08 and 10 only; hour 09 has none.
            await AddStat("加压站", "JZ001", "出水累计流量", "小时", "Sub", "2024-05-01 10", 70);
            // Sets each hourly row's 统计值发生时间 to half past its hour by appending ":30:00" to the
            // stored hour string.
            await fixture.Sql("UPDATE [数据_统计_加压站] SET [统计值发生时间] = [统计时间] + ':30:00' WHERE [统计周期] = '小时'");
            var hours = Assert.Single(Assert.Single((await fixture.Get<IDeviceService>().GetEquipmentDataReport(new EquipmentReportSearch
            {
                accountName = "加压站", dateType = "day", startDate = new DateTime(2024, 5, 1), endDate = new DateTime(2024, 5, 1, 23, 0, 0), pageIndex = 1, pageSize = 10,
                partFrom = new DateTime(2024, 5, 1, 8, 0, 0), partTo = new DateTime(2024, 5, 1, 10, 0, 0), nameType = new List<NameType> { new NameType { Name = "出水累计流量", Type = "Sub" } },
            })).list).dNameDataList);
            // The axis lists 08 and 09, with no 10 slot even though partTo is 10:00.
            Assert.Equal(new[] { "2024-05-01 08", "2024-05-01 09" }, hours.NameDate.Select(d => d.Time));
            Assert.Equal(new double?[] { 50, null }, hours.NameDate.Select(d => d.Value));
        }

        [Fact]
        public async Task J9_RawHistoryPagesExportsAndSeriesOfOneDevice()
        {
            await fixture.AddDeviceType("供水泵房", new[] { "出水压力" }, new[] { "GS001" });
            // Seven readings from 00:00 to 01:00, 0.30 to 0.36.
            await AddHistory("供水泵房", "GS001", 10, 7, "0.3 + number * 0.01");
            var service = fixture.Get<IDeviceService>();
            var query = new ExportRunLog { DeviceType = "供水泵房", DeviceCode = "GS001", Quotas = "出水压力", StartTime = "2024-05-01", EndTime = "2024-05-01 00:30", PageIndex = 1, PageSize = 2 };

            // Four readings fall between 00:00 and 00:30 inclusive; page 1 of size 2 holds the
            // newest first, 00:30 at 0.33 and 00:20 at 0.32.
            var page = await service.GetRunLogHistory(query);
            Assert.Equal(4, page.TotalCount);
            // FieldValue is a string with two decimals.
            Assert.Equal(new[] { "0.33", "0.32" }, page.list.Select(r => r.RunLogList.Single().FieldValue));

            // The same query with PageIndex 0 is exported; the workbook holds all four readings in
            // rows 1 to 4 under the header.
            query.PageIndex = 0;
            query.FileName = "GS001压力";
            var rows = ReadExcel(await service.ExportDeviceHistoryInfo(query));
            Assert.Equal(new[] { "序号", "父设备", "名称", "采集时间", "出水压力" }, rows[0]);
            Assert.Equal(new[] { "GS001号供水泵房", "0.33" }, new[] { rows[1][2], rows[1][4] });
            // Row 4 is serial 4, the oldest reading, written as "0.30" with its trailing zero.
            Assert.Equal(new[] { "4", "0.30" }, new[] { rows[4][0], rows[4][4] });

            var series = await service.GetDeviceHisData(new DeviceHisSearch { deviceType = "供水泵房", deviceCode = "GS001", sensorName = "出水压力", startDate = new DateTime(2024, 5, 1, 0, 10, 0), endDate = new DateTime(2024, 5, 1, 0, 30, 0) });
            // 00:10 to 00:30 in ascending order; the test rounds to two places before comparing
            // the doubles.
            Assert.Equal(new[] { 0.31, 0.32, 0.33 }, series.Select(v => Math.Round(v.value.Value, 2)));
        }

        [Fact]
        public async Task J10_BusinessIndicatorStatisticsAndMonthComparison()
        {
            await fixture.AddDeviceType("净水厂", new[] { "出水累计流量" }, new[] { "JS001", "JS002" });
            await fixture.Sql("INSERT INTO [配置_设备指标配置表] ([设备类型], [业务指标], [指标名称]) VALUES ('净水厂', '供水量', '出水累计流量')");
            // JS001 has daily totals of 1200, 1300 and 1100.
            await AddStat("净水厂", "JS001", "出水累计流量", "日", "Sub", "2024-05-01", 1200);
            await AddStat("净水厂", "JS001", "出水累计流量", "日", "Sub", "2024-05-02", 1300);
            await AddStat("净水厂", "JS001", "出水累计流量", "日", "Sub", "2024-05-03", 1100);
            // JS002 has a single daily total of 500.54.
            await AddStat("净水厂", "JS002", "出水累计流量", "日", "Sub", "2024-05-01", 500.54);
            // Copies each sensor's Name into ShortName, then records a closed alarm on JS001 that
            // lasts one full day, from the 10th to the 11th of the month.
            await fixture.Sql(@"UPDATE [SCADA_Sensor] SET [ShortName] = [Name];
                INSERT INTO [报警_记录表] ([Code], [SensorID], [开始时间], [结束时间]) SELECT 'JS001', n.[ID], '2024-05-10', '2024-05-11'
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID] WHERE s.[Code] = 'JS001'");
            var service = fixture.Get<IDeviceService>();

            // An empty device code sums every device: 1200 + 1300 + 1100 + 500.54 = 4100.54.
            var sum = await service.GetIndexStat("供水量", "净水厂", "", "sum", "2024-05-01", "2024-05-03", "日", "Sub", 0, false);
            Assert.Equal(("供水量", 4100.54), (sum.indexName, sum.value));
            // The max for JS001 alone is its 1300.
            var max = await service.GetIndexStat("供水量", "净水厂", "JS001", "max", "2024-05-01", "2024-05-03", "日", "Sub", 0, false);
            Assert.Equal(1300, max.value);

            // The month requested has 31 days, and every day gets a slot; rows are sorted by Code
            // ascending.
            var compare = await service.GetSensorDataCompare("净水厂", "供水量", "Sub", "month", "2024/05", null, null, "Code", "asc", 0, false);
            Assert.Equal(new[] { "JS001", "JS002" }, compare.Select(c => c.Code));
            var may = Assert.Single(compare[0].dNameDataList);
            Assert.Equal(31, may.NameData.Count);
            // The average divides by every day of the month, empty ones included: (1200 + 1300 +
            // 1100) / 31 = 116.129.
            Assert.Equal((1300.0, 116.129), (may.Max_PV, may.Avg_PV));
            // The one full alarm day leaves 30 of 31 days good, 30 / 31 = 96.77; JS002, with no
            // alarm in that month, has 100.
            Assert.Equal(96.77, may.Good_Rate);
            Assert.Equal(100, compare[1].dNameDataList[0].Good_Rate);

            // an alarm still active since the start of this month counts against this month's pass rate
            await fixture.Sql(@"INSERT INTO [报警_记录表] ([Code], [SensorID], [开始时间]) SELECT 'JS002', n.[ID], CONVERT(varchar(7), GETDATE(), 120) + '-01'
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID] WHERE s.[Code] = 'JS002'");
            // The new alarm on JS002 has no end and starts on the first of the current month,
            // which is the month requested here.
            var thisMonth = await service.GetSensorDataCompare("净水厂", "供水量", "Sub", "month", DateTime.Now.ToString("yyyy-MM"), null, null, "Code", "asc", 0, false);
            Assert.True(thisMonth[1].dNameDataList[0].Good_Rate < 100);

            // hours 10 to 11 run to 11:59:59, so a ten-minute alarm at 11:10 counts against 7199 seconds
            await fixture.Sql(@"INSERT INTO [报警_记录表] ([Code], [SensorID], [开始时间], [结束时间]) SELECT 'JS002', n.[ID], '2024-05-01 11:10', '2024-05-01 11:20'
                FROM [SCADA_Sensor] n JOIN [SCADA_Station] s ON s.[ID] = n.[StationID] WHERE s.[Code] = 'JS002'");
            // Hours "10,11" of one day span 7199 seconds, and the alarm covers 600 of them: (7199
            // − 600) / 7199 ≈ 91.67.
            var hours = await service.GetSensorDataCompare("净水厂", "供水量", "Sub", "day", "2024-05-01", "10,11", null, "Code", "asc", 0, false);
            Assert.Equal(91.67, hours[1].dNameDataList[0].Good_Rate);
        }

        [Fact]
        public async Task J11_SensorStateSegmentsSumRunningAndStoppedHours()
        {
            await fixture.AddDeviceType("提升泵站", new[] { "1#泵状态" }, new[] { "TS001" });
            // Two recorded segments of 1#泵状态: value 1 from 08:00 to 10:00, then 0 from 10:00 to
            // 14:00.
            await fixture.Sql(@"INSERT INTO [数据_触发_数据表] ([设备编码], [触发器配置ID], [指标名称], [实时值], [开始时间], [结束时间], [持续时长], [起始状态]) VALUES
                ('TS001', 1, '1#泵状态', 1, '2024-05-01 08:00', '2024-05-01 10:00', 7200, 1), ('TS001', 1, '1#泵状态', 0, '2024-05-01 10:00', '2024-05-01 14:00', 14400, 0)");
            var device = Assert.Single(await fixture.Get<IDeviceService>().GetDeviceSensorStatus("提升泵站", "TS001", "1#泵状态", "2024-05-01 00:00:00", "2024-05-02 00:00:00", null, 0, false, null));
            var pump = Assert.Single(device.SensorModel);
            // Inside a whole-day window the segments are filled out: a leading one from 00:00 to
            // 08:00, the two recorded ones, and a trailing one from 14:00.
            Assert.Equal(new[] { "2024-05-01 00:00:00", "2024-05-01 08:00:00", "2024-05-01 10:00:00", "2024-05-01 14:00:00" }, pump.SensorValue.Select(v => v.DateFrom));
            Assert.Equal(new[] { 8.0, 2, 4 }, pump.SensorValue.Take(3).Select(v => v.Time));
            Assert.Equal(10, pump.OnTime);
            // The segment hours 8, 2, 4 and 10 add up to 24; OnTime 10 = 8 + 2 and OffTime 14 = 4
            // + 10.
            Assert.Equal(("2024-05-02 00:00:00", 10.0, 14.0), (pump.SensorValue.Last().DateTo, pump.SensorValue.Last().Time, pump.OffTime));

            // a second pump that stopped reporting earlier keeps its own last segment
            await fixture.Sql(@"INSERT INTO [数据_触发_数据表] ([设备编码], [触发器配置ID], [指标名称], [实时值], [开始时间], [结束时间], [持续时长], [起始状态]) VALUES
                ('TS001', 2, '2#泵状态', 1, '2024-05-01 09:00', '2024-05-01 12:00', 10800, 1)");
            // The rows just added give 2#泵状态 a run from 09:00 to 12:00 under trigger configuration
            // 2; the indicator is passed as null so that both pumps come back.
            var pumps = Assert.Single(await fixture.Get<IDeviceService>().GetDeviceSensorStatus("提升泵站", "TS001", null, "2024-05-01 00:00:00", "2024-05-02 00:00:00", null, 0, false, null)).SensorModel;
            // The last segment of 2#泵状态 starts at its own last end, 12:00, not at the 14:00 of the
            // other pump.
            Assert.Equal("2024-05-01 12:00:00", pumps.Single(s => s.SensorName == "2#泵状态").SensorValue.Last().DateFrom);
            // no date window: no leading segment
            var open = Assert.Single(await fixture.Get<IDeviceService>().GetDeviceSensorStatus("提升泵站", "TS001", "1#泵状态", null, null, null, 0, false, null));
            Assert.Equal("2024-05-01 08:00:00", open.SensorModel.Single().SensorValue.First().DateFrom);
        }

        [Fact]
        public async Task J12_TriggerLogListsTheFiredEventsWithTheirNotice()
        {
            await fixture.AddDeviceType("排涝泵站", new[] { "1#泵状态" }, new[] { "PL001", "PL002" });
            // Two trigger configurations for the type, but events only under the 1#泵状态 one: PL001
            // with value 1 ending at 10:00 and PL002 with 0 ending at 12:00; a notice with a
            // pusher and a value description is tied to that same configuration.
            await fixture.Sql(@"INSERT INTO [数据_触发_配置表] ([设备类型名], [触发数据源]) VALUES ('排涝泵站', '1#泵状态'), ('排涝泵站', '2#泵状态');
                INSERT INTO [数据_触发_数据表] ([设备编码], [触发器配置ID], [指标名称], [实时值], [开始时间], [结束时间])
                SELECT v.[code], c.[ID], '1#泵状态', v.[value], '2024-05-01 08:00', v.[ended] FROM [数据_触发_配置表] c
                CROSS JOIN (SELECT 'PL001' [code], 1 [value], '2024-05-01 10:00' [ended] UNION ALL SELECT 'PL002', 0, '2024-05-01 12:00') v WHERE c.[触发数据源] = '1#泵状态';
                INSERT INTO [数据_触发_通知表] ([触发配置ID], [推送人], [指标值描述]) SELECT [ID], '张三', '停泵' FROM [数据_触发_配置表] WHERE [触发数据源] = '1#泵状态'");
            var service = fixture.Get<IDeviceService>();

            var indicators = Assert.Single(await service.GetTriggerIndicator("排涝泵站"));
            // Both configured trigger sources are listed, including 2#泵状态, which has no events.
            Assert.Equal(new[] { "1#泵状态", "2#泵状态" }, indicators.Indicator);

            var log = await service.GetTiggerLog(new DeviceRunLogSearch { deviceType = "排涝泵站" });
            // No paging was set on the search: the log reports PageIndex 1 and PageSize 50.
            Assert.Equal((2, 1, 50), (log.TotalCount, log.PageIndex, log.PageSize));
            // PL002 is listed before PL001.
            Assert.Equal(new[] { "PL002号排涝泵站", "PL001号排涝泵站" }, log.list.Select(l => l.DeviceName));
            // PL001's event carries the notice's pusher and value description, and its value 1
            // reads 1.0.
            Assert.Equal(("张三", "停泵", 1.0), (log.list[1].Pusher, log.list[1].ValueDescription, log.list[1].RealTimeValue));
            // An unknown type throws a plain Exception with this message instead of returning an
            // empty page.
            var unknown = await Assert.ThrowsAsync<Exception>(() => service.GetTiggerLog(new DeviceRunLogSearch { deviceType = "无此类型" }));
            Assert.Equal("请输入正确的DeviceType!", unknown.Message);
        }

        [Fact]
        public async Task Guard_RealTimeExportRefusesFieldsThatAreNotPlainNames()
        {
            await fixture.AddDeviceType("导出泵房", new[] { "出水压力" }, new[] { "DC001" });
            // The Fields text adds a second entry that holds a from clause and a comment marker
            // after the real field name; the export throws with 查询字段不合法.
            var error = await Assert.ThrowsAsync<Exception>(() => fixture.Get<IAcrossTableService>().ExportDeviceRealInfo(new AccountFieldParamData
            {
                tableName = "泵房",
                fieldParams = new List<AccountFieldParam> { new AccountFieldParam { AName = "导出泵房", Fields = "出水压力,1 from SCADA_Station --" } },
            }));
            Assert.Equal("查询字段不合法", error.Message);
        }

        /// <summary>
        /// Inserts one realtime row: the type picks the table 数据_实时_{type} and the indicator picks
        /// the value column, both spliced into the SQL text, while code, flags and value travel as
        /// parameters; both times are GETDATE(), so the row reads as current.
        /// </summary>
        private Task AddReal(string type, string code, int online, int alarm, double value, string indicator = "出水压力") =>
            fixture.Sql($"INSERT INTO [数据_实时_{type}] ([设备编码], [更新时间], [采集时间], [是否在线], [是否报警], [{indicator}]) VALUES (@code, GETDATE(), GETDATE(), @online, @alarm, @value)",
                new { code, online, alarm, value });

        /// <summary>History rows of one device from 2024-05-01 00:00, one every <paramref name="minutes"/>, the value an expression of spt_values.number (0…).</summary>
        private Task AddHistory(string type, string code, int minutes, int count, string value, string indicator = "出水压力") =>
            fixture.Sql($@"INSERT INTO [数据_历史_{type}] ([设备编码], [采集时间], [是否在线], [{indicator}])
                SELECT @code, DATEADD(minute, number * @minutes, '2024-05-01'), 1, {value} FROM master..spt_values WHERE type = 'P' AND number < @count",
                new { code, minutes, count });

        /// <summary>
        /// Inserts one statistic row into 数据_统计_{type}; the time string is stored as given, a day
        /// for 日 rows or a date plus hour for 小时 rows, and the occurrence and update times are set
        /// to the moment of the insert.
        /// </summary>
        private Task AddStat(string type, string code, string indicator, string period, string statType, string time, double value) =>
            fixture.Sql($@"INSERT INTO [数据_统计_{type}] ([设备编码], [指标名称], [统计周期], [统计类型], [统计时间], [统计值], [统计值发生时间], [更新时间])
                VALUES (@code, @indicator, @period, @statType, @time, @value, GETDATE(), GETDATE())", new { code, indicator, period, statType, time, value });

        /// <summary>
        /// Reads an exported workbook by the name the export returned, from the temp folder under
        /// fixture.Folder, and turns each row into an array of cell strings.
        /// </summary>
        private List<string[]> ReadExcel(string file)
        {
            using var stream = File.OpenRead(Path.Combine(fixture.Folder, "temp", file));
            // HSSFWorkbook reads the binary .xls format, and only the first sheet is read.
            var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            // LastRowNum is zero-based, hence the + 1 so the last row is included; for the header
            // plus two devices it is 2, giving 3 rows.
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r).Cells.Select(c => c.ToString()).ToArray()).ToList();
        }
    }
}
