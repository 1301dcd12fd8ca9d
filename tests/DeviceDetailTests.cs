/*
 * Checks the device detail, log, catalogue and remote-control services against one pump room
 * scene, which Scene seeds on first use and later calls reuse. Each test calls Scene first, then
 * queries services from the shared MonitorFixture. Results are compared with values traced from
 * the seeded rows, many of them relative to DateTime.Today. Tests that add extra device types
 * remove them again with RemoveDeviceType, which also empties the memory cache, so catalogue
 * queries keep seeing only the two scene types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using NPOI.HSSF.UserModel;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J13–J24: device details, logs, catalogue and remote-control permissions.</summary>
    public class DeviceDetailTests : IClassFixture<MonitorFixture>
    {
        /// <summary>
        /// Given by xUnit and shared by all tests of this class, so the scene seeded by the first
        /// test serves the rest.
        /// </summary>
        private readonly MonitorFixture fixture;

        public DeviceDetailTests(MonitorFixture fixture) => this.fixture = fixture;

        private IDeviceService Devices => fixture.Get<IDeviceService>();

        /// <summary>
        /// One pump room scene, put in once per database: pump rooms BF001/BF002, unit JZ001 under BF001 with a writable
        /// point, real-time and history rows, a pump trigger, a remote-control log, alarms, work orders and tasks.
        /// </summary>
        private async Task Scene()
        {
            var db = fixture.Get<IDapperService>();
            // Any type configuration row means the scene is already in place, so later calls
            // return here. This relies on the table being empty before the first call.
            if (await db.ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [配置_物联设备类型配置表]") > 0)
            {
                return;
            }
            await fixture.AddDeviceType("二供泵房", new[] { "出水压力" }, new[] { "BF001", "BF002" });
            // The last argument makes 二供泵房 the parent type of 机组, whose only device is JZ001.
            await fixture.AddDeviceType("机组", new[] { "频率", "1#泵启停" }, new[] { "JZ001" }, "二供泵房");
            var today = DateTime.Today;
            // Times relative to today. ago2 to ago2End spans 10:00 to 12:30 two days ago (150
            // minutes), start is 00:01 today, and day2 and day3 are date strings for the daily
            // statistics.
            var param = new
            {
                today,
                ago2 = today.AddDays(-2).AddHours(10),
                ago2End = today.AddDays(-2).AddHours(12.5),
                ago3 = today.AddDays(-3),
                ago30 = today.AddDays(-30),
                day2 = today.AddDays(-2).ToString("yyyy-MM-dd"),
                day3 = today.AddDays(-3).ToString("yyyy-MM-dd"),
                start = today.AddMinutes(1),
            };
            // Statements run in this order. Parent links and the writable 1#泵启停 point come first.
            // A second 1#泵启停 entry under version 99 and the deleted BF003 ledger row give queries
            // rows to leave out. The extra ledger columns feed the device card read in J17.
            foreach (var sql in new[]
            {
                "UPDATE [设备_台账_机组] SET [父设备编码] = 'BF001'",
                "UPDATE [SCADA_Station] SET [PId] = (SELECT [Id] FROM [SCADA_Station] WHERE [Code] = 'BF001') WHERE [Code] = 'JZ001'",
                "UPDATE [PointAddressEntry] SET [是否写入] = 1, [数据源地址] = '40001' WHERE [名称] = '1#泵启停'",
                "INSERT INTO [PointAddressEntry] ([版本id], [名称], [是否写入], [是否删除]) VALUES (99, '1#泵启停', 1, 0)",
                "ALTER TABLE [设备_台账_二供泵房] ADD [厂家] nvarchar(50)",
                "ALTER TABLE [设备_台账_二供泵房] ADD [地址方案版本] nvarchar(50)",
                "ALTER TABLE [设备_台账_二供泵房] ADD [水箱个数] int",
                "UPDATE [设备_台账_二供泵房] SET [厂家] = 'X', [地址方案版本] = 'V2', [水箱个数] = 2, [风貌图] = 'a.jpg,b.jpg' WHERE [编码] = 'BF001'",
                "INSERT INTO [设备_台账_二供泵房] ([编码], [设备名称], [是否删除]) VALUES ('BF003', '已删泵房', 1)",
                @"INSERT INTO [数据_实时_二供泵房] ([设备编码], [采集时间], [是否在线], [在线时长], [出水压力]) VALUES ('BF001', @today, 1, 5, 0.3);
                  INSERT INTO [数据_实时_二供泵房] ([设备编码], [采集时间], [是否在线], [在线时长]) VALUES ('BF002', @today, 0, 0)",
                "INSERT INTO [数据_历史_二供泵房] ([设备编码], [采集时间], [是否在线]) VALUES ('BF001', @ago30, 1)",
                @"INSERT INTO [数据_统计_二供泵房] ([设备编码], [指标名称], [统计周期], [统计时间], [统计值]) VALUES ('BF001', '在线时长', '日', @day2, 24);
                  INSERT INTO [数据_统计_二供泵房] ([设备编码], [指标名称], [统计周期], [统计时间], [统计值]) VALUES ('BF001', '在线时长', '日', @day3, 20)",
                // a pump trigger of the unit type, its data table and one stop event
                @"CREATE TABLE [数据_触发_机组数据表] ([设备编码] nvarchar(100), [触发器配置ID] int, [指标名称] nvarchar(100), [实时值] float,
                  [开始时间] datetime, [结束时间] datetime, [持续时长] int, [起始状态] int, [出水累计流量] float, [累计电量] float)",
                @"INSERT INTO [数据_触发_配置表] ([设备类型名], [触发数据源], [触发类型], [数据表名], [触发器名称]) VALUES ('机组', '泵1状态', 0, '数据_触发_机组数据表', '1#泵');
                  INSERT INTO [数据_触发_指标表] ([触发配置类型], [指标名称]) VALUES (1, '泵1状态');
                  INSERT INTO [数据_触发_机组数据表] ([设备编码], [触发器配置ID], [指标名称], [开始时间], [持续时长], [起始状态], [出水累计流量], [累计电量])
                  VALUES ('JZ001', 1, '泵1状态', @start, 150, 1, 12.5, 3)",
                @"INSERT INTO [FLOW_USERS] ([名称], [工号]) VALUES ('管理员', 'admin');
                  INSERT INTO [SCADA_远程控制_远程控制操作日志] ([操作人], [操作时间], [设备编码], [控制点位], [控制结果], [目标状态])
                  VALUES ('admin', @start, 'JZ001', '1#泵启停', '成功', '1')",
                "INSERT INTO [设备_日志表] ([设备编码], [操作人], [操作时间], [描述], [操作类型]) VALUES ('BF001', 'admin', @ago3, '新增设备', '新增')",
                // a closed alarm of BF001 two days ago (and a deleted one three days ago) and an open one of its unit today
                @"INSERT INTO [报警_方案配置表] ([方案名称]) VALUES ('压力方案');
                  INSERT INTO [报警_记录表] ([方案ID], [Code], [开始时间], [结束时间], [报警内容], [报警等级], [是否删除]) VALUES (1, 'BF001', @ago2, @ago2End, '出水压力低', 1, 0);
                  INSERT INTO [报警_记录表] ([方案ID], [Code], [开始时间], [结束时间], [报警内容], [报警等级], [是否删除]) VALUES (1, 'BF001', DATEADD(hour, 1, @ago3), DATEADD(hour, 2, @ago3), '误报', 1, 1);
                  INSERT INTO [报警_记录表_实时表] ([方案ID], [Code], [开始时间], [报警内容], [报警等级], [是否删除]) VALUES (1, 'JZ001', @start, '频率高', 2, 0)",
                // a work-order event table with two repairs of BF001, and done inspection/maintenance tasks
                @"CREATE TABLE [工单_设备维修] ([所属泵房] nvarchar(100), [故障类型] nvarchar(50), [维修时间] datetime, [维修类型] nvarchar(50),
                  [维修内容] nvarchar(200), [是否删除] int)",
                @"INSERT INTO [工单事件配置表] ([事件名称], [事件主表], [业务类型]) VALUES ('设备维修', '工单_设备维修', '维修');
                  INSERT INTO [工单_设备维修] VALUES ('BF001', '漏水', '2024-05-10 09:00', '维修', '更换管件', 0);
                  INSERT INTO [工单_设备维修] VALUES ('BF001', '漏水', '2024-05-20 09:00', '保养', '清洗', 0);
                  INSERT INTO [配置_巡维保计划模板表] VALUES ('月度保养', '保养');
                  INSERT INTO [配置_巡维保计划模板表] VALUES ('日常巡检', '巡检');
                  INSERT INTO [设备_巡维保任务表] VALUES ('BF001', '月度保养', '已完成', '2024-05-15 10:00', '2024-05-14 18:00');
                  INSERT INTO [设备_巡维保任务表] VALUES ('BF001', '日常巡检', '已完成', '2024-05-16 10:00', '2024-05-20 18:00')",
            })
            {
                // Every statement receives the same anonymous parameter object and uses only the
                // names it needs.
                await fixture.Sql(sql, param);
            }
            await fixture.AddDictionary("二供全生命周期配置关系", "设备维修", "维修");
        }

        /// <summary>Takes a device type added by a test out of the catalogue again (J16 lists every type).</summary>
        private async Task RemoveDeviceType(string type)
        {
            // Removes the type configuration and the stations whose LedgerTable is the type's
            // ledger table. The ledger and data tables themselves are kept.
            await fixture.Sql("DELETE FROM [配置_物联设备类型配置表] WHERE [设备类型] = @type; DELETE FROM [SCADA_Station] WHERE [LedgerTable] = @ledger",
                new { type, ledger = "设备_台账_" + type });
            ((MemoryCache)fixture.Get<IMemoryCache>()).Clear();
        }

        [Fact]
        public async Task J13_OperationLogsNameTheUnitUnderItsPumpRoom()
        {
            await Scene();
            // JZ001's remote-control log. The expected operator is the name 管理员 of the user whose
            // 工号 is admin, and the device name joins the parent pump room and the unit.
            var remote = await Devices.GetRemoteOperationLog(new OperationLogSearch
            {
                deviceCode = "JZ001", dateFrom = DateTime.Today.AddDays(-1), dateTo = DateTime.Today.AddDays(1), pageIndex = 1, pageSize = 10,
            });
            var entry = Assert.Single(remote.list);
            Assert.Equal(("管理员", "BF001号二供泵房_JZ001号机组", "成功"), (entry.OpreationCode, entry.DeviceName, entry.ControlResult));

            // The pump room log has two entries: the trigger's stop event and the remote-control
            // log.
            var logs = await Devices.GetPumpLogList(new PumpLogSearch { deviceType = "二供泵房", pageIndex = 1, pageSize = 10 });
            Assert.Equal(2, logs.TotalCount);
            var pump = Assert.Single(logs.list, l => l.Lable == "泵房停泵");
            Assert.Equal("BF001号二供泵房_JZ001号机组-1#泵", pump.deviceName);
            // The trigger row's 持续时长 of 150 is expected as 2分钟, with the flow 12.5 and energy 3
            // taken from the same row.
            Assert.Equal("持续时长：2分钟，供水：12.5m³，用电：3kWh", pump.content);
            Assert.Equal("1#泵启停：1MPa", Assert.Single(logs.list, l => l.Lable == "远程控制").content);
        }

        [Fact]
        public async Task J14_DeviceStateReportAndItsExcelExport()
        {
            await Scene();
            // The field list names 厂家 and an unknown column 不存在. The unknown one is expected to be
            // ignored while 厂家 fills Info. BF003 is deleted, so the total is 2, and offline BF002
            // is listed first.
            var report = await Devices.GetDeviceStateReport(new Q_DeviceState("二供泵房", 0, false, "", "厂家,不存在", "", 1, 50, "", false, "", ""));
            Assert.Equal(2, report.TotalCount);
            Assert.Equal(new[] { ("BF002", "离线"), ("BF001", "在线") }, report.list.Select(d => (d.Code, d.IsOnline)));
            Assert.Equal("X", report.list[1].Info["厂家"]);

            // Filtered by 在线. LastRowNum is zero-based, so 1 means a header row plus BF001. With
            // the tenth argument true, the 编码 header sits in column 1; the export below, with it
            // false, starts with 设备名称.
            using var stream = await Devices.ExportDeviceStateReport("二供泵房", 0, false, "", "", "在线", 1, 50, "", true, "", "");
            var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            Assert.Equal(1, sheet.LastRowNum);
            Assert.Equal("编码", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal("BF001", sheet.GetRow(1).GetCell(1).StringCellValue);
            using var page = await Devices.ExportDeviceStateReport("二供泵房", 0, false, "", "", "", 1, 1, "", false, "", "");
            Assert.Equal("设备名称", new HSSFWorkbook(page).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
        }

        [Fact]
        public async Task J15_InventoryListsPumpRoomsWithTheirUnits()
        {
            await Scene();
            // getChild nests units under their pump rooms. Only two top-level rooms exist, so one
            // page of 10 holds them all.
            var page = await Devices.GetEquipmentInfo(new EquipmentInfoSearch { deviceTypes = "二供泵房", getChild = true, pageIndex = 1, pageSize = 10 });
            Assert.Equal((2, 1), (page.TotalCount, page.TotalPages));
            Assert.Equal(new[] { "BF001", "BF002" }, page.list.Select(d => d.Code));
            var unit = Assert.Single(page.list[0].children);
            Assert.Equal(("JZ001", "机组", "BF001"), (unit.Code, unit.DeviceType, unit.FatherCode));
            Assert.Empty(page.list[1].children);

            // a third level (pump SB001 under unit JZ001) with a classification field other than the type
            await fixture.AddDeviceType("水泵", new[] { "电流" }, new[] { "SB001" }, "机组");
            await fixture.Sql("UPDATE [设备_台账_水泵] SET [父设备编码] = 'JZ001'");
            page = await Devices.GetEquipmentInfo(new EquipmentInfoSearch { deviceTypes = "二供泵房", getChild = true, classField = "详细地址", pageIndex = 1, pageSize = 10 });
            // Removed before the asserts so that a failing assert cannot leave 水泵 in the catalogue
            // that J16 lists.
            await RemoveDeviceType("水泵");
            // DeviceClass takes the value of the classField column from the pump room's ledger
            // row.
            Assert.Equal("一号路", page.list[0].DeviceClass);
            Assert.Equal(("SB001", "JZ001"), (Assert.Single(page.list[0].children[0].children).Code, page.list[0].children[0].children[0].FatherCode));
        }

        [Fact]
        public async Task J16_DeviceTypeCatalogueCountsDevicesPerType()
        {
            await Scene();
            // Only the scene's two types may exist, which is why other tests remove the types they
            // add.
            Assert.Equal(new[] { "二供泵房", "机组" }, (await Devices.GetDeviceTypeList(0, false)).Select(t => t.DeviceType).OrderBy(t => t));
            // The tree puts 机组 under its parent type. 二供泵房 counts BF001 and BF002 with BF003
            // deleted, and 机组 counts JZ001 as a leaf.
            var tree = await fixture.Get<IIotDtConfigService>().GetDeviceTypes("", true, 0, false, true, false);
            var root = Assert.Single(tree);
            Assert.Equal(("二供泵房", 2), (root.TypeName, root.Count));
            var child = Assert.Single(root.Children);
            Assert.Equal(("机组", 1, true), (child.TypeName, child.Count, child.IsLeaf));
            Assert.Empty(await fixture.Get<IIotDtConfigService>().GetDeviceTypes("无此类型", false, 0, false, true, false));
        }

        [Fact]
        public async Task J17_DeviceCardAndPictures()
        {
            await Scene();
            var info = await Devices.GetDeviceInfo("BF001", "二供泵房");
            // Values come from the columns added in Scene. PicImage is expected to be the first of
            // the comma-separated 风貌图, while GetDevicePicture returns the whole list split.
            Assert.Equal(("BF001号二供泵房", "X", "V2", 2, "a.jpg"), (info.DeviceName, info.Supplier, info.Version, info.TankNum, info.PicImage));
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, await Devices.GetDevicePicture("BF001", "二供泵房"));

            // The 水源井 ledger is created without lift or pump-depth columns, so the expected Lift
            // is empty and PumpDepth is 0.
            await fixture.Sql(@"CREATE TABLE [设备_台账_水源井] ([编码] nvarchar(100), [设备名称] nvarchar(100), [坐标位置] nvarchar(100), [厂家] nvarchar(50),
                [设备分类] nvarchar(50), [水泵价格] nvarchar(50), [功率] nvarchar(50), [井深] float, [录入时间] datetime, [使用年限] float, [是否删除] int)");
            await fixture.Sql("INSERT INTO [设备_台账_水源井] VALUES ('SY001', '1号井', '120.1,30.2', 'Y', '深井', '5000', '15kW', 120, '2024-01-01', 10, 0)");
            var well = await fixture.Get<ISourceWaterService>().GetSourceDeviceInfo("SY001");
            Assert.Equal(("1号井", "15kW", "", 120d, 0d), (well.DeviceName, well.Power, well.Lift, well.Depth, well.PumpDepth));
        }

        [Fact]
        public async Task J18_CurrentValuesOfAllSensorsOfADevice()
        {
            await Scene();
            var values = await Devices.GetAllSensorRealTime("二供泵房", "BF001");
            var pressure = Assert.Single(values);
            Assert.Equal(("出水压力", "MPa", 0.3, 2d), (pressure.Name, pressure.Unit, pressure.Value, pressure.DecimalPoint));

            var raw = Assert.Single(await Devices.GetDeivceAllSensorValue("BF001"));
            Assert.Equal(("出水压力", 0.3), (raw.sensorName, raw.sensorValue));

            // GetDeviceOperationMonitor takes the station's point table version, read here from
            // AddrSchemeID.
            var versionId = await fixture.Get<IDapperService>().ExecuteScalarAsync<int>("SELECT [AddrSchemeID] FROM [SCADA_Station] WHERE [Code] = 'BF001'");
            var monitor = await Devices.GetDeviceOperationMonitor("BF001", "二供泵房", versionId);
            // The expected values put the online flag, as 1, before the pressure.
            Assert.Equal(new[] { ("是否在线", (decimal?)1m), ("出水压力", 0.3m) }, monitor.Select(m => (m.sensorName, m.value)));
        }

        [Fact]
        public async Task J19_OperationsAnalysisPanel()
        {
            await Scene();
            var analysis = await Devices.GetDeviceOperationalAnalysis("二供泵房", "BF001");
            // The history row at today minus 30 gives 30 days of data with one failed day, so 29 /
            // 30 × 100 = 96.67. The other counts are two alarms and one pump start or stop from
            // the trigger.
            Assert.Equal((30, 1, 96.67, 2, 1), (analysis.RealDay, analysis.FailureDay, analysis.SuccessRate, analysis.AlarmTotal, analysis.PumpSSTotal));
            // The two repair orders, one 保养 task and one 巡检 task.
            Assert.Equal((2, 1, 1), (analysis.RepairTotal, analysis.MaintainTotal, analysis.InspectionTotal));

            var week = await Devices.GetDeviceOperatingCondition("BF001", "二供泵房");
            // Seven days ending yesterday: index 6 is yesterday, 5 two days ago, 4 three days ago.
            // Two days ago, 24 online hours less the 2.5-hour alarm give 21.5 online and 2.5
            // alarm. Three days ago, 20 online hours leave 4 offline, and the deleted alarm adds
            // nothing. Yesterday has no statistic, so all 24 hours are offline.
            Assert.Equal(7, week.Count);
            Assert.Equal((21.5m, 0m, 2.5m), (week[5].Online, week[5].Offline, week[5].Alarm));
            Assert.Equal((20m, 4m, 0m), (week[4].Online, week[4].Offline, week[4].Alarm));
            Assert.Equal(24m, week[6].Offline);

            // BF002, four days ago: an alarm of the whole day and one ending that morning make more than 24 alarm hours
            await fixture.Sql(@"INSERT INTO [报警_记录表] ([方案ID], [Code], [开始时间], [结束时间], [报警内容], [报警等级], [是否删除]) VALUES (1, 'BF002', @from, @morning, '出水压力低', 1, 0);
                INSERT INTO [报警_记录表] ([方案ID], [Code], [开始时间], [结束时间], [报警内容], [报警等级], [是否删除]) VALUES (1, 'BF002', @day, @next, '出水压力低', 1, 0)",
                new { from = DateTime.Today.AddDays(-5).AddHours(20), morning = DateTime.Today.AddDays(-4).AddHours(6), day = DateTime.Today.AddDays(-4), next = DateTime.Today.AddDays(-3).AddHours(1) });
            // Index 3 is four days ago. The first alarm covers its 00:00 to 06:00 (6 hours) and
            // the second covers all 24, 30 hours in total, and the expected Alarm is capped at 24.
            var day = (await Devices.GetDeviceOperatingCondition("BF002", "二供泵房"))[3];
            Assert.Equal((0m, 0m, 24m), (day.Online, day.Offline, day.Alarm));
        }

        [Fact]
        public async Task J20_FaultRepairAndMaintenancePanel()
        {
            await Scene();
            // Only May 2024 work orders and tasks count. Both repairs are 漏水, giving one fault
            // type with total 2, and the repair list is expected newest first.
            var panel = await Devices.GetFaultRepairMaintenance("BF001", new DateTime(2024, 5, 1), new DateTime(2024, 5, 31));
            var fault = Assert.Single(panel.FaultTypeTotals);
            Assert.Equal(("漏水", 2), (fault.TypeName, fault.Total));
            Assert.Equal(new[] { "05-20", "05-10" }, panel.RepairList.Select(r => r.RepairDate));
            // Sorted by date here so the check does not depend on the returned order. Status is
            // expected as 1 for the 月度保养 task and 0 for the 日常巡检 task.
            Assert.Equal(new[] { ("2024-05-15", "保养", 1), ("2024-05-16", "巡检", 0) },
                panel.Inspections.OrderBy(i => i.Date).Select(i => (i.Date, i.BusType, i.Status)));
        }

        [Fact]
        public async Task J21_AlarmMonitoringListsTodaysAlarmsOfTheUnits()
        {
            await Scene();
            // Asking for BF001 returns the open alarm of its unit JZ001. Level 2 is expected as
            // 紧急, the start as 00:01, and an empty duration since the alarm has no end.
            var alarm = Assert.Single(await Devices.GetDeviceAlarmMonitoring("二供泵房", "BF001"));
            Assert.Equal(("压力方案", "紧急", "频率高", "00:01", "", "未处理"),
                (alarm.schemeName, alarm.alarmLevel, alarm.alarmContent, alarm.startDate, alarm.duration, alarm.alarmProgress));
        }

        [Fact]
        public async Task J22_LifeCycleMergesLogRemoteControlAndLatestAlarm()
        {
            await Scene();
            // Expected in time order: the 新增 log three days ago, the closed alarm two days ago,
            // then today's remote control. Level 1 reads as 普通, the 10:00 to 12:30 span as 150min,
            // and the deleted alarm is left out.
            var timeline = await Devices.GetDeviceLifeCycleList("BF001");
            Assert.Equal(new[] { "新增", "设备报警", "远程控制" }, timeline.Select(t => t.OptionType));
            Assert.Equal("(普通)出水压力低 150min", timeline[1].OptionContent);
            // The remote-control entry names the point and its target state, and its 成功 result is
            // expected as Status true.
            Assert.Equal(("1#泵启停 1", true), (timeline[2].OptionContent, timeline[2].Status));
        }

        [Fact]
        public async Task J23_ControlRoleSavedByOneServiceIsReadByTheOther()
        {
            await Scene();
            // The scene's own point entry, not the version 99 copy.
            var pointId = await fixture.Get<IDapperService>().ExecuteScalarAsync<int>("SELECT [Id] FROM [PointAddressEntry] WHERE [名称] = '1#泵启停' AND [版本id] <> 99");
            // another station whose sensor uses the same point entry
            await fixture.Sql(@"INSERT INTO [SCADA_Station] ([Name], [Code], [是否删除]) VALUES ('JZ009', 'JZ009', 0);
                INSERT INTO [SCADA_Sensor] ([Name], [StationID], [PointAddressID], [是否删除]) SELECT '1#泵启停', [Id], @pointId, 0 FROM [SCADA_Station] WHERE [Code] = 'JZ009'", new { pointId });
            // Saves a role for user 1 on JZ001. The IoT service reads it back as one entry whose
            // code joins the user, the station and the point id.
            await Devices.SaveControlRole(new ControlRole
            {
                UserId = 1, UserName = "admin", Mark = "泵控",
                Controls = new List<DeviceControl> { new DeviceControl { StaCode = "JZ001", OptionType = "新增", HasLoginValidate = true, InUse = true } },
            });
            var iot = fixture.Get<IIOTPlatformService>();
            var role = Assert.Single(await iot.GetControlRole(1, null));
            Assert.Equal(("CZ_ROLE_U_1_JZ001_" + pointId, "BF001号二供泵房_JZ001号机组", "1#泵启停", pointId, "管理员", true),
                (role.Code, role.StaName, role.PointName, role.PointAddress, role.UserName, role.HasLoginValidate));
            // One controllable device, and it needs login validation.
            var auth = await Devices.GetDeviceAuthTotal(true, 1);
            Assert.Equal((1, 1), (auth.Total, auth.NeedAuthTotal));

            // The IoT service saves the role for user 2 with an empty first argument. The expected
            // stored code then has an empty segment (CZ_ROLE__U_2_...), and PointAddressId is
            // stored as a string.
            await iot.SaveControlRole("", new ControllerConf { UserID = 2, Mark = "泵控", CreatPeople = "admin", EditPeople = "admin", Roles = new List<ControllerRole> { role } });
            var saved = Assert.Single(await fixture.Get<ISqlSugarRepository<ControlPermissionConfig>>().GetListAsync(c => c.Controller == 2));
            Assert.Equal(("CZ_ROLE__U_2_JZ001_" + pointId, pointId.ToString(), 1), (saved.Code, saved.PointAddressId, saved.IsAuth));
            // The device service reads user 2's saved role back as JZ001 with IsAuth 1.
            var checkedList = await Devices.GetDeviceCheckedList(new DeviceCheckedSearch { IsUser = true, UserId = 2, PageIndex = 1, PageSize = 10 });
            Assert.Equal(("JZ001", "BF001号二供泵房_JZ001号机组", 1), (checkedList.list[0].DeviceCode, checkedList.list[0].DeviceName, checkedList.list[0].IsAuth));

            // Both 1#泵启停 entries are listed. The expected values join the scene's point id and the
            // next id, which the version 99 copy is expected to hold.
            var control = Assert.Single(await iot.GetControlList("1#泵启停"));
            Assert.Equal((pointId + "," + (pointId + 1), 2), (control.values, control.mNum));
        }

        [Fact]
        public async Task J24_ControllableDevicesCarryTheirUnitsAndPoints()
        {
            await Scene();
            // Both pump rooms are listed. BF001 carries unit JZ001 together with its writable
            // point.
            var page = await fixture.Get<IIOTPlatformService>().DeviceControlList("二供泵房", "", "", 1, 10, 0, false);
            Assert.Equal(2, page.TotalCount);
            var room = page.list.Single(d => d.Code == "BF001");
            var unit = Assert.Single(room.ChildList);
            // The unit's name puts the unit first, then its pump room.
            Assert.Equal(("JZ001", "JZ001号机组-BF001号二供泵房"), (unit.Code, unit.EquipmentName));
            Assert.Equal("1#泵启停", Assert.Single(unit.ControlList).Name);

            // a child type configured without a ledger table is left out
            await fixture.Sql("INSERT INTO [配置_物联设备类型配置表] ([设备类型], [父类型名称], [台账表名]) VALUES ('泵组', '二供泵房', '')");
            // Listed before RemoveDeviceType so the added type is removed even when the assert
            // fails. The child type with an empty ledger table name is expected not to affect the
            // listing.
            var listed = await fixture.Get<IIOTPlatformService>().DeviceControlList("二供泵房", "", "", 1, 10, 0, false);
            await RemoveDeviceType("泵组");
            Assert.Equal(new[] { "BF001", "BF002" }, listed.list.Select(d => d.Code).OrderBy(c => c));
        }

        [Fact]
        public async Task Guards_RejectAMissingTypeOrOwnerAndAnUnknownSortField()
        {
            await Scene();
            // An empty Q_DeviceState carries no device type.
            Assert.Equal("设备类型不能为空!", (await Assert.ThrowsAsync<Exception>(() => Devices.GetDeviceStateReport(new Q_DeviceState()))).Message);
            // An unknown sort field is rejected, and the message quotes the whole sort text,
            // direction included.
            Assert.Equal("排序字段厂家 desc无效!", (await Assert.ThrowsAsync<Exception>(() =>
                Devices.GetDeviceStateReport(new Q_DeviceState("二供泵房", 0, false, "", "", "", 1, 50, "厂家 desc", false, "", "")))).Message);
            // 水厂 is not a configured device type in this scene.
            Assert.Equal("设备类型不存在", (await Assert.ThrowsAsync<Exception>(() => Devices.GetPumpLogList(new PumpLogSearch { deviceType = "水厂" }))).Message);
            // A role with neither a user nor a role is rejected before any control is saved.
            Assert.Equal("人员或角色不能同时为空", (await Assert.ThrowsAsync<Exception>(() =>
                Devices.SaveControlRole(new ControlRole { Controls = new List<DeviceControl>() }))).Message);
        }
    }
}
