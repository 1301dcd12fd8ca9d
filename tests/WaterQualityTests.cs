/*
 * Tests the water quality, water works loss and night minimum flow services against the shared
 * monitor fixture's database and file root. Most tests seed rows by raw SQL or through helpers,
 * then read results back through the services. AddScheme, AddPoint and AddRecord build a scheme, a
 * sampling point and a judged record in that order, since each needs the ID the one before
 * returns. Assign links a report template to a scheme, and Cells opens a Word file a report call
 * wrote. The fixture is shared by the class, so each test tags its names, scopes and codes with
 * its own job suffix to keep its rows apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XWPF.UserModel;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using UglyToad.PdfPig;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J69–J75: water quality, water works and night minimum flow.</summary>
    public class WaterQualityTests : IClassFixture<MonitorFixture>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture, so rows one test writes stay in
        /// the database for the others.
        /// </summary>
        private readonly MonitorFixture fixture;

        /// <summary>
        /// xUnit passes the same fixture instance to each test class instance it creates.
        /// </summary>
        public WaterQualityTests(MonitorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Resolved from the fixture on each access rather than cached in a field.
        /// </summary>
        private IWaterQualityService Water => fixture.Get<IWaterQualityService>();

        /// <summary>A scheme with one limit indicator (浊度 ≤ 1), as the service stores and reads it back.</summary>
        private async Task<RecordScheme> AddScheme(string name, string scope)
        {
            // The indicator's limit (HigherValue 1 with HighSign "<=") is what AddRecord later
            // copies into each tested detail, so 0.5 passes and 1.5 fails.
            await Water.EditReportScheme(new RecordScheme
            {
                SchemeName = name,
                UseScope = scope,
                IndicatorDetails = new List<StandardIndicators>
                {
                    new StandardIndicators { IndicatorName = "浊度", IndicatorUnit = "NTU", ValueType = "限值指标", HigherValue = 1, HighSign = "<=", Remark = "≤1", Index = 1 },
                },
            });
            // Assert.Single makes each scope usable by only one scheme. A second AddScheme with
            // the same scope fails here, which is why every caller passes a scope unique to its
            // test. The read-back scheme carries the generated scheme and indicator IDs that
            // AddRecord needs.
            return Assert.Single(await Water.GetRecordSchemes(null, scope));
        }

        /// <summary>
        /// SCOPE_IDENTITY returns the new point's ID. isRemark may be null, which J72 uses for a
        /// point with no evaluation flag.
        /// </summary>
        private Task<int> AddPoint(string name, string type, string isRemark) => fixture.Get<IDapperService>().ExecuteScalarAsync<int>(
            @"INSERT INTO [水质采样点台账表] ([采样点名称], [采样点类型], [是否评价], [是否删除], [录入时间]) VALUES (@name, @type, @isRemark, 0, GETDATE());
            SELECT SCOPE_IDENTITY()", new { name, type, isRemark });

        /// <summary>A sampling record of the scheme at the point, its 浊度 tested as value.</summary>
        private async Task<WaterSampleRecord> AddRecord(RecordScheme scheme, int pointId, string sampleCode, float value, int day = 6)
        {
            // Single requires the scheme to have exactly one indicator, as AddScheme builds it.
            var indicator = scheme.IndicatorDetails.Single();
            var record = new WaterSampleRecord
            {
                RecordSampleCode = sampleCode, SchemeID = scheme.ID, PointID = pointId, BussinessType = "出厂水", BussinessName = "日检",
                SampleTime = new DateTime(2024, 5, day, 9, 0, 0), TestedTime = new DateTime(2024, 5, 7), TestedBy = "张三",
            };
            // Called without await. The guard test catches its exception with the synchronous
            // Assert.Throws, so the save has finished before the read-back query below runs.
            Water.EditSampleRecord(new TestTaskInfo
            {
                record = record,
                details = new List<StandardIndicators>
                {
                    new StandardIndicators { IndicatorID = indicator.ID, IndicatorName = "浊度", ValueType = indicator.ValueType, HigherValue = indicator.HigherValue, HighSign = indicator.HighSign, TestedSymbol = "=", TestedValue = value },
                },
            });
            // The read-back looks only at the first page of 10, so one scheme can hold at most 10
            // records before a lookup by code may miss. J72's scheme holds six.
            var page = await Water.GetSampleRecord(new Q_Record { schemeID = scheme.ID, pageIndex = 1, pageSize = 10 });
            // Matching by RecordSampleCode gives back the stored record with its ID and
            // RecoreCode, which later deletes and raw SQL updates use.
            return page.list.Select(t => t.record).Single(r => r.RecordSampleCode == sampleCode);
        }

        [Fact]
        public async Task J69_SchemeIsStoredWithItsIndicatorsAndStandardsAreRead()
        {
            // EditReportScheme returns the new ID as a string, which the next lines compare with
            // scheme.ID.ToString().
            var id = await Water.EditReportScheme(new RecordScheme
            {
                SchemeName = "出厂水日检",
                UseScope = "出厂水J69",
                IndicatorDetails = new List<StandardIndicators> { new StandardIndicators { IndicatorName = "浊度", ValueType = "限值指标", HigherValue = 1 } },
            });
            var scheme = Assert.Single(await Water.GetRecordSchemes(null, "出厂水J69"));
            Assert.Equal(id, scheme.ID.ToString());
            Assert.Equal(32 + 4, scheme.SchemeCode.Length);
            var indicator = Assert.Single(scheme.IndicatorDetails);
            Assert.Equal(("浊度", 1f, scheme.SchemeCode), (indicator.IndicatorName, indicator.HigherValue.Value, indicator.SchemeCode));
            indicator.HigherValue = 2;
            scheme.SchemeName = "出厂水周检";
            // Saving the read-back scheme, which still has its ID, updates it in place and returns
            // the same ID instead of adding a second scheme.
            Assert.Equal(id, await Water.EditReportScheme(scheme));
            scheme = Assert.Single(await Water.GetRecordSchemes(null, "出厂水J69"));
            // Both the renamed scheme and its indicator's new limit come back, so an edit rewrites
            // the indicator details as well as the scheme row.
            Assert.Equal(("出厂水周检", 2f), (scheme.SchemeName, Assert.Single(scheme.IndicatorDetails).HigherValue.Value));

            // The second row has 是否删除 = 1, so GetWaterStandard must skip it for the Single below
            // to hold.
            await fixture.Sql("INSERT INTO [水质标准表] ([标准名称], [指标名称], [高限], [是否删除], [录入时间]) VALUES ('GB 5749-2022', '浊度', 1, 0, GETDATE()), ('旧标准', '色度', 15, 1, GETDATE())");
            var standard = Assert.Single(await Water.GetWaterStandard());
            Assert.Equal(("GB 5749-2022", 1f), (standard.StandardName, standard.HigherValue.Value));
        }

        [Fact]
        public async Task J70_SchemeTemplateParametersAreSavedAndListedWithTheTemplate()
        {
            // The template row is inserted directly and its identity is kept, because the
            // parameter below must point at it.
            var templateId = await fixture.Get<IDapperService>().ExecuteScalarAsync<int>(@"INSERT INTO [水质报告模板表] ([模板名称], [预览路径], [模板路径], [模板类型], [是否删除], [录入时间])
                VALUES ('出厂水报告J70', '', 'CityInterface/OfficeTemplate/a.docx', '1', 0, GETDATE()); SELECT SCOPE_IDENTITY()");
            // The scheme ID 70 is used only as a key. No scheme with that ID is created.
            await Water.EditchemeTemplateParam(new ReportSettingModel
            {
                data = new List<ReportSettings> { new ReportSettings { TemplateID = templateId, SchemeID = 70, Name = "$CompanyName", VariableName = "$CompanyName", AssignmentType = "方案录入", Value = "一水厂" } },
            });
            var setting = Assert.Single(await Water.GetSchemeTemplateParam(70));
            Assert.Equal((templateId, "$CompanyName", "一水厂"), (setting.TemplateID, setting.Name, setting.Value));

            // Other tests also insert templates, so the list is filtered to this template by ID.
            var template = (await Water.GetReportTemplates(null, 70)).Single(t => t.ID == templateId);
            Assert.True(template.IsCurrentSchem);
            var param = Assert.Single(template.Params);
            // The stored Value comes back as the parameter's DefaultValue.
            Assert.Equal(("$CompanyName", "一水厂"), (param.VariableName, param.DefaultValue));
            Assert.False((await Water.GetReportTemplates(null, 71)).Single(t => t.ID == templateId).IsCurrentSchem);
        }

        [Fact]
        public async Task J71_SampleRecordIsJudgedListedAndDeleted()
        {
            var scheme = await AddScheme("出厂水J71", "J71");
            var point = await AddPoint("一水厂出水口J71", "出厂水", "是");
            // With the limit ≤ 1, 0.5 is judged a pass (TestedResult 1) and 1.5 a fail
            // (TestedResult 0), as the asserts below check.
            var good = await AddRecord(scheme, point, "S-071", 0.5f);
            var bad = await AddRecord(scheme, point, "S-072", 1.5f);

            var page = await Water.GetSampleRecord(new Q_Record { schemeID = scheme.ID, pageIndex = 1, pageSize = 10 });
            Assert.Equal(2, page.TotalCount);
            var byCode = page.list.ToDictionary(t => t.record.RecordSampleCode);
            // The listed record also carries the point's name and the scheme's name, so the
            // listing joins the point and scheme tables.
            Assert.Equal((1, 1, "一水厂出水口J71", "出厂水J71"), (byCode["S-071"].record.TestedResult.Value, byCode["S-071"].record.IsTested, byCode["S-071"].record.SampleName, byCode["S-071"].record.SchemeName));
            Assert.Equal(0, byCode["S-072"].record.TestedResult);
            var detail = Assert.Single(byCode["S-072"].details);
            Assert.Equal((1.5f, 0), (detail.TestedValue.Value, detail.TestedConclusion.Value));
            // The point is put under a site, and user 71 is then given a role in a group of the
            // same name.
            await fixture.Sql("UPDATE [水质采样点台账表] SET [所属站点] = '一水厂J71' WHERE [ID] = @point", new { point });
            await fixture.Sql("INSERT INTO [FLOW_GROUPS] ([名称]) VALUES ('一水厂J71'); INSERT INTO [FLOW_USER_ROLE] ([用户ID], [机构ID]) VALUES (71, SCOPE_IDENTITY())");
            // With userAccess on, records are still found for a user whose group name matches the
            // point's 所属站点, so both records stay visible.
            Assert.Equal(2, (await Water.GetSampleRecord(new Q_Record { schemeID = scheme.ID, pageIndex = 1, pageSize = 10, userAccess = true, userID = 71 })).TotalCount);

            await Water.DelSampleRecord(bad.ID);
            page = await Water.GetSampleRecord(new Q_Record { schemeID = scheme.ID, pageIndex = 1, pageSize = 10 });
            Assert.Equal(good.ID, Assert.Single(page.list).record.ID);
            Assert.Equal(1, await fixture.Get<IDapperService>().ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [水质采样化验结果表] WHERE [是否删除] = 1 AND [采样编码] = @code", new { code = bad.RecoreCode }));

            // A limit or standard indicator left without a tested value does not stop the record being saved.
            Water.EditSampleRecord(new TestTaskInfo
            {
                record = new WaterSampleRecord { RecordSampleCode = "S-073", SchemeID = scheme.ID, PointID = point, SampleTime = new DateTime(2024, 5, 8) },
                details = new List<StandardIndicators>
                {
                    new StandardIndicators { IndicatorID = scheme.IndicatorDetails.Single().ID, IndicatorName = "浊度", ValueType = "限值指标", HigherValue = 1, HighSign = "<=" },
                    new StandardIndicators { IndicatorName = "臭和味", ValueType = "标准值指标", StandardValue = "无异臭、异味" },
                },
            });
            // The total is 2: the remaining good record and S-073, saved although neither of its
            // indicators has a tested value.
            Assert.Equal(2, (await Water.GetSampleRecord(new Q_Record { schemeID = scheme.ID, pageIndex = 1, pageSize = 10 })).TotalCount);
        }

        [Fact]
        public async Task J72_WaterQualityStatisticsCountResultsOfPointsAndDevices()
        {
            // GetWaterSimblyResult reads this report table for the given month and sampling type.
            await fixture.Sql("INSERT INTO [监控_原水_水质化验报告表] ([采样类型], [检测月份], [检测结果], [是否删除], [录入时间]) VALUES ('监测点', '2024-05', '合格', 0, GETDATE())");
            Assert.Equal("合格", await Water.GetWaterSimblyResult("2024-05", "监测点"));
            await fixture.Sql("INSERT INTO [监控_原水_水质化验报告表] ([采样类型], [检测月份], [检测结果], [是否删除], [录入时间]) VALUES ('监测点', '2024-05', '不合格', 0, GETDATE())");
            // After a 不合格 row is added for the same month and type, the overall result turns to
            // 不合格. One failing report is enough to change it.
            Assert.Equal("不合格", await Water.GetWaterSimblyResult("2024-05", "监测点"));

            var scheme = await AddScheme("出厂水J72", "J72");
            // The point type J72出厂水 is the key GetSampleResultStatic filters on below, and it is
            // unique to this test.
            var point = await AddPoint("二水厂J72", "J72出厂水", "是");
            await AddRecord(scheme, point, "S-721", 0.5f, 6);
            await AddRecord(scheme, point, "S-722", 1.5f, 7);
            await AddRecord(scheme, point, "S-723", 0.4f, 8);
            // Only S-721 (0.5, pass) and S-722 (1.5, fail) are marked audited. S-723 (0.4) is
            // tested but not audited.
            await fixture.Sql("UPDATE [水质采样记录表] SET [是否审核] = 1 WHERE [采样样品编码] IN ('S-721', 'S-722')");
            var statics = await Water.GetSampleResultStatic("J72出厂水", null, null, null, 1, 10, false, 0);
            var business = Assert.Single(statics.BussinessStatics);
            // The business group name comes from the BussinessType that AddRecord sets. All three
            // records count in TotalCount, and GoodCount is 2 because 0.5 and 0.4 are within ≤ 1.
            Assert.Equal(("出厂水", 3, 2), (business.Name, business.TotalCount, business.GoodCount));
            // TestCount 2 matches the two audited records, and TestNoCheckCount 1 matches S-723,
            // tested but not audited.
            Assert.Equal((2, 1, 3), (statics.TestCount, statics.TestNoCheckCount, statics.UploadNoCheckCount));
            // Only the two audited records are listed. S-722 (result 0, later sample day) comes
            // before S-721 (result 1).
            Assert.Equal(new int?[] { 0, 1 }, statics.Records.list.Select(r => r.Result));

            // AddDeviceType creates the device ledger and realtime tables for the type, with one
            // column per sensor and one row per device code.
            await fixture.AddDeviceType("水质监测J72", new[] { "浊度" }, new[] { "SZ01", "SZ02" });
            await fixture.Sql("ALTER TABLE [设备_台账_水质监测J72] ADD [类型] nvarchar(50)");
            await fixture.Sql("UPDATE [设备_台账_水质监测J72] SET [类型] = CASE [编码] WHEN 'SZ01' THEN '出厂水' ELSE '管网水' END");
            await fixture.Sql(@"INSERT INTO [数据_实时_水质监测J72] ([设备编码], [更新时间], [是否报警], [浊度]) VALUES
                ('SZ01', '2024-05-08 10:00', 1, 1.2), ('SZ01', '2024-05-08 11:00', 0, 0.3), ('SZ02', '2024-05-08 11:00', 1, 1.4)");
            // SZ01's later row has no alarm, so it passes even though its earlier row alarmed.
            // SZ02's only row alarms. That gives 1 of 2 passing, a PassRate of 50, and per-type
            // rates of 100 for 出厂水 and 0 for 管网水.
            var monitor = await Water.GetWaterTestStaic("监测点", "水质监测J72", false, 0);
            Assert.Equal((2, 50.0), (monitor.MonitorCount, monitor.PassRate));
            Assert.Equal(new Dictionary<string, double?> { ["出厂水"] = 100, ["管网水"] = 0 }, monitor.TypePassRate);

            // A later failing record that was deleted counts nowhere; a template with two parameters multiplies no result.
            await Water.DelSampleRecord((await AddRecord(scheme, point, "S-724", 1.5f, 9)).ID);
            // The failing S-724 is deleted right after it is written, so the point's most recent
            // remaining record, S-723 at 0.4, still gives the point type a pass rate of 100.
            Assert.Equal(100, (await Water.GetWaterTestStaic("采样点", null, false, 0)).TypePassRate["J72出厂水"]);
            // Assign stores one parameter. The next statement copies that row as a second
            // parameter ($Date) for the same template and scheme. The page below must still list
            // each item once, with no duplicates from joining the two parameters.
            await Assign(scheme, "J72.docx", "1", "二水厂");
            await fixture.Sql("INSERT INTO [水质化验报告参数配置] ([模板ID], [方案ID], [参数名], [是否删除], [录入时间]) SELECT [模板ID], [方案ID], '$Date', 0, GETDATE() FROM [水质化验报告参数配置] WHERE [方案ID] = @id", new { id = scheme.ID });
            // waterType admits the device type 出厂水, which keeps SZ01 and drops SZ02 (管网水), and the
            // point type J72出厂水. query "J72" narrows by name. That leaves one device row and one
            // sampling point row, so TotalCount is 2.
            var page = await Water.GetWaterTestPageList(new WaterStaticQuery { deviceType = "水质监测J72", sensors = "浊度", query = "J72", waterType = "出厂水,J72出厂水", pageIndex = 1, pageSize = 10 });
            Assert.Equal(2, page.TotalCount);
            // SZ01 is reported with its latest reading, 0.3, and a result of 1.
            Assert.Equal(("0.3", 1), page.list.Where(d => d.deviceCode == "SZ01").Select(d => (d.sensors, d.result.Value)).Single());
            var sampled = page.list.Single(d => d.type == "采样点");
            // The sampling point row carries the point's name and, in deviceCode, the code of its
            // latest remaining record, S-723.
            Assert.Equal(("二水厂J72", "S-723", "1,1", 1), (sampled.name, sampled.deviceCode, sampled.sensors, sampled.result.Value));

            // A point with no evaluation flag and a record with no business type are counted, not a crash.
            var unflagged = await AddPoint("四水厂J72", "J72末梢水", null);
            await AddRecord(scheme, unflagged, "S-725", 0.5f);
            // S-725 is audited and has an attachment. S-726 is inserted directly as untested, with
            // an attachment and no business type.
            await fixture.Sql(@"UPDATE [水质采样记录表] SET [是否审核] = 1, [附件路径] = 'a.pdf' WHERE [采样样品编码] = 'S-725';
                INSERT INTO [水质采样记录表] ([采样样品编码], [采样点ID], [采样方案ID], [采样时间], [是否已化验], [附件路径], [是否删除], [录入时间]) VALUES ('S-726', @unflagged, @id, '2024-05-09', 0, 'b.pdf', 0, GETDATE())", new { unflagged, id = scheme.ID });
            statics = await Water.GetSampleResultStatic("J72末梢水", null, null, null, 1, 10, false, 0);
            // Each of the two upload counts is 1 for this point type, which is unique to these
            // records.
            Assert.Equal((1, 1), (statics.UploadNoRemarkCount, statics.NoRemarkUploadCount));
            // Sampling points of null and of blank type both count under "-".
            await AddPoint("无类型J72", null, "是");
            await AddPoint("空类型J72", "", "是");
            // Neither typeless point has a record, so the shared "-" bucket exists with a null
            // rate rather than 0.
            Assert.Null((await Water.GetWaterTestStaic("采样点", null, false, 0)).TypePassRate["-"]);
        }

        /// <summary>A report template at path (under the file root), assigned to the scheme with its company name.</summary>
        private async Task Assign(RecordScheme scheme, string path, string type, string company)
        {
            // The template's name and path are both the given relative path. The type argument
            // selects the report layout, as J73 shows with types "1" and "2".
            var id = await fixture.Get<IDapperService>().ExecuteScalarAsync<int>(@"INSERT INTO [水质报告模板表] ([模板名称], [预览路径], [模板路径], [模板类型], [是否删除], [录入时间])
                VALUES (@path, '', @path, @type, 0, GETDATE()); SELECT SCOPE_IDENTITY()", new { path, type });
            // The $CompanyName value becomes the folder and file name prefix of the written
            // report, as J73's expected PDF path shows.
            await fixture.Sql(@"INSERT INTO [水质化验报告参数配置] ([模板ID], [方案ID], [参数名], [值], [变量名], [赋值类型], [是否删除], [录入时间])
                VALUES (@id, @scheme, '$CompanyName', @company, '$CompanyName', '方案录入', 0, GETDATE())", new { id, scheme = scheme.ID, company });
        }

        /// <summary>The cells of a row of a table of the Word file a report job wrote.</summary>
        private string[] Cells(string report, int table, int row)
        {
            // Report calls return a path relative to this output folder, so the same root is
            // joined here and in J73's PDF check.
            var bytes = File.ReadAllBytes(Path.Combine(fixture.Folder, "files", "BufFile", "OutFiles", "UpLoadFiles", report));
            // The zip's end record (22 bytes, no comment) closes the file: no spare bytes follow it.
            Assert.Equal(new byte[] { 0x50, 0x4B, 5, 6 }, bytes[^22..^18]);
            // Table and row are zero-based indexes into the document's tables, and each cell is
            // returned as its plain text.
            return new XWPFDocument(new MemoryStream(bytes)).Tables[table].GetRow(row).GetTableCells().Select(c => c.GetText()).ToArray();
        }

        [Fact]
        public async Task J73_ReportsAreWrittenFromTheTemplatesWithTheResults()
        {
            // The templates the program ships, from the build output into this fixture's file root.
            var shipped = Path.Combine(AppContext.BaseDirectory, "files");
            // Templates are copied with their relative folders kept, so a path such as
            // CityInterface/OfficeTemplate/… given to Assign resolves under the fixture's own file
            // root.
            foreach (var file in Directory.GetFiles(shipped, "*.docx", SearchOption.AllDirectories))
            {
                var target = Path.Combine(fixture.Folder, "files", Path.GetRelativePath(shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            // Scheme one uses template type "1" and scheme two type "2", so the two layouts put
            // the results table at different indexes (0 and 1).
            var one = await AddScheme("出厂水J73", "J73一");
            var two = await AddScheme("管网水J73", "J73二");
            await Assign(one, "CityInterface/OfficeTemplate/水质化验报告模板.docx", "1", "一水厂");
            await Assign(two, "CityInterface/OfficeTemplate/水质化验报告模板_附件.docx", "2", "二水厂");
            var plant = await AddPoint("三水厂J73", "出厂水", "是");
            var source = await AddPoint("水源J73", "水源水", "否");
            var a = await AddRecord(one, plant, "S-731", 0.5f);
            var b = await AddRecord(two, plant, "S-732", 1.5f);
            var c = await AddRecord(one, source, "S-733", 0.8f);
            await fixture.Sql("CREATE TABLE [台账_检测方法] ([ID] int IDENTITY(1,1) PRIMARY KEY, [检测项目] nvarchar(100), [方法标准] nvarchar(200), [仪器设备] nvarchar(200), [是否删除] int)");
            await fixture.Sql("INSERT INTO [台账_检测方法] ([检测项目], [方法标准], [仪器设备], [是否删除]) VALUES ('浊度', 'GB/T 5750.4', '浊度仪', 0)");
            await fixture.Sql("INSERT INTO [工单台账模型配置表] ([台账名称], [台账表名]) VALUES ('检测方法', '台账_检测方法')");

            // The second argument true asks for a PDF. The Word file is written next to it under
            // the same name, which is why Cells opens the path with its extension changed.
            var pdf = await Water.GreateWaterTestedReport(a.ID, true);
            // The path is the company folder, then export, then the company name, the current year
            // and month, and the sample code.
            Assert.Equal($"一水厂/export/一水厂{DateTime.Now.Year}年{DateTime.Now.Month}月水质化验报告S-731.pdf", pdf);
            // Row 1 of table 0 holds the index, the indicator with its unit, the scheme's remark
            // for the limit, the tested value and the verdict. Row 0 is taken to be the header.
            Assert.Equal(new[] { "1", "浊度(NTU)", "≤1", "0.5", "合格" }, Cells(Path.ChangeExtension(pdf, "docx"), 0, 1));
            using (var document = PdfDocument.Open(Path.Combine(fixture.Folder, "files", "BufFile", "OutFiles", "UpLoadFiles", pdf)))
            {
                Assert.Contains("0.5", string.Concat(document.GetPages().Select(p => p.Text)));
            }
            // Record b failed (1.5 > 1), so its verdict cell reads 不合格. With false, the call
            // returns the Word file's path directly.
            Assert.Equal(new[] { "1", "浊度(NTU)", "≤1", "1.5", "不合格" }, Cells(await Water.GreateWaterTesteFormat(b.ID, false), 1, 1));
            var appendix = await Water.GreateWaterAppx(b.ID, false, "检测方法");
            // In the appendix, table 2 lists the ledger's method standard and instrument for each
            // indicator, and table 0 starts with the sample code.
            Assert.Equal(new[] { "浊度", "GB/T 5750.4", "浊度仪" }, Cells(appendix, 2, 1));
            Assert.Equal(new[] { "样品编号", "S-732" }, Cells(appendix, 0, 0));
            // A point that is not evaluated is reported on the fixed template, without the verdict column.
            var report = await Water.GreateWaterReport(c.ID, false);
            // Only four cells appear here: the value 0.8 is shown without a verdict.
            Assert.Equal(new[] { "1", "浊度(NTU)", "≤1", "0.8" }, Cells(report, 1, 1));
            Assert.Equal(new[] { "采样点", "水源J73" }, Cells(report, 0, 1));
            // A result with no symbol shows its value, in each layout.
            await fixture.Sql("UPDATE [水质采样化验结果表] SET [化验结果] = NULL WHERE [采样编码] IN (@b, @c)", new { b = b.RecoreCode, c = c.RecoreCode });
            // Index 3 is the tested value cell in every layout checked here.
            Assert.Equal("1.5", Cells(await Water.GreateWaterTesteFormat(b.ID, false), 1, 1)[3]);
            Assert.Equal("0.8", Cells(await Water.GreateWaterTesteFormat(c.ID, false), 1, 1)[3]);
            Assert.Equal("1.5", Cells(await Water.GreateWaterAppx(b.ID, false, "检测方法"), 1, 1)[3]);
            Assert.Equal("0.8", Cells(await Water.GreateWaterReport(c.ID, false), 1, 1)[3]);
        }

        [Fact]
        public async Task J74_WaterLossIsIntakeLessSupplyLessReservoirGain()
        {
            // SC00000002 is the single plant device. Its ledger columns 总液位 (5) and 总体积 (2000)
            // turn a level change into a volume.
            await fixture.AddDeviceType("水厂", new[] { "清水池液位", "取水流量", "供水流量" }, new[] { "SC00000002" });
            await fixture.Sql("ALTER TABLE [设备_台账_水厂] ADD [总液位] float, [总体积] float");
            await fixture.Sql("UPDATE [设备_台账_水厂] SET [总液位] = 5, [总体积] = 2000");
            // The business indicator config tells the service which sensor is the level, which is
            // intake and which is supply.
            await fixture.Sql(@"INSERT INTO [配置_设备指标配置表] ([设备类型], [业务指标], [指标名称]) VALUES
                ('水厂', '液位指标', '清水池液位'), ('水厂', '取水指标', '取水流量'), ('水厂', '供水指标', '供水流量')");
            // Only the daily rows inside the queried range count for the month query: intake 1000
            // + 1200, supply 900 + 1000, level 2.0 to 2.5. The earlier daily rows form the
            // comparison period. The hourly row is used only by the day query later in this test.
            await fixture.Sql(@"INSERT INTO [数据_统计_水厂] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值]) VALUES
                ('SC00000002', '取水流量', '日', '2024-05-02', 'Sub', 1000), ('SC00000002', '取水流量', '日', '2024-05-03', 'Sub', 1200),
                ('SC00000002', '供水流量', '日', '2024-05-02', 'Sub', 900), ('SC00000002', '供水流量', '日', '2024-05-03', 'Sub', 1000),
                ('SC00000002', '清水池液位', '日', '2024-05-02', 'Sub', 2.0), ('SC00000002', '清水池液位', '日', '2024-05-03', 'Sub', 2.5),
                ('SC00000002', '取水流量', '日', '2024-04-25', 'Sub', 2000), ('SC00000002', '供水流量', '日', '2024-04-25', 'Sub', 1900),
                ('SC00000002', '清水池液位', '日', '2024-04-25', 'Sub', 0.1), ('SC00000002', '清水池液位', '日', '2024-04-26', 'Sub', 0.2),
                ('SC00000002', '取水流量', '小时', '2024-05-02 01', 'Sub', 50)");
            var loss = await fixture.Get<IWaterWorksService>().GetWaterLossStatic(new Q_WaterWorks
            {
                waterWorksType = "水厂", code = "SC00000002", dateType = "month", dateFrom = new DateTime(2024, 5, 1), dateTo = new DateTime(2024, 5, 8),
            });
            // Reservoir change = (2.5 − 2.0) / 5 × 2000 = 200, so the month totals are intake
            // 2200, supply 1900 and change 200.
            Assert.Equal((2200.0, 1900.0, 200.0), (loss.totalWaterIntak.Value, loss.totalWaterSupply.Value, loss.reservoirChange.Value));
            // Loss = 2200 − 1900 − 200 = 100, and the rate 100 / 2200 ≈ 0.045 is expected rounded
            // to 0.05.
            Assert.Equal((100.0, 0.05), (loss.totalLoss.Value, loss.lossRate.Value));
            // Intake rose from 2000 to 2200, giving (2200 − 2000) / 2000 = 0.1. Supply stayed at
            // 1900, giving 0.
            Assert.Equal((0.1, 0.0), (loss.intakYOY.Value, loss.supplyYOY.Value));
            // The earlier loss is 2000 − 1900 − (0.2 − 0.1) / 5 × 2000 = 60, so the loss rose by (100 − 60) / 60.
            Assert.Equal(0.67, loss.lossYOY.Value);
            Assert.Equal(("取水流量", 2200.0, "MPa"), (loss.waterIntakingList.Single().name, loss.waterIntakingList.Single().details[0].value.Value, loss.waterIntakingList.Single().details[0].unit));
            // One curve point per in-range daily row. The earlier days and the hourly row add no
            // points.
            Assert.Equal(new[] { "2024-05-02", "2024-05-03" }, loss.curveDatas.Select(c => c.time).OrderBy(t => t));
            // An hour with intake and no supply has no loss.
            loss = await fixture.Get<IWaterWorksService>().GetWaterLossStatic(new Q_WaterWorks
            {
                waterWorksType = "水厂", code = "SC00000002", dateType = "day", dateFrom = new DateTime(2024, 5, 2), dateTo = new DateTime(2024, 5, 2, 23, 0, 0),
            });
            // The day query reads the hourly row, which has 50 of intake and no supply, so loss
            // and loss rate stay null instead of being computed from a missing supply.
            Assert.Equal((50.0, null, null), (loss.totalWaterIntak.Value, loss.totalLoss, loss.lossRate));
            // Separate intake and supply types: the supply type without data keeps the plant's reservoir and the intake list.
            await fixture.AddDeviceType("取水J74", new[] { "取水量", "累计流量" }, new[] { "QS01", "QS02" }, "水厂");
            await fixture.AddDeviceType("供水J74", new[] { "供水量" }, new string[0], "水厂");
            // Only QS01 gets data at first, so the intake list holds it alone.
            await fixture.Sql(@"UPDATE [设备_台账_取水J74] SET [父设备编码] = 'SC00000002';
                INSERT INTO [配置_设备指标配置表] ([设备类型], [业务指标], [指标名称]) VALUES ('取水J74', '取水指标', '取水量,累计流量'), ('供水J74', '供水指标', '供水量');
                INSERT INTO [数据_统计_取水J74] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值]) VALUES ('QS01', '取水量', '日', '2024-05-02', 'Sub', 100)");
            var split = new Q_WaterWorks { waterWorksType = "水厂", code = "SC00000002", dateType = "month", dateFrom = new DateTime(2024, 5, 1), dateTo = new DateTime(2024, 5, 8), waterIntakingType = "取水J74", waterSupplyType = "供水J74" };
            loss = await fixture.Get<IWaterWorksService>().GetWaterLossStatic(split);
            // The reservoir still comes from the plant (the 200 found earlier), even though intake
            // and supply now come from their own types.
            Assert.Equal((200.0, "QS01", "供水量"), (loss.reservoirList.Single().retain.Value, loss.waterIntakingList.Single().code, loss.waterSupplyList.Single().name));
            // An intake device whose only figure is not named as intake has a share of 0.
            await fixture.Sql("INSERT INTO [数据_统计_取水J74] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值]) VALUES ('QS02', '累计流量', '日', '2024-05-02', 'Sub', 30)");
            loss = await fixture.Get<IWaterWorksService>().GetWaterLossStatic(split);
            // QS01 holds the whole intake share of 1, and QS02 gets 0 although it now has a row of
            // 30.
            Assert.Equal(new double?[] { 1, 0 }, loss.waterIntakingList.OrderBy(d => d.code).Select(d => d.rate));
        }

        [Fact]
        public async Task J75_NightMinimumFlowComparesWithThePreviousWindow()
        {
            // A single DMA01 device with one sensor. All figures below come from its statistics
            // table.
            await fixture.AddDeviceType("DMA分区", new[] { "瞬时流量" }, new[] { "DMA01" });
            await fixture.Sql(@"INSERT INTO [数据_统计_DMA分区] ([设备编码], [指标名称], [统计周期], [统计时间], [统计类型], [统计值]) VALUES
                ('DMA01', '瞬时流量', '小时', '2024-05-10 02', 'Min', 8), ('DMA01', '瞬时流量', '小时', '2024-05-11 02', 'Min', 6),
                ('DMA01', '瞬时流量', '小时', '2024-05-10 02', 'Avg', 10), ('DMA01', '瞬时流量', '日', '2024-05-10', 'Min', 1),
                ('DMA01', '瞬时流量', '小时', '2024-05-03 02', 'Min', 10), ('DMA01', '瞬时流量', '小时', '2024-05-03 02', 'Avg', 20)");
            var min = await fixture.Get<IBIService>().GetNigitMinDatas("DMA分区", "瞬时流量", new DateTime(2024, 5, 8), new DateTime(2024, 5, 15), 0, false);
            // The two hourly night minima 8 and 6 average to 7, and the daily Min of 1 has no
            // effect. The earlier week's minimum of 10 gives (7 − 10) / 10 = −0.3. kl is 7 divided
            // by the in-range hourly average of 10, which is 0.7.
            Assert.Equal((7.0, -0.3, 0.7), (min.minValue.Value, min.minRate.Value, min.kl));
            // kl went from 10/20 = 0.5 to 0.7.
            Assert.Equal(0.4, min.klRate.Value);
        }

        [Fact]
        public async Task ServiceAddsTheColumnsItNeedsWhenItIsBuilt()
        {
            // T-SQL's DROP COLUMN is no job's, so the stand-in lacks it: the test drops them in the SQLite file itself.
            using (var sqlite = new SqliteConnection($"Data Source={fixture.Folder}/PandaWorkflow.db"))
            {
                sqlite.Open();
                sqlite.Execute("ALTER TABLE [水质采样记录表] DROP COLUMN [附件路径]; ALTER TABLE [水质报告模板表] DROP COLUMN [模板类型]");
            }
            await fixture.Sql("INSERT INTO [水质报告模板表] ([模板名称], [预览路径], [是否删除], [录入时间]) VALUES ('jallabex报告', '', 0, GETDATE())");
            using (var scope = fixture.Provider.CreateScope())
            {
                // Resolving the service in a fresh scope is what starts the column work. The
                // instance itself is not used.
                scope.ServiceProvider.GetRequiredService<IWaterQualityService>();
                var dapper = fixture.Get<IDapperService>();
                var sql = "SELECT [模板类型] FROM [水质报告模板表] WHERE [模板名称] = 'jallabex报告'";
                // The loop waits up to 50 × 100 ms for both columns and the backfilled template
                // type, so the work does not have to finish during resolution.
                for (int i = 0; i < 50 && !(await dapper.ExistColumn("水质采样记录表", "附件路径") && await dapper.ExistColumn("水质报告模板表", "模板类型")
                    && await dapper.ExecuteScalarAsync<string>(sql) != null); i++)
                {
                    await Task.Delay(100);
                }
                Assert.True(await dapper.ExistColumn("水质采样记录表", "附件路径"));
                // The row inserted without a type is filled in with "2".
                Assert.Equal("2", await dapper.ExecuteScalarAsync<string>(sql));
            }
        }

        [Fact]
        public async Task Guards_DuplicateNamesAndCodesAndUnknownRecordsAreRefused()
        {
            var scheme = await AddScheme("出厂水Guard", "Guard");
            // The name is checked against every scheme, not only within a scope: this scheme has
            // no UseScope and is still refused for reusing the name.
            var error = await Assert.ThrowsAsync<Exception>(() => Water.EditReportScheme(new RecordScheme { SchemeName = "出厂水Guard", IndicatorDetails = new List<StandardIndicators>() }));
            Assert.Equal("方案名称不能重复!", error.Message);
            var point = await AddPoint("Guard点", "出厂水", "是");
            await AddRecord(scheme, point, "S-G01", 0.5f);
            // A new record that reuses an existing sample code is refused before anything is
            // saved, and the exception is thrown synchronously.
            error = Assert.Throws<Exception>(() => Water.EditSampleRecord(new TestTaskInfo { record = new WaterSampleRecord { RecordSampleCode = "S-G01", SchemeID = scheme.ID, PointID = point } }));
            Assert.Equal("样品编号重复!", error.Message);
            // ID 9999 is assumed not to exist in the shared database, so the delete must fail with
            // this message.
            error = await Assert.ThrowsAsync<Exception>(() => Water.DelSampleRecord(9999));
            Assert.Equal("该记录不存在！", error.Message);
        }
    }
}
