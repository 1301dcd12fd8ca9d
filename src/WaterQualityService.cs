/*
 * Serves water-quality sampling. It keeps sampling schemes and their indicator rows, stores sample
 * records with per-indicator results and pass/fail conclusions, builds statistics and paged lists,
 * and renders Word and PDF reports. SqlSugar (_db) runs the typed queries and the transactions,
 * while Dapper (_dapper) runs hand-built SQL for column checks, authority lookups and union
 * statistics. EditSampleRecord stores conclusions computed by EditRecordDetails, and the report
 * methods print those stored values. Each report method loads one record, diverts to
 * GreateAttReport when the record has an attachment, takes the scheme's linked template from
 * GetReportTemplates, fills placeholders and a table, then writes a .docx and converts it to PDF.
 */
using NPOI.XWPF.UserModel;
using Panda.Common;
using Panda.ConfCenter;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Every public member reads or writes through the two data clients held below. The report
    /// methods also create, overwrite and delete files under ConfigPath.Root.
    /// </summary>
    public class WaterQualityService : IWaterQualityService, IScopedAutoDIable
    {
        /// <summary>
        /// Runs raw SQL strings: column probes and ALTER statements, authority queries, union
        /// statistics and the appendix lookup. Where the SQL needs parameters, they are passed as
        /// anonymous objects.
        /// </summary>
        private readonly IDapperService _dapper;
        /// <summary>
        /// Used only to resolve the device type configuration, which names the account table and
        /// the real-time table that the monitoring-point SQL reads from.
        /// </summary>
        private readonly IBusinessService _businessService;
        /// <summary>
        /// Used only for the duplicate-name check when a scheme is added. Every other scheme read
        /// and write goes through _db.
        /// </summary>
        private readonly ISqlSugarRepository<RecordScheme> _schemeReposiroty;
        /// <summary>
        /// SqlSugar client for typed queries and writes. Its Ado property supplies the BeginTran,
        /// CommitTran and RollbackTran calls used by EditReportScheme and DelSampleRecord.
        /// </summary>
        private readonly ISqlSugarClient _db;
        /// <summary>
        /// Stores the injected clients, then starts column additions on three tables. This gives
        /// the tables the attachment path, evaluation flag, station and template type columns that
        /// later queries and reports select.
        /// </summary>
        public WaterQualityService(IBusinessService businessService, IDapperService dapperService, ISqlSugarRepository<RecordScheme> schemeReposiroty, ISqlSugarClient db)
        {
            this._businessService = businessService;
            this._dapper = dapperService;
            this._schemeReposiroty = schemeReposiroty;
            this._db = db;
            //追加数据库字段
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // AlterRecordTable returns a Task that is not awaited, so the constructor does not
            // wait for the probe or the ALTER statements to finish.
            dic.Add("附件路径", "varchar(500)");
            AlterRecordTable("水质采样记录表", dic);
            // Each table gets its own new dictionary, because AlterRecordTable looks up every
            // reported missing name in the dictionary passed with that call.
            dic = new Dictionary<string, string>();
            dic.Add("是否评价", "varchar(255)");
            dic.Add("所属站点", "varchar(50)");
            // The sampling point account table gets two columns. GetWaterTestPageList selects the
            // evaluation flag, and the report methods read it as IsRemark.
            AlterRecordTable("水质采样点台账表", dic);
            dic = new Dictionary<string, string>();
            dic.Add("模板类型", "varchar(50)");
            // When this column is first added to the template table, AlterRecordTable also fills
            // it for the existing templates.
            AlterRecordTable("水质报告模板表", dic);
        }

        /// <summary>
        /// 添加/编辑水质采样方案
        /// </summary>
        /// <param name="schme"></param>
        /// <returns></returns>
        public async Task<string> EditReportScheme(RecordScheme scheme)
        {
            // A blank scheme name is rejected before anything is written or any schema check runs.
            if (string.IsNullOrWhiteSpace(scheme.SchemeName))
            {
                throw new Exception("方案名称不能为空!");
            }
            var id = 0;
            bool isAdd = false;
            // An empty SchemeCode marks a new scheme. It gets a GUID string as its code, and isAdd
            // switches the write path below. A scheme that arrives with a code is treated as an
            // edit and is updated by its ID.
            if (string.IsNullOrWhiteSpace(scheme.SchemeCode))
            {
                scheme.SchemeCode = Guid.NewGuid().ToString();
                isAdd = true;
            }
            if (isAdd)
            {
                // Name uniqueness is checked only on add, and only against schemes not marked
                // deleted. Edits skip this check.
                if (_schemeReposiroty.IsAny(x => x.SchemeName == scheme.SchemeName && !x.IsDel))
                {
                    throw new Exception("方案名称不能重复!");
                }
            }
            // Adds the scheme code and scope columns to the scheme configuration table if they are
            // missing, before any insert or update writes them.
            await AlterTable();
            // Every indicator row gets the current time and the scheme's code. GetSampleRecord
            // later matches indicators to records through this SchemeCode.
            scheme.IndicatorDetails.ForEach(x =>
            {
                x.RecordTime = DateTime.Now;
                x.SchemeCode = scheme.SchemeCode;
            });

            try
            {
                //开始事务
                _db.Ado.BeginTran();
                if (!isAdd)
                {
                    // Edit path: the scheme row is updated by primary key. Indicators are then
                    // upserted on IndicatorName plus SchemeCode, so a name already in the scheme
                    // updates its row and a new name inserts one. Indicators missing from the
                    // submitted list stay in the table.
                    _db.Updateable(scheme).ExecuteCommand();
                    _db.Storageable(scheme.IndicatorDetails).WhereColumns(it => new { it.IndicatorName, it.SchemeCode }).ExecuteCommand();
                    // On edit, the returned value is the ID the caller sent in scheme.ID.
                    id = scheme.ID;
                }
                else
                {
                    // Add path: the scheme row's identity becomes the return value, then all
                    // indicator rows are inserted. Indicators link to the scheme by SchemeCode,
                    // not by this identity.
                    scheme.RecordTime = DateTime.Now;
                    id = await _db.Insertable(scheme).ExecuteReturnIdentityAsync();
                    _db.Insertable(scheme.IndicatorDetails).ExecuteCommand();
                }
                //提交事务
                _db.Ado.CommitTran();
            }
            catch (Exception ex)
            {
                //回滚事务
                _db.Ado.RollbackTran();
                // The rollback undoes both writes before the original exception is rethrown. The
                // name checks above fail before BeginTran, so they never reach this block.
                throw;
            }
            return id.ToString();
        }

        /// <summary>
        /// Makes sure the scheme configuration table has its code and scope columns. ExistColumns
        /// gets the comma list of wanted names and true, and its result is treated as a
        /// comma-separated list of names to add.
        /// </summary>
        private async Task AlterTable()
        {
            var missingColumns = await _dapper.ExistColumns("水质采样方案配置表", "方案编码,适用范围", true);
            string strSql = "";
            if (!string.IsNullOrWhiteSpace(missingColumns))
            {
                // Names other than the two known columns fall through the switch and are ignored.
                // Example: if both names come back, the text becomes 'alter table 水质采样方案配置表 add
                // 方案编码 varchar(50) , 适用范围 varchar(255)' once the trailing comma is trimmed.
                foreach (var p in missingColumns.Split(','))
                {
                    switch (p.Trim())
                    {
                        case "方案编码":
                            strSql += " 方案编码 varchar(50) ,"; break;
                        case "适用范围":
                            strSql += " 适用范围 varchar(255) ,"; break;
                    }
                }
            }
            // If nothing is missing, no SQL runs. Otherwise one ALTER adds all missing columns at
            // once. Unlike AlterRecordTable, a failure here is not caught and reaches
            // EditReportScheme.
            if (strSql != "")
            {
                strSql = "alter table 水质采样方案配置表 add " + strSql.TrimEnd(',');
                await _dapper.ExecuteAsync(strSql);
            }

        }

        /// <summary>
        /// Adds whichever of the given columns ExistColumns reports for tableName. Each column's
        /// SQL type comes from the fields dictionary. Failures of the ALTER batch are logged and
        /// swallowed, so callers carry on.
        /// </summary>
        private async Task AlterRecordTable(string tableName, Dictionary<string, string> fields)
        {
            // The dictionary keys are joined with ',' for the probe. The reply is split back with
            // empty entries removed, so an empty reply produces no statements.
            var missingColumns = await _dapper.ExistColumns(tableName, string.Join(',', fields.Keys.ToList()), true);
            List<string> sqls = new List<string>();
            foreach (var p in missingColumns.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                // Each reported name is looked up verbatim in fields, so the reply must spell a
                // name exactly as its key. Example: if 附件路径 is missing, this produces 'alter table
                // 水质采样记录表 add 附件路径 varchar(500)'.
                sqls.Add("alter table " + tableName + " add " + p + " " + fields[p]);
            }
            // Statements exist only when at least one column was missing. On later calls nothing
            // is reported, so neither the ALTER nor the template backfill runs again.
            if (sqls != null && sqls.Count() > 0)
            {
                string updateSqls = "";
                // When the template-type column is first added, existing templates are classified:
                // names containing "jallabex" become type 2 and all others type 1.
                if (tableName.Equals("水质报告模板表"))
                {
                    updateSqls = @"update 水质报告模板表 set 模板类型 = 1 where 模板名称 not like '%jallabex%';
                                   update 水质报告模板表 set 模板类型 = 2 where 模板名称 like '%jallabex%';";
                }
                // The backfill runs after the ALTER batch and only if that batch succeeded,
                // because an exception skips the rest of the try block.
                try
                {
                    // One statement per missing column, sent together as a single batch with
                    // newline-semicolon-newline between them.
                    await _dapper.ExecuteAsync(string.Join("\n;\n", sqls));
                    if (!string.IsNullOrEmpty(updateSqls))
                    {
                        await _dapper.ExecuteAsync(updateSqls);
                    }
                }
                catch (Exception ex)
                {
                    // Schema failures are written to the business log and not rethrown, so the
                    // service stays usable even if the column was not added.
                    LogHelper.AddBussinessLog("水质化验", false, "水质化验追加字段失败" + ex.Message, "");
                }
            }
        }

        /// <summary>
        /// 获取采样方案列表
        /// </summary>
        /// <param name="schemeName"></param>
        /// <returns></returns>
        public async Task<List<RecordScheme>> GetRecordSchemes(string schemeName, string UseScope)
        {
            // Returns schemes not marked deleted, newest RecordTime first, each with its
            // indicators that are not deleted, ordered by Index. The schemeName text is matched as
            // a substring of the SchemeCode column, and UseScope as a substring of the scope
            // column. WhereIF skips blank filters.
            var list = await _db.Queryable<RecordScheme>()
                                .Includes(x => x.IndicatorDetails.Where(y => !y.IsDel).OrderBy(y => y.Index).ToList())
                                .WhereIF(!string.IsNullOrWhiteSpace(schemeName), x => x.SchemeCode.Contains(schemeName))
                                .WhereIF(!string.IsNullOrWhiteSpace(UseScope), x => x.UseScope.Contains(UseScope))
                                .Where(x => !x.IsDel).OrderByDescending(x => x.RecordTime).ToListAsync();
            return list;
        }

        /// <summary>
        /// Returns every standard not marked deleted, with no filtering or ordering.
        /// </summary>
        public async Task<List<WaterStandard>> GetWaterStandard()
        {
            return await _db.Queryable<WaterStandard>()
                            .Where(x => !x.IsDel).ToListAsync();
        }

        /// <summary>
        /// 获取报告模板参数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="schName"></param>
        /// <returns></returns>
        public async Task<List<ReportTemplate>> GetReportTemplates(string name, int schemeId, string assignmentType = "方案录入")
        {
            // Left-joins every template not marked deleted to its settings rows for this scheme
            // and assignment type. A template with no such settings still yields one row, with
            // empty settings columns. DefaultValue is the scheme's setting value when it is
            // non-empty, otherwise the template's own default. The report methods pass an empty
            // assignment type, and Contains then accepts any non-null AssignmentType.
            var data = await _db.Queryable<ReportTemplate>()
                                .LeftJoin<ReportSettings>((a, b) => a.ID == b.TemplateID && b.SchemeID == schemeId && !b.IsDel && b.AssignmentType.Contains(assignmentType))
                                .Where(a => !a.IsDel)
                                .OrderByDescending((a, b) => new { a.ID })
                                .Select((a, b) => new ReportTemplateModel
                                {
                                    ID = b.ID,
                                    DefaultValue = SqlFunc.IsNullOrEmpty(b.Value) ? a.DefaultValue : b.Value,
                                    TemplateID = a.ID,
                                    TemplatePath = a.TemplatePath,
                                    Name = a.Name,
                                    PreviewPath = a.PreviewPath,
                                    AssignmentType = b.AssignmentType,
                                    Explain = b.Explain,
                                    Form = b.Form,
                                    ParamName = b.ParamName,
                                    VariableName = b.VariableName,
                                    SchemeId = b.SchemeID,
                                    TemplateType = a.TemplateType,
                                }).ToListAsync();
            // If there are no templates at all, an empty list is returned instead of null.
            if (!data.Any())
            {
                return new List<ReportTemplate>();
            }
            else
            {
                // Rows are regrouped per template. IsCurrentSchem is true when any joined row
                // belongs to schemeId. Example: template 7 with two settings rows for scheme 3
                // becomes one entry with two Params and IsCurrentSchem true. Template 8 with no
                // settings becomes one entry with a single Param holding only the template
                // default, and IsCurrentSchem false. The rows are ordered by ID descending and
                // GroupBy keeps first-seen order, so First(x => x.IsCurrentSchem) picks the
                // highest-ID linked template.
                return data.GroupBy(x => new { x.TemplateID, x.TemplatePath, x.Name, x.PreviewPath, x.TemplateType })
                        .Select(x => new ReportTemplate
                        {
                            ID = x.Key.TemplateID,
                            Name = x.Key.Name,
                            TemplatePath = x.Key.TemplatePath,
                            PreviewPath = x.Key.PreviewPath,
                            IsCurrentSchem = x.Any(y => y.SchemeId == schemeId),
                            TemplateType = x.Key.TemplateType,
                            Params = x.Select(y => new ReportTemplateParam
                            {
                                ID = y.ID,
                                TemplateID = x.Key.TemplateID,
                                AssignmentType = y.AssignmentType,
                                Form = y.Form,
                                DefaultValue = y.DefaultValue,
                                ParamName = y.ParamName,
                                VariableName = y.VariableName,
                                Explain = y.Explain,
                                SchemeId = y.SchemeId
                            }).ToList()
                        }).ToList();
            }

        }

        /// <summary>
        /// 获取方案参数
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<List<ReportSettings>> GetSchemeTemplateParam(int schemeId)
        {
            // Returns all settings rows of one scheme that are not marked deleted, across every
            // template and assignment type.
            return await _db.Queryable<ReportSettings>()
                            .Where(x => !x.IsDel).Where(x => x.SchemeID == schemeId).ToListAsync();
        }

        /// <summary>
        /// 设置方案参数
        /// </summary>
        /// <returns></returns>
        public async Task EditchemeTemplateParam(ReportSettingModel m)
        {
            // A null or empty row list is rejected before any query runs.
            if (m.data == null || m.data.Count == 0)
            {
                throw new Exception("参数条数不能为空");
            }
            // All rows must share one SchemeID and one TemplateID. Example: rows for schemes 3 and
            // 4 in one call throw here, before any write.
            if (m.data.Select(x => x.SchemeID).Distinct().Count() > 1)
            {
                throw new Exception("单次操作只能操作一个方案id");
            }
            if (m.data.Select(x => x.TemplateID).Distinct().Count() > 1)
            {
                throw new Exception("单次操作只能操作一个模板id");
            }
            var schemeId = m.data.First().SchemeID;
            // Reads one existing settings row of the scheme, deleted or not, to learn which
            // template the scheme is currently bound to.
            var has = _db.Queryable<ReportSettings>().Where(x => x.SchemeID == schemeId).First();
            // When the scheme moves to another template, every settings row of that scheme is
            // hard-deleted first. This keeps a scheme's parameters tied to a single template.
            if (has != null && has.TemplateID != m.data.First().TemplateID)
            {
                _db.Deleteable<ReportSettings>(x => x.SchemeID == schemeId).ExecuteCommand();
            }
            // Rows with ID 0 or below are new and are inserted. Rows with a positive ID are
            // updated in place. Each group is written only when it has members.
            var adds = m.data.Where(x => x.ID <= 0);
            var updates = m.data.Where(x => x.ID > 0);
            if (adds.Any())
            {
                await _db.Insertable(adds.ToList()).ExecuteCommandAsync();
            }
            if (updates.Any())
            {
                await _db.Updateable(updates.ToList()).ExecuteCommandAsync();
            }
        }

        /// <summary>
        /// 水质监测结果总评
        /// </summary>
        /// <param name="time">时间</param>
        /// <param name="type">类型： 监测点，采样点</param> 
        /// <returns></returns>
        public async Task<string> GetWaterSimblyResult(string time, string type)
        {
            // Counts reports not marked deleted whose Type contains the given type and whose
            // Result differs from the pass value. A null time counts across all times; otherwise
            // Time must equal the string exactly. A single such report turns the overall verdict
            // into a fail.
            var count = await _db.Queryable<WaterReport>()
                 .Where(x => !x.IsDel && x.Type.Contains(type) && x.Result != "合格")
                 .WhereIF(time != null, x => x.Time == time)
                 .CountAsync();
            return count == 0 ? "合格" : "不合格";
        }

        /// <summary>
        /// 获取采样结果统计CheckState
        /// </summary>
        /// <param name="bussinessQuery"></param>
        /// <param name="sampleQuery"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public async Task<SampleResultStatic> GetSampleResultStatic(string bussinessQuery, string sampleQuery, DateTime? dateFrom, DateTime? dateTo, int? pageIndex, int? pageSize, bool userAccess, int userID)
        {
            // With access control on and a positive user ID, the SQL from
            // AuthoritySql.Get_UserStation is run. It returns the sampling point IDs the user may
            // see, as strings.
            string authSql = "";
            IEnumerable<string> codes = new List<string>(); //用户权限内的水质采样点ID
            if (userAccess && userID > 0)
            {
                authSql = AuthoritySql.Get_UserStation(userID, "水质采样点台账表");
                if (authSql != "")
                {
                    codes = await _dapper.QueryAsync<string>(authSql);
                }
            }
            List<SampleResultRecord> records = null;
            // Inner-joins each record to its sampling point and applies the optional filters, with
            // both date bounds inclusive. The access filter compares point IDs as strings against
            // codes. When the authority SQL comes back empty, codes stays empty but the filter is
            // still applied.
            records = await _db.Queryable<WaterSampleRecord, WaterSampleAccount>((a, b) => a.PointID == b.ID)
                           .Where((a, b) => !a.IsDel)
                           .WhereIF(!string.IsNullOrWhiteSpace(sampleQuery), (a, b) => b.SampleName.Contains(sampleQuery))
                           .WhereIF(!string.IsNullOrWhiteSpace(bussinessQuery), (a, b) => b.SampleType.Contains(bussinessQuery))
                           .WhereIF(userAccess && userID > 0, (a, b) => codes.Contains(b.ID.ToString()))
                           .WhereIF(dateFrom != null, (a, b) => a.SampleTime >= dateFrom)
                           .WhereIF(dateTo != null, (a, b) => a.SampleTime <= dateTo)
                           .Select((a, b) => new SampleResultRecord
                           {
                               IsCheck = a.IsCheck,
                               PointID = a.PointID,
                               BussinessType = a.BussinessType,
                               IsTested = a.IsTested,
                               PointName = b.SampleName,
                               RecordCode = a.RecoreCode,
                               Result = a.TestedResult,
                               AttPath = a.AttPath,
                               IsRemark = b.IsRemark,
                               SampleTime = a.SampleTime
                           }).OrderByDescending(x => x.SampleTime).ToListAsync();


            // With no matching records, a fresh statistics object is returned, so none of the
            // counts below run on an empty list.
            if (records == null || records.Count == 0)
            {
                return new SampleResultStatic();
            }

            //业务类型合格率统计
            var bussinesss = records.GroupBy(x => x.BussinessType ?? "")
                                        .Select(x => new SampleResultCount
                                        {
                                            Name = string.IsNullOrWhiteSpace(x.Key) ? "-" : x.Key,
                                            TotalCount = x.Count(),
                                            GoodCount = x.Count(z => z.Result == 1),
                                        }).ToList();

            SampleResultStatic result = new SampleResultStatic
            {
                BussinessStatics = bussinesss
            };

            // records1 keeps only checked records (IsCheck 1). It provides TestCount and the paged
            // list below.
            var records1 = records.Where(x => x.IsCheck == 1).ToList();
            //超标记录总数统计
            result.NotGoodCount = records.Where(x => x.IsCheck == 1).Count(x => x.Result == 0 && x.IsTested != 1);
            result.UploadNoRemarkCount = records.Where(x => x.IsCheck == 1).Count(x => x.Result != 0 && x.IsTested == 1 && (x.IsRemark != "否" && !string.IsNullOrWhiteSpace(x.AttPath)));
            result.TestCount = records1.Count();
            // The remaining counts use all records, checked or not. TestNoCheckCount is tested but
            // not checked. UploadCount is tested, with an attachment and Result not 0.
            // NoRemarkUploadCount is untested, with an attachment, a flag other than '否', and a
            // type not containing '试水'. UploadNoCheckCount is every tested record.
            result.TestNoCheckCount = records.Count(x => x.IsTested == 1 && x.IsCheck != 1);
            result.UploadCount = records.Count(x => x.IsTested == 1 && !string.IsNullOrWhiteSpace(x.AttPath) && x.Result != 0);
            result.NoRemarkUploadCount = records.Count(x => x.IsTested != 1 && x.IsRemark != "否" && !string.IsNullOrWhiteSpace(x.AttPath) && !(x.BussinessType ?? "").Contains("试水"));
            result.UploadNoCheckCount = records.Count(x => x.IsTested == 1);

            // A page is cut from the checked records only, newest sample time first, and only when
            // both pageIndex and pageSize are supplied. Otherwise Records keeps its default value.
            if (pageIndex != null && pageSize != null)
            {
                result.Records = records1.OrderByDescending(x => x.SampleTime).Page(pageIndex.Value, pageSize.Value);
            }
            return result;
        }

        /// <summary>
        /// 获取水质监测统计
        /// </summary>
        /// <param name="type">monitor： 监测点， sample： 采样点</param>
        /// <returns></returns>
        public async Task<WataerStatic> GetWaterTestStaic(string type, string deviceType, bool userAccess, int userID)
        {
            // Builds one SQL text from up to two SELECTs that share five columns: dataType, type,
            // result, total and testCount. When both are requested they are joined with UNION. A
            // blank type requests both halves.
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrWhiteSpace(type) || type == "监测点")
            {
                // The monitoring-point table names come from the device type configuration.
                // Without that configuration the call throws.
                IotDeviceTypeConfig config = await _businessService.GetSelfDeviceTypeConfig(deviceType);
                if (config == null) { throw new Exception("请配置设备类型台账！"); }
                // row_number keeps only the newest real-time row of each device. An alarm flag of
                // 1 maps to result 0, a flag of 0 maps to 1, and other values give null. total
                // counts devices and testCount counts devices that have a newest row, grouped by
                // device type and alarm flag.
                sb.AppendLine($@"select 1 dataType, c.类型 type, case 是否报警  when 1 then 0 when 0 then 1 when null then null end as result
                                            , count(c.编码) total, count(data.设备编码) testCount  from {config.AccountTableName} c
                                            left join (
	                                            select * from (select row_number() over(partition by 设备编码 order by 更新时间 desc) as num, * from {config.RealTimeTableName}) t where t.num = 1
                                            ) data on c.编码 = data.设备编码
                                            where isnull(c.是否删除,0)=0
                                            GROUP BY c.类型, data.是否报警 ");
            }

            if (string.IsNullOrWhiteSpace(type) || type == "采样点")
            {
                // For sampling points, access control is applied as an IN subquery built from the
                // authority SQL text itself.
                string authSql = ""; string authSql2 = "";
                if (userAccess && userID > 0)
                {
                    authSql = AuthoritySql.Get_UserStation(userID, "水质采样点台账表");
                    if (authSql != "")
                    {
                        authSql2 = $@" and c.id in ({authSql}) ";
                    }
                }
                if (sb.Length > 0)
                {
                    sb.AppendLine("union ");
                }
                // For each sampling point, its newest record not marked deleted (by sample time)
                // supplies the result. testCount counts the points that have any such record, and
                // total counts all points, grouped by point type and result.
                sb.AppendLine($@"select 2 dataType, c.采样点类型 type, r.化验结果 result, count(c.ID) total, count(r.ID) testCount  from 水质采样点台账表 c
                                            left join (
	                                            select * from (select row_number() over(partition by 采样点ID order by 采样时间 desc) as num, * from 水质采样记录表 where isnull(是否删除,0) = 0) t where t.num = 1
                                            ) r on r.采样点ID = c.ID
                                            where isnull(c.是否删除,0)=0 {authSql2}
                                            GROUP BY c.采样点类型, r.化验结果");
            }
            var list = await _dapper.QueryAsync<StaticM>(sb.ToString());
            WataerStatic staic = new WataerStatic();
            if (!list.Any()) { return staic; }
            // The monitoring and sampling totals include points that have no reading or record
            // yet.
            staic.MonitorCount = list.Where(x => x.dataType == 1).Sum(x => x.total);
            staic.RecordCount = list.Where(x => x.dataType == 2).Sum(x => x.total);
            // PassRate is the share of tested items with result 1 across both halves, as a
            // percentage rounded to two places. Example: 8 passing and 2 alarming monitors plus 5
            // passing samples give 13 * 100.0 / 15 = 86.67. With nothing tested, PassRate keeps
            // its default.
            var allTest = list.Sum(x => x.testCount);
            if (allTest > 0)
            {
                staic.PassRate = Math.Round(list.Where(x => x.result == 1).Sum(x => x.testCount) * 100.0 / allTest, 2);
            }

            // Per-type rates use the same formula within each group of type names. A group with
            // nothing tested gets a null rate instead of a division by zero.
            foreach (var k in list.GroupBy(x => string.IsNullOrWhiteSpace(x.type) ? "-" : x.type))
            {
                var testCount = k.Sum(x => x.testCount);
                double? rate = null;

                if (testCount > 0)
                {
                    rate = Math.Round(k.Where(x => x.result == 1).Sum(x => x.testCount) * 100.0 / testCount, 2);
                }
                // A null or blank type is keyed as "-". Monitoring and sampling rows with the same type
                // name merge into one rate.
                staic.TypePassRate.Add(k.Key, rate);
            }
            return staic;
        }

        /// <summary>
        /// Returns the newest reading of each monitoring device and the newest record of each
        /// sampling point as one list, optionally paged. Both halves produce the same column names
        /// and order so they can be joined with UNION and ordered by recordTime.
        /// </summary>
        public async Task<PagedList<WaterStaicDetail>> GetWaterTestPageList(WaterStaticQuery q)
        {
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrWhiteSpace(q.type) || q.type == "监测点")
            {
                IotDeviceTypeConfig config = await _businessService.GetSelfDeviceTypeConfig(q.deviceType);
                if (config == null) { throw new Exception("请配置设备类型台账！"); }
                // q.sensors is a comma list of column names that is spliced into the SQL. Each
                // trimmed name must be empty, plain word characters, or a single bracketed name.
                // Anything else throws before the SQL is built.
                string[] ss = q.sensors.Split(',');
                if (ss.Any(s => !Regex.IsMatch(s.Trim(), @"^(\[[^\]]*\]|\w*)$")))
                {
                    throw new Exception("传感器参数不合法！");
                }
                string sensors = "";
                // A single sensor is cast to varchar as it is. Several sensors are joined into one
                // comma-separated string, with each null becoming an empty string. Example: 'a,b'
                // where a has a value and b is null gives that value followed by a comma.
                if (ss.Count() == 1)
                {
                    sensors = " cast( " + q.sensors + "  as varchar) ";
                }
                else
                {
                    sensors = string.Join("+','+", ss.Select(s => "CAST(case when " + s + " is null then '' else Cast(" + s + " as nvarchar(20))+'' end AS nvarchar(max))"));
                }
                // Monitoring half: the inner join keeps only devices that have a real-time row,
                // taking the newest per device. The name prefers the short name when it is
                // non-blank. templateName and isRemark are empty so the columns line up with the
                // sampling half.
                sb.AppendLine($@"select '监测点' type, c.类型 waterType,  CASE WHEN ISNULL(c.设备简称,'') != '' THEN c.设备简称 ELSE c.设备名称 END AS Name,c.ID, result, data.更新时间 recordTime, 
                                                 c.坐标位置 position, c.编码 deviceCode, {sensors} sensors, '' templateName,'' as 'isRemark' from {config.AccountTableName} c
                                                inner join (
	                                                select {q.sensors}, 设备编码,更新时间,case 是否报警 when 0 then 1 when 1 then 0 else null end as result  from
                                                        (select row_number() over(partition by 设备编码 order by 更新时间 desc) as num, * from {config.RealTimeTableName}) t where t.num = 1
                                                ) data on c.编码 = data.设备编码
                                                where isnull(c.是否删除,0)=0");
                // The filters use Dapper parameters. @query receives the text wrapped in % for
                // LIKE, and @waterType receives an array that Dapper expands into an IN list.
                if (!string.IsNullOrWhiteSpace(q.query))
                {
                    sb.Append($" and (c.设备名称 like @query or c.设备简称 like @query)");
                }
                if (!string.IsNullOrWhiteSpace(q.waterType))
                {
                    sb.Append($" and c.类型 in @waterType ");
                }
            }

            if (string.IsNullOrWhiteSpace(q.type) || q.type == "采样点")
            {
                string authSql = ""; string authSql2 = "";
                if (q.userAccess && q.userID > 0)
                {
                    authSql = AuthoritySql.Get_UserStation(q.userID, "水质采样点台账表");
                    if (authSql != "")
                    {
                        authSql2 = $@" and c.id in ({authSql}) ";
                    }
                }
                if (sb.Length > 0)
                {
                    sb.AppendLine("union ");
                }

                // Sampling half: every point not marked deleted appears, with its newest record if
                // it has one. sensors becomes the result count, a comma, and the sum of
                // conclusions. Example: twelve results with eleven conclusions of 1 give '12,11'.
                // A scheme linked to several templates yields one row per template.
                sb.AppendLine($@"select '采样点' type, c.采样点类型 waterType, c.采样点名称 name,r.ID, r.化验结果 result, r.采样时间 recordTime, 
                             c.采样点坐标 position, r.采样样品编码 deviceCode, Cast(count(s.采样编码) as varchar(max))+','+Cast(sum(s.化验结论)  as varchar(max))  sensors ,
                            tempate.模板名称 templateName,c.是否评价 as 'isRemark'
                            from 水质采样点台账表 c
                            LEFT join (
	                            select * from (select row_number() over(partition by 采样点ID order by 采样时间 desc) as num, * from 水质采样记录表 where isnull(是否删除,0) = 0) t where t.num = 1
                            ) r on r.采样点ID = c.ID
                            left join 水质采样化验结果表 s on s.采样编码 = r.采样编码
                            left join (select distinct 方案ID, 模板ID from 水质化验报告参数配置) config on config.方案ID = r.采样方案ID 
                            left join 水质报告模板表 tempate on tempate.ID = config.模板ID
                            where isnull(c.是否删除,0)=0 { (!string.IsNullOrWhiteSpace(q.query) ? " and  (c.采样点名称 like @query  or  c.采样点类型 like @query )" : "") }
                            { (!string.IsNullOrWhiteSpace(q.waterType) ? " and c.采样点类型  in @waterType" : "") } { authSql2 }
                            GROUP BY c.采样点类型, c.采样点名称,c.采样点坐标, r.ID, r.采样编码, r.采样时间,r.化验结果, r.采样样品编码, tempate.模板名称,c.是否评价");
            }

            // A pageIndex or pageSize of 0 returns everything. The union is wrapped in an outer
            // SELECT so it can be ordered by recordTime, and the PagedList is built with the full
            // count. Otherwise QueryPageAsync pages the raw union text with the same ordering.
            if (q.pageIndex == 0 || q.pageSize == 0)
            {
                var datas = await _dapper.QueryAsync<WaterStaicDetail>($"select * from ({sb})  t order by recordTime desc", new { query = $"%{q.query}%", waterType = q.waterType.ToStringArray() });
                if (!datas.Any()) { return new PagedList<WaterStaicDetail>(); }
                return new PagedList<WaterStaicDetail>(datas.ToList(), 0, 0, datas.Count(), true);
            }
            else
            {
                var datas = await _dapper.QueryPageAsync<WaterStaicDetail>(sb.ToString(), " recordTime desc", q.pageIndex, q.pageSize, new { query = $"%{q.query}%", waterType = q.waterType.ToStringArray() });
                return datas;
            }
        }

        /// <summary>
        /// 获取采样记录
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public async Task<PagedList<TestTaskInfo>> GetSampleRecord(Q_Record m)
        {
            // total receives the overall row count from ToPageListAsync, for the PagedList
            // returned at the end.
            RefAsync<int> total = 0;
            List<string> name = new List<string>();
            // Business names and types arrive as comma lists. They are matched exactly, not as
            // substrings, against the record columns.
            if (!string.IsNullOrWhiteSpace(m.bussinessName))
            {
                name = m.bussinessName.Split(',').ToList();
            }
            List<string> type = new List<string>();
            if (!string.IsNullOrWhiteSpace(m.bussinessType))
            {
                type = m.bussinessType.Split(',').ToList();
            }
            string authSql = ""; IEnumerable<string> codes = new List<string>();
            // Same access lookup as GetSampleResultStatic. The resulting point IDs are compared as
            // strings in the query below.
            if (m.userAccess && m.userID > 0)
            {
                authSql = AuthoritySql.Get_UserStation(m.userID, "水质采样点台账表");
                if (authSql != "")
                {
                    IEnumerable<string> uu = await _dapper.QueryAsync<string>(authSql);
                    codes = uu;
                }
            }
            // Left-joins each record to its scheme, so scheme fields can be empty, and inner-joins
            // it to its sampling point, so records without a point drop out. It then filters with
            // inclusive date bounds, sorts by the caller's sortFields, and reads one page.
            var data = await _db.Queryable<WaterSampleRecord>()
                .LeftJoin<RecordScheme>((a, b) => a.SchemeID == b.ID)
                .InnerJoin<WaterSampleAccount>((a, b, c) => a.PointID == c.ID)
                .Where((a, b, c) => !a.IsDel)
                .WhereIF(!string.IsNullOrWhiteSpace(m.bussinessName), (a, b, c) => name.Contains(a.BussinessName))
                .WhereIF(!string.IsNullOrWhiteSpace(m.bussinessType), (a, b, c) => type.Contains(a.BussinessType))
                .WhereIF(m.schemeID > 0, (a, b, c) => a.SchemeID == m.schemeID)
                .WhereIF(m.pointID > 0, (a, b, c) => a.PointID == m.pointID)
                .WhereIF(m.isTest != null, (a, b, c) => a.IsTested == m.isTest)
                .WhereIF(m.testDateFrom != null, a => a.TestedTime.Value >= m.testDateFrom)
                .WhereIF(m.testDateTo != null, a => a.TestedTime.Value <= m.testDateTo)
                .WhereIF(m.recordDateFrom != null, a => a.RecordTime >= m.recordDateFrom)
                .WhereIF(m.recordDateTo != null, a => a.RecordTime <= m.recordDateTo)
                .WhereIF(m.userAccess && m.userID > 0, (a, b, c) => codes.Contains(c.ID.ToString()))
                .Select((a, b, c) => new WaterSampleRecord
                {
                    ID = a.ID,
                    RecoreCode = a.RecoreCode,
                    RecordSampleCode = a.RecordSampleCode,
                    BussinessName = a.BussinessName,
                    BussinessType = a.BussinessType,
                    PointID = a.PointID,
                    Unit = a.Unit,
                    SampleName = c.SampleName,
                    Sampler = a.Sampler,
                    SchemeID = a.SchemeID,
                    IsTested = a.IsTested,
                    RecordTime = a.RecordTime,
                    SampleTime = a.SampleTime,
                    SchemeName = b.SchemeName,
                    TestedBy = a.TestedBy,
                    TestedResult = a.TestedResult,
                    TestedTime = a.TestedTime,
                    SchemeCode = b.SchemeCode,
                    AttPath = a.AttPath,
                    IsRemark = c.IsRemark
                })
            .OrderBy(m.sortFields)
            .ToPageListAsync(m.pageIndex, m.pageSize, total);


            var records = data;
            // An empty page returns an empty PagedList and skips the template and indicator
            // queries.
            if (records.Count() == 0)
            {
                return new PagedList<TestTaskInfo>();
            };
            // Loads the distinct scheme-to-template links, with template names, for the schemes on
            // this page. They are used to label each record below.
            var templateParms = await _db.Queryable<ReportSettings>()
                                        .InnerJoin<ReportTemplate>((a, b) => a.TemplateID == b.ID)
                                        .Where(a => records.Select(x => x.SchemeID).Contains(a.SchemeID))
                                        .Select((a, b) => new WaterSampleRecord
                                        {
                                            SchemeID = a.SchemeID,
                                            TemplateId = a.TemplateID,
                                            TemplateName = b.Name
                                        }).Distinct().ToListAsync();

            // Loads every non-deleted indicator of the page's schemes, left-joined to the
            // non-deleted results of the page's records. ID becomes the result row ID and
            // RecoreCode the result's record code. Indicators without a result keep both empty.
            var details = await _db.Queryable<StandardIndicators>()
                .LeftJoin<WaterSampleResult>((a, b) => a.ID == b.IndicatorID && records.Select(x => x.RecoreCode).Contains(b.RecordCode) && !b.IsDel)
                .Where((a, b) => records.Select(x => x.SchemeCode).Contains(a.SchemeCode) && !a.IsDel)
                .Select((a, b) => new StandardIndicators
                {
                    ID = b.ID,
                    Index = a.Index,
                    HigherValue = a.HigherValue,
                    LowerValue = a.LowerValue,
                    HighSign = a.HighSign,
                    LowSign = a.LowSign,
                    IndicatorID = a.ID,
                    IndicatorCategory = a.IndicatorCategory,
                    IndicatorBroadCategory = a.IndicatorBroadCategory,
                    IndicatorName = a.IndicatorName,
                    IndicatorUnit = a.IndicatorUnit,
                    RecordTime = a.RecordTime,
                    SchemeCode = a.SchemeCode,
                    StandardValue = a.StandardValue,
                    ValueType = a.ValueType,
                    Remark = a.Remark,
                    TestedSymbol = b.TestedSymbol,
                    TestedValue = b.TestedValue,
                    RecoreCode = b.RecordCode
                }).ToListAsync();
            // Recomputes TestedConclusion in memory. A row is skipped when its Remark equals the
            // tested symbol and its type is standard-value or limit. Other value types match
            // neither branch and keep the default, because the query does not select a conclusion.
            foreach (var d in details)
            {
                if (string.IsNullOrWhiteSpace(d.Remark) || !d.Remark.Equals(d.TestedSymbol) || (d.ValueType != "标准值指标" && d.ValueType != "限值指标"))
                {
                    if (d.ValueType == "标准值指标" && !string.IsNullOrEmpty(d.TestedSymbol))
                    {
                        // A standard-value indicator passes when StandardValue contains the tested
                        // symbol as a substring. An empty symbol leaves the conclusion unset.
                        d.TestedConclusion = d.StandardValue.Contains(d.TestedSymbol) ? 1 : 0;
                    }
                    else if (d.ValueType == "限值指标")
                    {
                        // A limit indicator collects one flag per violated bound, and any flag
                        // means fail. Example: lower 6.5 with '>=' and upper 8.5 with '<='. A
                        // value of 6.4 fails because 6.4 < 6.5. A value of 8.5 passes because only
                        // values above 8.5 break '<='. A missing value adds no flags and passes.
                        // Here a '<' tested symbol gets no special handling, unlike in
                        // EditRecordDetails.
                        List<bool> o = new List<bool>();
                        //下限
                        if (d.LowerValue != null)
                        {
                            if (d.TestedValue != null)
                            {
                                if (d.LowSign == ">")
                                {
                                    o.Add(d.TestedValue.Value <= d.LowerValue.Value);
                                }
                                if (d.LowSign == ">=")
                                {
                                    o.Add(d.TestedValue.Value < d.LowerValue.Value);
                                }
                            }
                        }
                        //上限
                        if (d.HigherValue != null)
                        {
                            if (d.TestedValue != null)
                            {
                                if (d.HighSign == "<")
                                {
                                    o.Add(d.TestedValue.Value >= d.HigherValue.Value);
                                }
                                if (d.HighSign == "<=")
                                {
                                    o.Add(d.TestedValue.Value > d.HigherValue.Value);
                                }
                            }
                        }
                        d.TestedConclusion = o.Any(x => x) ? 0 : 1;
                    }
                }
            }

            List<TestTaskInfo> list = new List<TestTaskInfo>();
            // Each record gets the indicator rows of its scheme whose result belongs to it,
            // ordered by Index, plus the first template link of its scheme. Indicators with no
            // result for this record are not attached, because their record code is empty.
            foreach (var record in records)
            {
                TestTaskInfo info = new TestTaskInfo { record = record, details = details?.Where(x => x.SchemeCode == record.SchemeCode && record.RecoreCode.Equals(x.RecoreCode))?.OrderBy(x => x.Index)?.ToList() };
                var first = templateParms.FirstOrDefault(x => x.SchemeID == record.SchemeID);
                if (first != null)
                {
                    record.TemplateId = first.TemplateId;
                    record.TemplateName = first.TemplateName;
                }
                list.Add(info);
            }
            // pageIndex, pageSize and the total from the paged query are passed straight into the
            // result.
            return new PagedList<TestTaskInfo>(list, m.pageIndex, m.pageSize, total, false, "");
        }

        /// <summary>
        /// 添加水质采样记录
        /// </summary>
        /// <param name="record"></param>
        public void EditSampleRecord(TestTaskInfo info)
        {
            // Loads every record not marked deleted (false or null) that already uses this sample
            // code. This enforces one record per sample code.
            var record = info.record;
            var records = _db.Queryable<WaterSampleRecord>().Where(it => it.RecordSampleCode.Equals(record.RecordSampleCode) && (it.IsDel == false || it.IsDel == null)).ToList();

            // A blank RecoreCode means a new record: it gets a 32-hex-digit GUID, and any existing
            // record with the sample code counts as a duplicate. For an existing record, only
            // holders with a different RecoreCode count. Example: editing record R with code S01
            // passes when R is the only holder of S01.
            if (string.IsNullOrWhiteSpace(record.RecoreCode))
            {
                record.RecoreCode = Guid.NewGuid().ToString("N");
                if (records.Count > 0)
                {
                    throw new Exception("样品编号重复!");
                }
            }
            else if (records.Count > 0 && records.Where(it => !it.RecoreCode.Equals(record.RecoreCode)).Count() > 0)
            {
                throw new Exception("样品编号重复!");
            }
            // Result rows and their conclusions are built first, because the record's tested state
            // and overall result are derived from them.
            var detail = EditRecordDetails(info.details, record.RecoreCode);
            // An attachment path alone marks the record tested and leaves TestedResult as the
            // caller sent it. Details is not assigned on this path, but the result rows are still
            // saved below.
            if (!string.IsNullOrWhiteSpace(info.record.AttPath))
            {
                record.IsTested = 1;
            }
            else
            {
                // With no result rows, the record goes back to untested and its time, result and
                // tester are cleared. Otherwise it is tested, and TestedResult is 1 only if no row
                // has conclusion 0. Example: conclusions 1, 1, 0 give 0.
                if (detail.Count == 0)
                {
                    record.IsTested = 0;
                    record.TestedTime = null;
                    record.TestedResult = null;
                    record.TestedBy = null;
                }
                else
                {
                    record.IsTested = 1;
                    if (detail.Where(x => x.TestConclusion == 0).Count() == 0)
                    {
                        record.TestedResult = 1;
                    }
                    else
                    {
                        record.TestedResult = 0;
                    }
                }
                record.Details = detail;
            }

            try
            {
                // An existing record is updated, and its results are upserted on IndicatorID plus
                // RecordCode, so resubmitting a result for the same indicator overwrites it. A new
                // record gets the current time, as do its results, before both are inserted.
                if (record.ID > 0)
                {
                    _db.Updateable(record).ExecuteCommand();
                    _db.Storageable(detail).WhereColumns(it => new { it.IndicatorID, it.RecordCode }).ExecuteCommand();
                }
                else
                {
                    record.RecordTime = DateTime.Now;
                    detail.ForEach(x => x.RecordTime = DateTime.Now);
                    _db.Insertable(record).ExecuteCommand();
                    _db.Insertable(detail).ExecuteCommand();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除水质采样记录
        /// </summary>
        /// <param name="record"></param>
        public async Task DelSampleRecord(int id)
        {
            // Loads the record by ID together with its detail rows, whether or not it is already
            // marked deleted.
            WaterSampleRecord record = await _db.Queryable<WaterSampleRecord>()
                                      .Includes(x => x.Details)
                                      .Where(x => x.ID == id).FirstAsync();
            // A missing ID throws. Otherwise the record and each detail row are marked deleted,
            // and both updates commit or roll back together.
            if (record == null) { throw new Exception("该记录不存在！"); }
            record.IsDel = true;
            record.Details.ForEach(x => x.IsDel = true);
            try
            {
                _db.Ado.BeginTran();
                _db.Updateable(record).ExecuteCommand();
                _db.Updateable(record.Details).ExecuteCommand();
                _db.Ado.CommitTran();
            }
            catch (Exception ex)
            {
                _db.Ado.RollbackTran();
                throw;
            }
        }

        /// <summary>
        /// 编辑记录明细
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        private List<WaterSampleResult> EditRecordDetails(List<StandardIndicators> details, string code)
        {
            // Turns each submitted indicator into a result row for the given record code. Every
            // row starts with conclusion 1 (pass) and is later lowered to 0 only by a failed
            // check.
            List<WaterSampleResult> list = new List<WaterSampleResult>();
            foreach (var detail in details)
            {
                var result = new WaterSampleResult { RecordCode = code, TestConclusion = 1, TestedValue = detail.TestedValue, IndicatorName = detail.IndicatorName, IndicatorID = detail.IndicatorID, TestedSymbol = detail.TestedSymbol, Remark = detail.Remark };
                // When Remark equals the tested symbol on a standard-value or limit indicator, the
                // row is stored as passing without evaluation. Other value types fall through both
                // branches below and also keep 1.
                if (!string.IsNullOrEmpty(detail.Remark) && detail.Remark.Equals(result.TestedSymbol) && (detail.ValueType == "标准值指标" || detail.ValueType == "限值指标"))
                {
                    list.Add(result);
                    continue;
                }
                if (detail.ValueType == "标准值指标" && !string.IsNullOrEmpty(result.TestedSymbol))
                {
                    // The pass test is a substring match of the tested symbol inside
                    // StandardValue, the same rule GetSampleRecord applies when it recomputes.
                    // An empty symbol is not judged there either, and the row keeps its pass.
                    result.TestConclusion = detail.StandardValue.Contains(result.TestedSymbol) ? 1 : 0;
                }
                else if (detail.ValueType == "限值指标")
                {
                    List<bool> o = new List<bool>();
                    // A '<' tested symbol on an indicator with an upper bound is judged by that
                    // bound alone. If a lower bound also exists, the row fails outright. Otherwise
                    // it passes when the value does not exceed the upper bound. Example: upper
                    // 0.01, no lower bound, value 0.005 passes. A null value compares as false and
                    // fails.
                    if (result.TestedSymbol == "<" && detail.HigherValue != null)
                    {
                        if (detail.LowerValue != null)
                        {
                            result.TestConclusion = 0;
                        }
                        else
                        {
                            result.TestConclusion = (result.TestedValue <= detail.HigherValue.Value) ? 1 : 0;
                        }
                    }
                    else
                    {
                        //下限
                        if (detail.LowerValue != null)
                        {
                            // Only the signs '>' and '>=' count for the lower bound. A null tested
                            // value makes the nullable comparison false, so the bound is not
                            // counted as violated.
                            if (detail.LowSign == ">")
                            {
                                o.Add(result.TestedValue <= detail.LowerValue.Value);
                            }
                            if (detail.LowSign == ">=")
                            {
                                o.Add(result.TestedValue < detail.LowerValue.Value);
                            }
                        }
                        //上限
                        if (detail.HigherValue != null)
                        {
                            if (detail.HighSign == "<")
                            {
                                o.Add(result.TestedValue >= detail.HigherValue.Value);
                            }
                            if (detail.HighSign == "<=")
                            {
                                o.Add(result.TestedValue > detail.HigherValue.Value);
                            }
                        }
                        // Any single violated bound makes the indicator fail (0). With no
                        // applicable bound or no tested value, it passes (1).
                        result.TestConclusion = o.Any(x => x) ? 0 : 1;
                    }


                }
                list.Add(result);
            }
            return list;
        }

        #region 水质化验报告生成

        /// <summary>
        /// 水质化验报告生成
        /// </summary>
        /// <param name="recordID">记录ID</param>
        /// <param name="isPdf">是否生成pdf格式文件</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> GreateWaterTestedReport(int recordID, bool isPdf)
        {
            //水质化验记录
            var record = await _db.Queryable<WaterSampleRecord>()
                                  .LeftJoin<RecordScheme>((a, b) => a.SchemeID == b.ID)
                                  .LeftJoin<WaterSampleAccount>((a, b, c) => a.PointID == c.ID)
                                  .Where((a, b, c) => !a.IsDel && a.ID == recordID)
                                  .Select((a, b, c) => new WaterSampleRecord
                                  {
                                      ID = a.ID,
                                      RecoreCode = a.RecoreCode,
                                      RecordSampleCode = a.RecordSampleCode,
                                      BussinessName = a.BussinessName,
                                      BussinessType = a.BussinessType,
                                      PointID = a.PointID,
                                      Unit = a.Unit,
                                      SampleName = c.SampleName,
                                      Sampler = a.Sampler,
                                      SchemeID = a.SchemeID,
                                      IsTested = a.IsTested,
                                      RecordTime = a.RecordTime,
                                      SampleTime = a.SampleTime,
                                      SchemeName = b.SchemeName,
                                      TestedBy = a.TestedBy,
                                      TestedResult = a.TestedResult,
                                      TestedTime = a.TestedTime,
                                      SchemeCode = b.SchemeCode,
                                      AttPath = a.AttPath,
                                      IsRemark = c.IsRemark
                                  }).FirstAsync();
            // Scheme and point are left-joined, so their fields can be empty. A deleted or absent
            // record comes back null and throws here. A record whose IsTested is not 1 throws
            // next.
            if (record == null)
            {
                throw new Exception("当前记录不存在！");
            }
            if (record.IsTested != 1)
            {
                throw new Exception("当前记录未化验！");
            }
            //水质化验记录明细
            var details = await _db.Queryable<WaterSampleResult>()
                                   .InnerJoin<StandardIndicators>((a, b) => b.ID == a.IndicatorID && a.RecordCode == record.RecoreCode && !a.IsDel)
                                   .Select((a, b) => new StandardIndicators
                                   {
                                       ID = a.ID,
                                       HigherValue = b.HigherValue,
                                       LowerValue = b.LowerValue,
                                       HighSign = b.HighSign,
                                       LowSign = b.LowSign,
                                       IndicatorID = b.ID,
                                       IndicatorCategory = b.IndicatorCategory,
                                       IndicatorBroadCategory = b.IndicatorBroadCategory,
                                       IndicatorName = b.IndicatorName,
                                       IndicatorUnit = b.IndicatorUnit,
                                       RecordTime = b.RecordTime,
                                       SchemeCode = b.SchemeCode,
                                       StandardValue = b.StandardValue,
                                       ValueType = b.ValueType,
                                       Remark = b.Remark,
                                       TestedSymbol = a.TestedSymbol,
                                       TestedConclusion = a.TestConclusion,
                                       TestedValue = a.TestedValue,
                                       Index = b.Index
                                   }).ToListAsync();
            // An uploaded attachment takes precedence: the report is that file, converted to PDF
            // when requested, and the detail rows are ignored.
            if (!string.IsNullOrWhiteSpace(record.AttPath))
            {
                return await GreateAttReport(record.AttPath, isPdf);
            }
            // Without any result rows there is nothing to put in the table.
            if (details == null || details.Count == 0)
            {
                throw new Exception("无采样明细！");
            }
            // Rows follow the indicator Index set on the scheme.
            details = details.OrderBy(x => x.Index).ToList();
            // Points whose evaluation flag is exactly '否' get the four-column report without
            // conclusions.
            if (!string.IsNullOrEmpty(record.IsRemark) && record.IsRemark.Equals("否"))
            {
                return await GreateNoRemarkReport(details, record, "清源环境集团", isPdf);
            }

            // An empty assignment type keeps every settings row, so IsCurrentSchem reflects any
            // link between a template and this scheme. Without such a link the report cannot be
            // built.
            var templates = await GetReportTemplates("", record.SchemeID, "");
            if (templates == null || templates.Count(x => x.IsCurrentSchem) == 0)
            {
                throw new Exception("获取报告模板参数失败！");
            }
            // The company name is the default value of the $CompanyName parameter, with a fixed
            // fallback name. It appears in the output folder, in the file name and in the
            // document.
            var template = templates.First(x => x.IsCurrentSchem);
            var companyName = template.Params?.FirstOrDefault(x => x.VariableName == "$CompanyName")?.DefaultValue;
            if (string.IsNullOrWhiteSpace(companyName)) { companyName = "清源环境集团"; }
            // Output goes into a per-company export folder under the upload folder of
            // ConfigPath.Root, created if it does not exist.
            var fileDir = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles", companyName, "export");
            var tempPath = Path.Combine(ConfigPath.Root, template.TemplatePath);
            if (!Directory.Exists(fileDir)) { Directory.CreateDirectory(fileDir); }
            var date = DateTime.Now;
            // File names combine company, current year and month, and sample code. Example: sample
            // code S01 in month 5 gives a name ending '年5月水质化验报告S01.docx', plus the same stem with
            // .pdf. A later run in the same month reuses the same names.
            string fileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.docx";
            var title = Path.Combine(fileDir, fileName);
            string pdfFileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.pdf";
            var pdfTitle = Path.Combine(fileDir, pdfFileName);
            // Both target paths must resolve inside fileDir. A sample code that climbs out of the
            // folder throws before any file is touched.
            EnsureInsideDirectory(fileDir, title);
            EnsureInsideDirectory(fileDir, pdfTitle);
            // Only the requested format's old file is removed up front. Both files are rewritten
            // further down anyway, the .docx through FileMode.Create.
            if (isPdf)
            {
                if (File.Exists(pdfTitle))
                    File.Delete(pdfTitle);
            }
            else
            {
                if (File.Exists(title))
                    File.Delete(title);
            }

            //表格
            List<RowInfo> RowInfos = new List<RowInfo>()
            {
                    new RowInfo
                    {
                        RowHeigh =600,
                        CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{"序号" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"指标名称（单位）" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"指标描述" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"化验结果" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"是否合格" },
                                FontSize = 11,
                            },
                        }
                    }
            };
            // rowIndex is the one-based running number shown in the first column of each body row.
            int rowIndex = 0;
            foreach (var item in details)
            {
                rowIndex++;

                string s;
                string t;
                // When Remark equals the tested symbol, the conclusion column shows that symbol
                // and the result column shows a dash. Otherwise the conclusion is '合格' for 1,
                // '不合格' for 0, and blank for null.
                if (!string.IsNullOrEmpty(item.Remark) && item.Remark.Equals(item.TestedSymbol))
                {
                    t = item.TestedSymbol;
                    s = "-";
                }
                else
                {
                    string conclusion = item.TestedConclusion != null ? (item.TestedConclusion == 1 ? "合格" : "不合格") : "";
                    t = conclusion;
                    // Result text: '=' shows the value alone, '无' and '未检出' show the symbol alone,
                    // and any other symbol is put before the value. Example: '<' with 0.05 gives
                    // '<0.05'. A null value leaves only the symbol.
                    if ("=".Equals(item.TestedSymbol))
                    {
                        s = item.TestedValue.ToString();
                    }
                    else
                    {
                        s = ("无".Equals(item.TestedSymbol) || "未检出".Equals(item.TestedSymbol)) ? item.TestedSymbol : item.TestedSymbol + item.TestedValue.ToString();
                    }
                }

                // The five cells follow the header order: running number, name with the unit in
                // parentheses when a unit exists, Remark as the description, result text,
                // conclusion.
                RowInfos.Add(new RowInfo
                {
                    RowHeigh = 600,
                    CellInfos = new List<CellInfo>
                    {
                        new CellInfo
                        {
                            Text = new List<string>{rowIndex.ToString()},
                            ParagraphAlignment = ParagraphAlignment.LEFT,
                            FontSize = 11
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.IndicatorName+(string.IsNullOrEmpty(item.IndicatorUnit)?"":"("+item.IndicatorUnit+")") },
                            FontSize = 11,
                            ParagraphAlignment = ParagraphAlignment.LEFT
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.Remark },
                            ParagraphAlignment = ParagraphAlignment.LEFT,
                            FontSize = 11,
                        },
                        new CellInfo
                        {
                            Text = new List<string>{s },
                            ParagraphAlignment = ParagraphAlignment.LEFT,
                            FontSize = 11,
                        },
                        new CellInfo
                        {
                            Text = new List<string>{t },
                            ParagraphAlignment = ParagraphAlignment.LEFT,
                            FontSize = 11,
                        }
                    }
                });
            }
            //模板关键字替换
            List<TemplateReplaceM> templateReplace = new List<TemplateReplaceM>();

            // First replacement group, underlined at size 11: sample code, point name, sample
            // type, dates as yyyy.MM.dd, row total and overall conclusion. TestDate is blank when
            // no test time is set.
            TemplateReplaceM m1 = new TemplateReplaceM
            {
                dic = new Dictionary<string, string>
            {
                {"WaterSampleCode",record.RecordSampleCode },
                {"WaterSamplePointName" ,record.SampleName },
                {"SampleType",record.BussinessType},
                {"TestDate" ,record.TestedTime.HasValue? record.TestedTime.Value.ToString("yyyy.MM.dd"):""},
                {"SampleDate" ,record.SampleTime.ToString("yyyy.MM.dd") },
                {"Total" ,details.Count.ToString() },
                {"TestConclusion" ,record.TestedResult==null?"":(record.TestedResult.Value==1?"合格":"不合格")},
            },
                style = new Style
                {
                    FontSize = 11,
                    UnderlinePatterns = UnderlinePatterns.Single
                }
            };
            templateReplace.Add(m1);
            // Second group at size 12: company name and verdict. TestResult shows '不符合' for any
            // TestedResult other than 1, null included, while TestConclusion above stays blank for
            // null.
            templateReplace.Add(new TemplateReplaceM
            {
                dic = new Dictionary<string, string>
                {
                    {"CompanyName" ,companyName },
                    {"TestResult" ,record.TestedResult == 1 ? "符合" : "不符合" }
                },
                style = new Style
                {
                    FontSize = 12
                }
            });
            List<TemplateReplaceM> templateReplaces = templateReplace;

            //表格数据
            WordTable table = new WordTable
            {
                Rows = details.Count + 1,
                Cols = 5,
                TotalWidth = 5250,
                ColWidths = new List<UInt64> { 70, 2000, 800, 750, 750 },
                RowInfos = RowInfos
            };

            // The template is opened read-only and edited in memory. This method calls
            // GenalrateWordTable without the extra index argument that the other report methods
            // pass.
            try
            {
                XWPFDocument doc = null;
                using (FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                {
                    doc = new XWPFDocument(fs);
                    doc.ReplaceTemplateKey(templateReplaces);
                    doc.GenalrateWordTable(table);
                }
                //创建写入workbook
                MemoryStream ms1 = new MemoryStream();
                // The document is written to memory first, then its bytes go to the .docx path,
                // replacing any existing file.
                doc.Write(ms1);
                FileStream file1 = new FileStream(title, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(file1);
                bw.Write(ms1.ToArray());
                bw.Dispose();
                file1.Dispose();
                doc.Close();
                ms1.Dispose();
                // The PDF is made from a copy named with '_temp' before '.docx' (Length - 5 is
                // where '.docx' starts), and the copy is deleted afterwards. File.Copy does not
                // overwrite, so a leftover _temp file from an interrupted run makes this step
                // throw.
                string pdfSource = title.Insert(title.Length - 5, "_temp");
                File.Copy(title, pdfSource);
                AsposeHelper.ToPdf(pdfSource, pdfTitle);
                File.Delete(pdfSource);
            }
            catch (Exception ex)
            {
                // Any failure while editing, writing or converting is logged with its message and
                // replaced by a generic exception for the caller.
                LogHelper.AddBussinessLog("化验报告生成", false, ex.Message, "");
                throw new Exception("编辑word文档失败");
            }
            // After a successful run both files exist. The return value is the requested file's
            // path relative to the upload folder: company, '/export/', file name.
            if (isPdf)
            {
                return companyName + "/export/" + pdfFileName;
            }
            else
            {
                return companyName + "/export/" + fileName;
            }
        }

        /// <summary>
        /// 水质化验报告生成 格式不变模板
        /// </summary>
        /// <param name="recordID">记录ID</param>
        /// <param name="isPdf">是否生成pdf格式文件</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> GreateWaterTesteFormat(int recordID, bool isPdf)
        {
            //水质化验记录
            var record = await _db.Queryable<WaterSampleRecord>()
                                  .LeftJoin<RecordScheme>((a, b) => a.SchemeID == b.ID)
                                  .LeftJoin<WaterSampleAccount>((a, b, c) => a.PointID == c.ID)
                                  .Where((a, b, c) => !a.IsDel && a.ID == recordID)
                                  .Select((a, b, c) => new WaterSampleRecord
                                  {
                                      ID = a.ID,
                                      RecoreCode = a.RecoreCode,
                                      RecordSampleCode = a.RecordSampleCode,
                                      BussinessName = a.BussinessName,
                                      BussinessType = a.BussinessType,
                                      PointID = a.PointID,
                                      Unit = a.Unit,
                                      SampleName = c.SampleName,
                                      Sampler = a.Sampler,
                                      SchemeID = a.SchemeID,
                                      IsTested = a.IsTested,
                                      RecordTime = a.RecordTime,
                                      SampleTime = a.SampleTime,
                                      SchemeName = b.SchemeName,
                                      TestedBy = a.TestedBy,
                                      TestedResult = a.TestedResult,
                                      TestedTime = a.TestedTime,
                                      SchemeCode = b.SchemeCode,
                                      AttPath = a.AttPath,
                                      IsRemark = c.IsRemark
                                  }).FirstAsync();
            // Loads the record and its results as GreateWaterTestedReport does, but the details
            // query does not select Index, so rows keep the query's order.
            if (record == null)
            {
                throw new Exception("当前记录不存在！");
            }
            if (record.IsTested != 1)
            {
                throw new Exception("当前记录未化验！");
            }
            //水质化验记录明细
            var details = await _db.Queryable<WaterSampleResult>()
                                   .InnerJoin<StandardIndicators>((a, b) => b.ID == a.IndicatorID && a.RecordCode == record.RecoreCode && !a.IsDel)
                                   .Select((a, b) => new StandardIndicators
                                   {
                                       ID = a.ID,
                                       HigherValue = b.HigherValue,
                                       LowerValue = b.LowerValue,
                                       HighSign = b.HighSign,
                                       LowSign = b.LowSign,
                                       IndicatorID = b.ID,
                                       IndicatorCategory = b.IndicatorCategory,
                                       IndicatorBroadCategory = b.IndicatorBroadCategory,
                                       IndicatorName = b.IndicatorName,
                                       IndicatorUnit = b.IndicatorUnit,
                                       RecordTime = b.RecordTime,
                                       SchemeCode = b.SchemeCode,
                                       StandardValue = b.StandardValue,
                                       ValueType = b.ValueType,
                                       Remark = b.Remark,
                                       TestedSymbol = a.TestedSymbol,
                                       TestedConclusion = a.TestConclusion,
                                       TestedValue = a.TestedValue
                                   }).ToListAsync();
            // The attachment and no-evaluation shortcuts behave as in GreateWaterTestedReport, and
            // they run before any template lookup.
            if (!string.IsNullOrWhiteSpace(record.AttPath))
            {
                return await GreateAttReport(record.AttPath, isPdf);
            }
            if (details == null || details.Count == 0)
            {
                throw new Exception("无采样明细！");
            }
            if (!string.IsNullOrEmpty(record.IsRemark) && record.IsRemark.Equals("否"))
            {
                return await GreateNoRemarkReport(details, record, "清源环境集团", isPdf);
            }
            var sampleConclusion = "";
            var templates = await GetReportTemplates("", record.SchemeID, "");
            if (templates == null || templates.Count(x => x.IsCurrentSchem) == 0)
            {
                throw new Exception("获取报告模板参数失败！");
            }
            var template = templates.First(x => x.IsCurrentSchem);
            // The conclusion sentence says '符合' only when TestedResult is 1. Any other value, null
            // included, gives '不符合'.
            sampleConclusion = $"依据《生活饮用水卫生标准》 GB 5749-2022，对检测样品进行卫生安全评价。本次检测样品所检测项目的检验结果{(record.TestedResult == 1 ? "符合" : "不符合")}《生活饮用水卫生标准》 GB 5749-2022。";
            var companyName = template.Params?.FirstOrDefault(x => x.VariableName == "$CompanyName")?.DefaultValue;
            if (string.IsNullOrWhiteSpace(companyName)) { companyName = "清源环境集团"; }
            var fileDir = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles", companyName, "export");
            var tempPath = Path.Combine(ConfigPath.Root, template.TemplatePath);
            if (!Directory.Exists(fileDir)) { Directory.CreateDirectory(fileDir); }
            var date = DateTime.Now;
            string fileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.docx";
            var title = Path.Combine(fileDir, fileName);
            string pdfFileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.pdf";
            var pdfTitle = Path.Combine(fileDir, pdfFileName);
            EnsureInsideDirectory(fileDir, title);
            EnsureInsideDirectory(fileDir, pdfTitle);
            if (isPdf)
            {
                if (File.Exists(pdfTitle))
                    File.Delete(pdfTitle);
            }
            else
            {
                if (File.Exists(title))
                    File.Delete(pdfTitle);
            }
            //表格
            List<RowInfo> RowInfos = new List<RowInfo>()
            {
                    new RowInfo
                    {
                        RowHeigh =600,
                        CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{"序号" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"指标名称（单位）" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"国家标准" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"化验结果" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"是否合格" },
                                FontSize = 11,
                            }
                        }
                    }
            };
            // remark holds the current row's conclusion text and is rewritten on every iteration
            // before it is used.
            int rowIndex = 0;
            var remark = "";
            foreach (var item in details)
            {
                rowIndex++;
                string conclusion = item.TestedConclusion != null ? (item.TestedConclusion == 1 ? "合格" : "不合格") : "";
                remark = conclusion;
                string s;
                // Comparison symbols and '=' show only the value here. '无', '有' and '未检出' show the
                // symbol. Anything else shows the symbol, or the value when the symbol is null,
                // because a null switch value goes to default.
                switch (item.TestedSymbol)
                {
                    case "<=":
                    case ">=":
                    case "<":
                    case ">":
                    case "=":
                        s = item.TestedValue.ToString(); break;
                    case "无":
                    case "有":
                    case "未检出":
                        s = item.TestedSymbol; break;
                    default:
                        s = item.TestedSymbol ?? item.TestedValue.ToString(); break;
                }
                // Number, Remark, result and conclusion are centred and the name is left-aligned.
                // Remark fills the column headed '国家标准'.
                RowInfos.Add(new RowInfo
                {
                    RowHeigh = 600,
                    CellInfos = new List<CellInfo>
                    {
                        new CellInfo
                        {
                            Text = new List<string>{rowIndex.ToString()},
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.IndicatorName+(string.IsNullOrEmpty(item.IndicatorUnit)?"":"("+item.IndicatorUnit+")") },
                            FontSize = 11,
                            ParagraphAlignment = ParagraphAlignment.LEFT
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.Remark },
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11,
                        },
                        new CellInfo
                        {
                            Text = new List<string>{s },
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11,
                        },
                       new CellInfo
                        {
                            Text = new List<string>{remark },
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11,
                        }
                    },

                });
            }
            //模板关键字替换
            List<TemplateReplaceM> templateReplace = null;
            // Dates use yyyy-MM-dd and Total is the number of rows written. The second group puts
            // the whole conclusion sentence into TestResult.
            templateReplace = new List<TemplateReplaceM>
            {
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                           {"WaterSampleCode",record.RecordSampleCode },
                            {"WaterSamplePointName" ,record.SampleName },
                            {"WaterSampleName",record.BussinessType},
                            {"TestDate" ,record.TestedTime.HasValue?record.TestedTime.Value.ToString("yyyy-MM-dd"):""},
                            {"SampleDate" ,record.SampleTime.ToString("yyyy-MM-dd") },
                            {"Total" ,rowIndex.ToString() },
                            {"TestConclusion" ,record.TestedResult==null?"":(record.TestedResult.Value==1?"合格":"不合格")}
                        },
                        style = new Style
                        {
                            FontSize = 11,
                            UnderlinePatterns = UnderlinePatterns.Single
                        }
                    },
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                            {"TestResult" ,sampleConclusion }
                        },
                        style = new Style
                        {
                            FontSize = 12
                        }
                    }
            };
            //表格数据
            WordTable table = new WordTable
            {
                Rows = rowIndex + 1,
                Cols = 5,
                TotalWidth = 7000,
                ColWidths = new List<UInt64> { 80, 2450, 3370, 550, 550 },
                RowInfos = RowInfos
            };

            // GenalrateWordTable gets the index argument 1 here. Writing, PDF conversion and the
            // returned path work as in GreateWaterTestedReport.
            try
            {
                XWPFDocument doc = null;
                using (FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                {
                    doc = new XWPFDocument(fs);
                    doc.ReplaceTemplateKey(templateReplace);
                    doc.GenalrateWordTable(table, 1);
                }
                //创建写入workbook
                MemoryStream ms1 = new MemoryStream();
                doc.Write(ms1);
                FileStream file1 = new FileStream(title, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(file1);
                bw.Write(ms1.ToArray());
                bw.Dispose();
                file1.Dispose();
                doc.Close();
                ms1.Dispose();
                string pdfSource = title.Insert(title.Length - 5, "_temp");
                File.Copy(title, pdfSource);
                AsposeHelper.ToPdf(pdfSource, pdfTitle);
                File.Delete(pdfSource);
            }
            catch (Exception ex)
            {
                LogHelper.AddBussinessLog("化验报告生成", false, ex.Message, "");
                throw new Exception("编辑word文档失败");
            }
            if (isPdf)
            {
                return companyName + "/export/" + pdfFileName;
            }
            else
            {
                return companyName + "/export/" + fileName;
            }
        }

        /// <summary>
        /// 没有评价指标生成的报告模板
        /// </summary>
        /// <param name="details"></param>
        /// <param name="record"></param>
        /// <param name="companyName"></param>
        /// <param name="isPdf"></param>
        /// <returns></returns>
        public async Task<string> GreateNoRemarkReport(List<StandardIndicators> details, WaterSampleRecord record, string companyName, bool isPdf)
        {
            // A template linked to the scheme is still required, although only its $CompanyName
            // parameter is read here.
            var templates = await GetReportTemplates("", record.SchemeID, "");
            if (templates == null || templates.Count(x => x.IsCurrentSchem) == 0)
            {
                throw new Exception("获取报告模板参数失败！");
            }
            var template = templates.First(x => x.IsCurrentSchem);
            // The conclusion text names the sample type and states that no evaluation against the
            // standard's limits is made.
            var sampleConclusion = $"{record.BussinessType}未经净化处理，不能依据《生活饮用水卫生标准》 GB 5749-2022指标限值进行评价。检测结果只供参考。";

            // The companyName argument is replaced by the template parameter or the fixed
            // fallback, so the value callers pass does not reach the output.
            companyName = template.Params?.FirstOrDefault(x => x.VariableName == "$CompanyName")?.DefaultValue;
            if (string.IsNullOrWhiteSpace(companyName)) { companyName = "清源环境集团"; }
            var fileDir = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles", companyName, "export");
            // The document template is a fixed file under ConfigPath.Root, not the scheme
            // template's path.
            var tempPath = Path.Combine(ConfigPath.Root, "CityInterface", "OfficeTemplate", "确山水利局", "榆林高新区水质化验报告模板_水源水.docx");
            if (!Directory.Exists(fileDir)) { Directory.CreateDirectory(fileDir); }
            var date = DateTime.Now;
            string fileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.docx";
            var title = Path.Combine(fileDir, fileName);
            string pdfFileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.pdf";
            var pdfTitle = Path.Combine(fileDir, pdfFileName);
            EnsureInsideDirectory(fileDir, title);
            EnsureInsideDirectory(fileDir, pdfTitle);
            if (isPdf)
            {
                if (File.Exists(pdfTitle))
                    File.Delete(pdfTitle);
            }
            else
            {
                if (File.Exists(title))
                    File.Delete(pdfTitle);
            }
            //表格
            List<RowInfo> RowInfos = null;
            RowInfos = new List<RowInfo>()
            {
                    new RowInfo
                    {
                        RowHeigh =600,
                        CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{"序号" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"指标名称（单位）" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"国家标准" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"化验结果" },
                                FontSize = 11,
                            },
                        }
                    }
            };
            int rowIndex = 0;
            foreach (var item in details)
            {
                rowIndex++;
                string s;
                // Every comparison symbol, '=' included, is shown in front of the value. Example:
                // '<=' with 3 gives '<=3'. Word symbols show alone, and a null symbol shows the
                // value.
                switch (item.TestedSymbol)
                {
                    case "<=":
                    case ">=":
                    case "<":
                    case ">":
                    case "=":
                        s = item.TestedSymbol + item.TestedValue.ToString(); break;
                    case "无":
                    case "有":
                    case "未检出":
                        s = item.TestedSymbol; break;
                    default:
                        s = item.TestedSymbol ?? item.TestedValue.ToString(); break;
                }
                // Four cells per row to match the four-column header. There is no conclusion
                // column, because nothing is evaluated.
                RowInfos.Add(new RowInfo
                {
                    RowHeigh = 600,
                    CellInfos = new List<CellInfo>
                    {
                        new CellInfo
                        {
                            Text = new List<string>{rowIndex.ToString()},
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.IndicatorName+(string.IsNullOrEmpty(item.IndicatorUnit)?"":"("+item.IndicatorUnit+")") },
                            FontSize = 11,
                            ParagraphAlignment = ParagraphAlignment.LEFT
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.Remark },
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11,
                        },
                        new CellInfo
                        {
                            Text = new List<string>{s },
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11,
                        },
                    },

                });
            }
            //模板关键字替换
            List<TemplateReplaceM> templateReplace = null;
            // Dates include the time as yyyy-MM-dd HH:mm:ss. There is no TestConclusion key, since
            // this report makes no verdict.
            templateReplace = new List<TemplateReplaceM>
            {
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                            {"WaterSampleCode",record.RecordSampleCode },
                            {"WaterSamplePointName" ,record.SampleName },
                            {"WaterSampleName",record.BussinessType},
                            {"TestDate" ,record.TestedTime.HasValue?record.TestedTime.Value.ToString("yyyy-MM-dd HH:mm:ss"):""},
                            {"SampleDate" ,record.SampleTime.ToString("yyyy-MM-dd HH:mm:ss") },
                            {"Total" ,rowIndex.ToString() },
                        },
                        style = new Style
                        {
                            FontSize = 11,
                            UnderlinePatterns = UnderlinePatterns.Single
                        }
                    },
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                            {"TestResult" ,sampleConclusion }
                        },
                        style = new Style
                        {
                            FontSize = 12
                        }
                    }
            };
            //表格数据
            WordTable table = new WordTable
            {
                Rows = rowIndex + 1,
                Cols = 4,
                TotalWidth = 7000,
                ColWidths = new List<UInt64> { 60, 2950, 2440, 550 },
                RowInfos = RowInfos
            };

            // Rendering with index 1, saving, PDF conversion and the returned path follow the same
            // steps as the other report methods.
            try
            {
                XWPFDocument doc = null;
                using (FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                {
                    doc = new XWPFDocument(fs);
                    doc.ReplaceTemplateKey(templateReplace);
                    doc.GenalrateWordTable(table, 1);
                }
                //创建写入workbook
                MemoryStream ms1 = new MemoryStream();
                doc.Write(ms1);
                FileStream file1 = new FileStream(title, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(file1);
                bw.Write(ms1.ToArray());
                bw.Dispose();
                file1.Dispose();
                doc.Close();
                ms1.Dispose();
                string pdfSource = title.Insert(title.Length - 5, "_temp");
                File.Copy(title, pdfSource);
                AsposeHelper.ToPdf(pdfSource, pdfTitle);
                File.Delete(pdfSource);
            }
            catch (Exception ex)
            {
                LogHelper.AddBussinessLog("化验报告生成", false, ex.Message, "");
                throw new Exception("编辑word文档失败");
            }
            if (isPdf)
            {
                return companyName + "/export/" + pdfFileName;
            }
            else
            {
                return companyName + "/export/" + fileName;
            }
        }
        /// <summary>
        /// 记录是手动上传报告时特殊处理
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public async Task<string> GreateWaterAppx(int recordID, bool isPdf, string accoutName)
        {
            //水质化验记录
            var record = await _db.Queryable<WaterSampleRecord>()
                                   .LeftJoin<RecordScheme>((a, b) => a.SchemeID == b.ID)
                                   .LeftJoin<WaterSampleAccount>((a, b, c) => a.PointID == c.ID)
                                   .Where((a, b, c) => !a.IsDel && a.ID == recordID)
                                   .Select((a, b, c) => new WaterSampleRecord
                                   {
                                       ID = a.ID,
                                       RecoreCode = a.RecoreCode,
                                       RecordSampleCode = a.RecordSampleCode,
                                       BussinessName = a.BussinessName,
                                       BussinessType = a.BussinessType,
                                       PointID = a.PointID,
                                       Unit = a.Unit,
                                       SampleName = c.SampleName,
                                       Sampler = a.Sampler,
                                       SchemeID = a.SchemeID,
                                       IsTested = a.IsTested,
                                       RecordTime = a.RecordTime,
                                       SampleTime = a.SampleTime,
                                       SchemeName = b.SchemeName,
                                       TestedBy = a.TestedBy,
                                       TestedResult = a.TestedResult,
                                       TestedTime = a.TestedTime,
                                       SchemeCode = b.SchemeCode,
                                       AttPath = a.AttPath,
                                       IsRemark = c.IsRemark
                                   }).FirstAsync();

            // Loading, the attachment shortcut, the no-evaluation shortcut, template lookup and
            // the conclusion sentence all match GreateWaterTesteFormat.
            if (record == null)
            {
                throw new Exception("当前记录不存在！");
            }
            if (record.IsTested != 1)
            {
                throw new Exception("当前记录未化验！");
            }
            //水质化验记录明细
            var details = await _db.Queryable<WaterSampleResult>()
                                   .InnerJoin<StandardIndicators>((a, b) => b.ID == a.IndicatorID && a.RecordCode == record.RecoreCode && !a.IsDel)
                                   .Select((a, b) => new StandardIndicators
                                   {
                                       ID = a.ID,
                                       HigherValue = b.HigherValue,
                                       LowerValue = b.LowerValue,
                                       HighSign = b.HighSign,
                                       LowSign = b.LowSign,
                                       IndicatorID = b.ID,
                                       IndicatorCategory = b.IndicatorCategory,
                                       IndicatorBroadCategory = b.IndicatorBroadCategory,
                                       IndicatorName = b.IndicatorName,
                                       IndicatorUnit = b.IndicatorUnit,
                                       RecordTime = b.RecordTime,
                                       SchemeCode = b.SchemeCode,
                                       StandardValue = b.StandardValue,
                                       ValueType = b.ValueType,
                                       Remark = b.Remark,
                                       TestedSymbol = a.TestedSymbol,
                                       TestedConclusion = a.TestConclusion,
                                       TestedValue = a.TestedValue
                                   }).ToListAsync();
            if (!string.IsNullOrWhiteSpace(record.AttPath))
            {
                return await GreateAttReport(record.AttPath, isPdf);
            }
            if (details == null || details.Count == 0)
            {
                throw new Exception("无采样明细！");
            }
            if (!string.IsNullOrEmpty(record.IsRemark) && record.IsRemark.Equals("否"))
            {
                return await GreateNoRemarkReport(details, record, "清源环境集团", isPdf);
            }
            string sampleConclusion = "";
            var templates = await GetReportTemplates("", record.SchemeID, "");
            if (templates == null || templates.Count(x => x.IsCurrentSchem) == 0)
            {
                throw new Exception("获取报告模板参数失败！");
            }
            var template = templates.First(x => x.IsCurrentSchem);
            sampleConclusion = $"依据《生活饮用水卫生标准》 GB 5749-2022，对检测样品进行卫生安全评价。本次检测样品所检测项目的检验结果{(record.TestedResult == 1 ? "符合" : "不符合")}《生活饮用水卫生标准》 GB 5749-2022。";
            var companyName = template.Params?.FirstOrDefault(x => x.VariableName == "$CompanyName")?.DefaultValue;
            if (string.IsNullOrWhiteSpace(companyName)) { companyName = "清源环境集团"; }
            var fileDir = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles", companyName, "export");
            var tempPath = Path.Combine(ConfigPath.Root, template.TemplatePath);
            if (!Directory.Exists(fileDir)) { Directory.CreateDirectory(fileDir); }
            var date = DateTime.Now;
            string fileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.docx";
            var title = Path.Combine(fileDir, fileName);
            string pdfFileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.pdf";
            var pdfTitle = Path.Combine(fileDir, pdfFileName);
            EnsureInsideDirectory(fileDir, title);
            EnsureInsideDirectory(fileDir, pdfTitle);
            if (isPdf)
            {
                if (File.Exists(pdfTitle))
                    File.Delete(pdfTitle);
            }
            else
            {
                if (File.Exists(title))
                    File.Delete(pdfTitle);
            }
            //表格
            List<RowInfo> RowInfos = new List<RowInfo>()
            {
                    new RowInfo
                    {
                        RowHeigh =600,
                        CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{"序号" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"指标名称（单位）" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"国家标准" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"化验结果" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"是否合格" },
                                FontSize = 11,
                            },
                        }
                    }
            };
            int rowIndex = 0;
            var remark = "";
            foreach (var item in details)
            {
                rowIndex++;
                string conclusion = item.TestedConclusion != null ? (item.TestedConclusion == 1 ? "合格" : "不合格") : "";
                remark = conclusion;
                string s;
                // Here '<=', '>=', '<' and '>' are put before the value, while '=' shows the value
                // alone.
                switch (item.TestedSymbol)
                {
                    case "<=":
                    case ">=":
                    case "<":
                    case ">":
                        s = item.TestedSymbol + item.TestedValue.ToString(); break;
                    case "=":
                        s = item.TestedValue.ToString(); break;
                    case "无":
                    case "有":
                    case "未检出":
                        s = item.TestedSymbol; break;
                    default:
                        s = item.TestedSymbol ?? item.TestedValue.ToString(); break;
                }
                RowInfos.Add(new RowInfo
                {
                    RowHeigh = 600,
                    CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{rowIndex.ToString()},
                                ParagraphAlignment = ParagraphAlignment.CENTER,
                                FontSize = 11
                            },
                            new CellInfo
                            {
                                Text = new List<string>{item.IndicatorName+(string.IsNullOrEmpty(item.IndicatorUnit)?"":"("+item.IndicatorUnit+")") },
                                FontSize = 11,
                                ParagraphAlignment = ParagraphAlignment.LEFT
                            },
                            new CellInfo
                            {
                                Text = new List<string>{item.Remark },
                                ParagraphAlignment = ParagraphAlignment.CENTER,
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{s },
                                ParagraphAlignment = ParagraphAlignment.CENTER,
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{remark },
                                ParagraphAlignment = ParagraphAlignment.CENTER,
                                FontSize = 11,
                            }
                        },
                });
            }

            //检测项目
            DataTable appxDt = null;
            // appxRowCount counts appendix body rows, so the second table's Rows equals header
            // plus data.
            int appxRowCount = 0;
            try
            {
                List<string> appxSqls = new List<string>();
                // accoutName is a comma list of account names. Each name is looked up in the
                // configuration table to find the table that stores it, with the array passed as a
                // Dapper list parameter.
                string sql = @"select 台账表名 from 工单台账模型配置表 where 台账名称 IN @names ";
                var nums = (await _dapper.QueryAsync<string>(sql, new { names = accoutName.Split(',') })).ToList();
                // One SELECT per returned table reads test item, method standard and equipment
                // from rows not marked deleted. UNION merges them and drops duplicate rows.
                // Example: two matching names give two SELECTs joined by UNION.
                nums.ForEach(it =>
                {
                    appxSqls.Add($@" select 检测项目,方法标准,仪器设备 from {it} where isnull(是否删除,0) = 0");
                });
                appxDt = await _dapper.QueryAsync(string.Join("\nUNION\n", appxSqls));
            }
            catch (Exception ex)
            {
                // Any failure in this lookup is logged to the third-party log. appxDt then stays
                // null, and the appendix table keeps only its header row.
                LogHelper.AddThirdLog("化验报告生成", null, false, "查询附件台账失败：" + ex.Message);
            }
            List<RowInfo> AppxinfosRow = new List<RowInfo>()
            {
                    new RowInfo
                    {
                        RowHeigh =600,
                        CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{"检测项目" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"方法标准" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"仪器设备" },
                                FontSize = 11,
                            },
                        }
                    }
            };
            // Values are read by column name through DBTool.ToString, in the same order as the
            // appendix header.
            if (appxDt != null && appxDt.Rows.Count > 0)
            {
                foreach (DataRow item in appxDt.Rows)
                {
                    appxRowCount++;
                    AppxinfosRow.Add(new RowInfo
                    {
                        RowHeigh = 600,
                        CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{DBTool.ToString(item["检测项目"])},
                                ParagraphAlignment = ParagraphAlignment.CENTER,
                                FontSize = 11
                            },
                            new CellInfo
                            {
                                Text = new List<string>{DBTool.ToString(item["方法标准"]) },
                                FontSize = 11,
                                ParagraphAlignment = ParagraphAlignment.LEFT
                            },
                            new CellInfo
                            {
                                Text = new List<string>{DBTool.ToString(item["仪器设备"]) },
                                ParagraphAlignment = ParagraphAlignment.CENTER,
                                FontSize = 11,
                            }
                        },

                    });
                }
            }


            //模板关键字替换
            List<TemplateReplaceM> templateReplace = null;
            // Same keys as GreateWaterTesteFormat, but both dates include the time as yyyy-MM-dd
            // HH:mm:ss.
            templateReplace = new List<TemplateReplaceM>
            {
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                            {"WaterSampleCode",record.RecordSampleCode },
                            {"WaterSamplePointName" ,record.SampleName },
                            {"WaterSampleName",record.BussinessType},
                            {"TestDate" ,record.TestedTime.HasValue?record.TestedTime.Value.ToString("yyyy-MM-dd HH:mm:ss"):""},
                            {"SampleDate" ,record.SampleTime.ToString("yyyy-MM-dd HH:mm:ss") },
                            {"Total" ,rowIndex.ToString() },
                            {"TestConclusion" ,record.TestedResult==null?"":(record.TestedResult.Value==1?"合格":"不合格")}
                        },
                        style = new Style
                        {
                            FontSize = 11,
                            UnderlinePatterns = UnderlinePatterns.Single
                        }
                    },
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                            {"TestResult" ,sampleConclusion }
                        },
                        style = new Style
                        {
                            FontSize = 12
                        }
                    }
            };
            //表格数据
            WordTable table = new WordTable
            {
                Rows = rowIndex + 1,
                Cols = 5,
                TotalWidth = 7000,
                ColWidths = new List<UInt64> { 80, 2450, 3370, 550, 550 },
                RowInfos = RowInfos
            };

            //检测项目
            WordTable appxtable = new WordTable
            {
                Rows = appxRowCount + 1,
                Cols = 3,
                TotalWidth = 7000,
                ColWidths = new List<UInt64> { 200, 3500, 3370 },
                RowInfos = AppxinfosRow
            };

            // The main table is generated with index 1 and the appendix with index 2, in that
            // order, after the placeholders are replaced.
            try
            {
                XWPFDocument doc = null;
                using (FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                {
                    doc = new XWPFDocument(fs);
                    doc.ReplaceTemplateKey(templateReplace);
                    doc.GenalrateWordTable(table, 1);
                    doc.GenalrateWordTable(appxtable, 2);
                }
                //创建写入workbook
                MemoryStream ms1 = new MemoryStream();
                doc.Write(ms1);
                FileStream file1 = new FileStream(title, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(file1);
                bw.Write(ms1.ToArray());
                bw.Dispose();
                file1.Dispose();
                doc.Close();
                ms1.Dispose();
                string pdfSource = title.Insert(title.Length - 5, "_temp");
                File.Copy(title, pdfSource);
                AsposeHelper.ToPdf(pdfSource, pdfTitle);
                File.Delete(pdfSource);
            }
            catch (Exception ex)
            {
                LogHelper.AddBussinessLog("化验报告生成", false, ex.Message, "");
                throw new Exception("编辑word文档失败");
            }
            if (isPdf)
            {
                return companyName + "/export/" + pdfFileName;
            }
            else
            {
                return companyName + "/export/" + fileName;
            }
        }

        /// <summary>
        /// 生成附件报告文件，excel转pdf,总体把excel转为pdf文件
        /// </summary>
        /// <returns></returns>
        public async Task<string> GreateAttReport(string fileName, bool isPdf)
        {
            // Without a PDF request, the stored attachment path is returned unchanged and no file
            // is touched.
            if (!isPdf) { return fileName; }
            // Paths are built under the upload folder of ConfigPath.Root. When that root is
            // absolute, Path.ChangeExtension already returns a full path, and Path.Combine returns
            // a rooted second argument as is, so newPath equals newFileName.
            string oldPath = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles", fileName);
            string newFileName = Path.ChangeExtension(oldPath, "pdf");
            string newPath = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles", newFileName);
            string uploadDir = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles");
            // Both paths must resolve inside the upload folder. This is checked before any
            // existing PDF is deleted.
            EnsureInsideDirectory(uploadDir, oldPath);
            EnsureInsideDirectory(uploadDir, newPath);
            if (File.Exists(newPath))
            {
                File.Delete(newPath);
            }
            // The extension is lower-cased, so '.DOCX' and '.XLS' convert too. Other extensions
            // are not converted, but the PDF name is still returned.
            var ext = Path.GetExtension(oldPath).ToLower();
            switch (ext)
            {
                case ".docx": AsposeHelper.ToPdf(oldPath, newPath); break;
                case ".xlsx":
                case ".xls":
                    FileTool.ExcelToPdf(oldPath, newPath); break;
            }
            var oldExt = "pdf";
            // Returns the relative name with its last extension swapped for pdf. Example:
            // 'a/b.xlsx' becomes 'a/b.pdf'. A name with no dot is returned unchanged.
            int i = fileName.LastIndexOf(".");
            return i >= 0 ? fileName.Substring(0, i) + '.' + oldExt : fileName;
        }

        /// <summary>
        /// Throws unless the fully resolved path starts with baseDir plus exactly one trailing
        /// separator, compared case-insensitively. The separator matters: for base C:\a\export, the
        /// path C:\a\export2\f.docx fails because it does not start with C:\a\export\. A path equal
        /// to the base itself also fails.
        /// </summary>
        private static void EnsureInsideDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("文件路径不合法！");
            }
        }

        #endregion

        #region 水质采样报告生成
        /// <summary>
        /// 水质采样报告生成
        /// </summary>
        /// <param name="recordID">记录ID</param>
        /// <param name="isPdf">是否生成pdf格式文件</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> GreateWaterReport(int recordID, bool isPdf)
        {
            //水质化验记录
            var record = await _db.Queryable<WaterSampleRecord>()
                                  .LeftJoin<RecordScheme>((a, b) => a.SchemeID == b.ID)
                                  .LeftJoin<WaterSampleAccount>((a, b, c) => a.PointID == c.ID)
                                  .Where((a, b, c) => !a.IsDel && a.ID == recordID)
                                  .Select((a, b, c) => new WaterSampleRecord
                                  {
                                      ID = a.ID,
                                      RecoreCode = a.RecoreCode,
                                      RecordSampleCode = a.RecordSampleCode,
                                      BussinessName = a.BussinessName,
                                      BussinessType = a.BussinessType,
                                      PointID = a.PointID,
                                      Unit = a.Unit,
                                      SampleName = c.SampleName,
                                      Sampler = a.Sampler,
                                      SchemeID = a.SchemeID,
                                      IsTested = a.IsTested,
                                      RecordTime = a.RecordTime,
                                      SampleTime = a.SampleTime,
                                      SchemeName = b.SchemeName,
                                      TestedBy = a.TestedBy,
                                      TestedResult = a.TestedResult,
                                      TestedTime = a.TestedTime,
                                      SchemeCode = b.SchemeCode,
                                      AttPath = a.AttPath,
                                      IsRemark = c.IsRemark
                                  }).FirstAsync();
            // Loads records like the other report methods and orders rows by Index. Attachment
            // records still go to GreateAttReport, but no-evaluation points are handled here
            // through isRemark instead of GreateNoRemarkReport.
            if (record == null)
            {
                throw new Exception("当前记录不存在！");
            }
            if (record.IsTested != 1)
            {
                throw new Exception("当前记录未化验！");
            }
            //水质化验记录明细
            var details = await _db.Queryable<WaterSampleResult>()
                                   .InnerJoin<StandardIndicators>((a, b) => b.ID == a.IndicatorID && a.RecordCode == record.RecoreCode && !a.IsDel)
                                   .Select((a, b) => new StandardIndicators
                                   {
                                       ID = a.ID,
                                       HigherValue = b.HigherValue,
                                       LowerValue = b.LowerValue,
                                       HighSign = b.HighSign,
                                       LowSign = b.LowSign,
                                       IndicatorID = b.ID,
                                       IndicatorCategory = b.IndicatorCategory,
                                       IndicatorBroadCategory = b.IndicatorBroadCategory,
                                       IndicatorName = b.IndicatorName,
                                       IndicatorUnit = b.IndicatorUnit,
                                       RecordTime = b.RecordTime,
                                       SchemeCode = b.SchemeCode,
                                       StandardValue = b.StandardValue,
                                       ValueType = b.ValueType,
                                       Remark = b.Remark,
                                       TestedSymbol = a.TestedSymbol,
                                       TestedConclusion = a.TestConclusion,
                                       TestedValue = a.TestedValue,
                                       Index = b.Index
                                   }).ToListAsync();
            if (!string.IsNullOrWhiteSpace(record.AttPath))
            {
                return await GreateAttReport(record.AttPath, isPdf);
            }
            if (details == null || details.Count == 0)
            {
                throw new Exception("无采样明细！");
            }
            details = details.OrderBy(x => x.Index).ToList();
            // isRemark is false only when the point's flag is exactly '否'. Null, empty or any
            // other value keeps evaluation on.
            bool isRemark = true;
            if (!string.IsNullOrEmpty(record.IsRemark) && record.IsRemark.Equals("否"))
            {
                isRemark = false;
            }

            var templates = await GetReportTemplates("", record.SchemeID, "");
            if (templates == null || templates.Count(x => x.IsCurrentSchem) == 0)
            {
                throw new Exception("获取报告模板参数失败！");
            }
            var template = templates.First(x => x.IsCurrentSchem);
            // Two template parameters are read. $CompanyName sets the folder and file names. A
            // non-empty default value of $TestedResult replaces the built conclusion sentence for
            // evaluated reports.
            var companyName = template.Params?.FirstOrDefault(x => x.VariableName == "$CompanyName")?.DefaultValue;
            var second = template.Params?.FirstOrDefault(x => x.VariableName == "$TestedResult")?.DefaultValue;
            string TestedResult = record.TestedResult == 1 ? "符合" : "不符合";
            string sampleConclusion = "";
            if (string.IsNullOrWhiteSpace(companyName)) { companyName = "清源环境集团"; }
            var fileDir = Path.Combine(ConfigPath.Root, "BufFile", "OutFiles", "UpLoadFiles", companyName, "export");
            var tempPath = "";
            // Evaluated reports use the scheme template's file. Otherwise the fixed no-evaluation
            // file is used and TemplateType is set to '2', which later selects the table call with
            // index 1.
            if (isRemark)
            {
                tempPath = Path.Combine(ConfigPath.Root, template.TemplatePath);
            }
            else
            {
                tempPath = Path.Combine(ConfigPath.Root, "CityInterface", "OfficeTemplate", "确山水利局", "榆林高新区水质化验报告模板_水源水.docx");
                template.TemplateType = "2";
            }

            if (!Directory.Exists(fileDir)) { Directory.CreateDirectory(fileDir); }
            var date = DateTime.Now;
            string fileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.docx";
            var title = Path.Combine(fileDir, fileName);
            string pdfFileName = $"{companyName}{date.Year}年{date.Month}月水质化验报告{record.RecordSampleCode}.pdf";
            var pdfTitle = Path.Combine(fileDir, pdfFileName);
            EnsureInsideDirectory(fileDir, title);
            EnsureInsideDirectory(fileDir, pdfTitle);
            if (isPdf)
            {
                if (File.Exists(pdfTitle))
                    File.Delete(pdfTitle);
            }
            else
            {
                if (File.Exists(title))
                    File.Delete(title);
            }


            //表格
            List<RowInfo> RowInfos = null;
            RowInfos = new List<RowInfo>()
            {
                    new RowInfo
                    {
                        RowHeigh =600,
                        CellInfos = new List<CellInfo>
                        {
                            new CellInfo
                            {
                                Text = new List<string>{"序号" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"指标名称（单位）" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"国家标准" },
                                FontSize = 11,
                            },
                            new CellInfo
                            {
                                Text = new List<string>{"化验结果" },
                                FontSize = 11,
                            }
                        }
                    }
            };
            // For evaluated reports, the header gains the fifth '是否合格' cell and the conclusion
            // comes from $TestedResult or the standard sentence. Otherwise the table keeps four
            // columns and uses the not-evaluated sentence.
            if (isRemark)
            {
                RowInfos.FirstOrDefault().CellInfos.Add(new CellInfo
                {
                    Text = new List<string> { "是否合格" },
                    FontSize = 11,
                });
                sampleConclusion = string.IsNullOrEmpty(second) ? $"依据《生活饮用水卫生标准》 GB 5749-2022，对检测样品进行卫生安全评价。本次检测样品所检测项目的检验结果{TestedResult}《生活饮用水卫生标准》 GB 5749-2022。" : second;
            }
            else
            {
                sampleConclusion = $"{record.BussinessType}未经净化处理，不能依据《生活饮用水卫生标准》 GB 5749-2022指标限值进行评价。检测结果只供参考。";
            }
            int rowIndex = 0;
            var remark = "";
            foreach (var item in details)
            {
                rowIndex++;
                string conclusion = item.TestedConclusion != null ? (item.TestedConclusion == 1 ? "合格" : "不合格") : "";
                remark = conclusion;
                string s;
                // Same symbol display as GreateWaterAppx: comparison symbols before the value, '='
                // alone with the value, word symbols alone, and a null symbol falls back to the
                // value.
                switch (item.TestedSymbol)
                {
                    case "<=":
                    case ">=":
                    case "<":
                    case ">":
                        s = item.TestedSymbol + item.TestedValue.ToString(); break;
                    case "=":
                        s = item.TestedValue.ToString(); break;
                    case "无":
                    case "有":
                    case "未检出":
                        s = item.TestedSymbol; break;
                    default:
                        s = item.TestedSymbol ?? item.TestedValue.ToString(); break;
                }
                RowInfos.Add(new RowInfo
                {
                    RowHeigh = 600,
                    CellInfos = new List<CellInfo>
                    {
                        new CellInfo
                        {
                            Text = new List<string>{rowIndex.ToString()},
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.IndicatorName+(string.IsNullOrEmpty(item.IndicatorUnit)?"":"("+item.IndicatorUnit+")") },
                            FontSize = 11,
                            ParagraphAlignment = ParagraphAlignment.LEFT
                        },
                        new CellInfo
                        {
                            Text = new List<string>{item.Remark },
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11,
                        },
                        new CellInfo
                        {
                            Text = new List<string>{s },
                            ParagraphAlignment = ParagraphAlignment.CENTER,
                            FontSize = 11,
                        },
                    },

                });
                // The conclusion cell is appended to the row just added, so body rows stay as wide
                // as the header in both modes.
                if (isRemark)
                {
                    RowInfos.LastOrDefault().CellInfos.Add(new CellInfo
                    {
                        Text = new List<string> { remark },
                        ParagraphAlignment = ParagraphAlignment.CENTER,
                        FontSize = 11,
                    });
                }
              
            }
            //模板关键字替换
            List<TemplateReplaceM> templateReplace = null;
            // WaterSampleName and SampleType both receive the business type, so templates using
            // either placeholder are filled. The second group also replaces CompanyName.
            templateReplace = new List<TemplateReplaceM>
            {
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                            {"WaterSampleCode",record.RecordSampleCode },
                            {"WaterSamplePointName" ,record.SampleName },
                            {"WaterSampleName",record.BussinessType},
                            {"SampleType",record.BussinessType},
                            {"TestDate" ,record.TestedTime.HasValue?record.TestedTime.Value.ToString("yyyy-MM-dd HH:mm:ss"):""},
                            {"SampleDate" ,record.SampleTime.ToString("yyyy-MM-dd HH:mm:ss") },
                            {"Total" ,rowIndex.ToString() },
                            {"TestConclusion" ,record.TestedResult==null?"":(record.TestedResult.Value==1?"合格":"不合格")}
                        },
                        style = new Style
                        {
                            FontSize = 11,
                            UnderlinePatterns = UnderlinePatterns.Single
                        }
                    },
                    new TemplateReplaceM
                    {
                        dic = new Dictionary<string, string>
                        {
                            {"CompanyName",companyName },
                            {"TestResult" ,sampleConclusion }
                        },
                        style = new Style
                        {
                            FontSize = 12
                        }
                    }
            };
            //表格数据
            WordTable table = new WordTable
            {
                Rows = rowIndex + 1,
                Cols = isRemark ? 5 : 4,
                TotalWidth = 7000,
                ColWidths = isRemark ? new List<UInt64> { 80, 2450, 3370, 550, 550 } : new List<UInt64> { 60, 2950, 2440, 550 },
                RowInfos = RowInfos
            };

            try
            {
                XWPFDocument doc = null;
                using (FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                {
                    doc = new XWPFDocument(fs);
                    doc.ReplaceTemplateKey(templateReplace);
                    // TemplateType '1' calls GenalrateWordTable without an index. '2', null and
                    // any other value pass 1.
                    switch (template.TemplateType)
                    {
                        case "1": doc.GenalrateWordTable(table); break;
                        case "2":
                        default: doc.GenalrateWordTable(table, 1); break;
                    }
                }
                //创建写入workbook
                MemoryStream ms1 = new MemoryStream();
                doc.Write(ms1);
                FileStream file1 = new FileStream(title, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(file1);
                bw.Write(ms1.ToArray());
                bw.Dispose();
                file1.Dispose();
                doc.Close();
                ms1.Dispose();
                string pdfSource = title.Insert(title.Length - 5, "_temp");
                File.Copy(title, pdfSource);
                AsposeHelper.ToPdf(pdfSource, pdfTitle);
                File.Delete(pdfSource);
            }
            catch (Exception ex)
            {
                LogHelper.AddBussinessLog("化验报告生成", false, ex.Message, "");
                throw new Exception("编辑word文档失败");
            }
            if (isPdf)
            {
                return companyName + "/export/" + pdfFileName;
            }
            else
            {
                return companyName + "/export/" + fileName;
            }
        }
        #endregion
    }
}
