/*
 * Manages inspection schemes: it creates, edits, lists, toggles and soft-deletes scheme rows, and
 * reads back their per-sensor check settings. A scheme's SchemeType string picks which of three
 * setting tables holds its rules: all devices of a type by tag name, one point-address version, or
 * chosen devices. The same three-way switch recurs in edit, read, device listing and job
 * execution. Editing registers a recurring job with an external scheduler over HTTP, and that
 * job's URL calls back into ExcutePatrolJob. ExcutePatrolJob checks recent real-time values
 * against the settings, stores the results, and appends a job-log row whose next run time comes
 * from NextTime.
 */
using Newtonsoft.Json;
using Panda.Common;
using Panda.ConfCenter;
using SqlSugar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Uses two data paths: the SqlSugar repositories for whole-entity inserts, updates and
    /// deletes, and the Dapper service for hand-written SQL over joined tables, scalar lookups and
    /// DataTable results.
    /// </summary>
    public class PatrolService : IPatrolService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IDapperService _dapper;
        /// <summary>
        /// Scheme rows; nearly every public method starts by loading one scheme through
        /// GetByIdAsync on this repository.
        /// </summary>
        private readonly ISqlSugarRepository<InspectionSchemeEntity> _scheme;
        /// <summary>
        /// Setting rows for the all-devices type, keyed by SchemeID and tag name; _addressConfig
        /// and _deviceConfig hold the version and device types, keyed by SchemeId.
        /// </summary>
        private readonly ISqlSugarRepository<ISensorConfigEntity> _sensorConfig;
        private readonly ISqlSugarRepository<IAddressEntryConfigEntity> _addressConfig;
        private readonly ISqlSugarRepository<IDeviceConfigEntity> _deviceConfig;
        /// <summary>
        /// Receives the per-reading results written by ExcutePatrolJob.
        /// </summary>
        private readonly ISqlSugarRepository<InspecRecordEntity> _record;
        /// <summary>
        /// Supplies the base URL for the scheduler calls and the device-type config whose table
        /// names are spliced into SQL text.
        /// </summary>
        private readonly IBusinessService _businessService;

        public PatrolService(IDapperService dapper, ISqlSugarRepository<InspectionSchemeEntity> scheme,
             ISqlSugarRepository<ISensorConfigEntity> sensorConfig, ISqlSugarRepository<IAddressEntryConfigEntity> addressConfig
            , ISqlSugarRepository<IDeviceConfigEntity> deviceConfig, ISqlSugarRepository<InspecRecordEntity> record, IBusinessService businessService)
        {
            _dapper = dapper;
            _scheme = scheme;
            _deviceConfig = deviceConfig;
            _sensorConfig = sensorConfig;
            _addressConfig = addressConfig;
            _businessService = businessService;
            _record = record;
        }
    /// <summary>
    /// 添加巡检方案
    /// </summary>
    /// <returns></returns>
        public async Task AddInspectionScheme(SchemeAdd edit)
        {
            // New schemes start enabled with only name, device type and creator; type, schedule
            // and sensor settings stay unset until EditInspectionScheme fills them and registers
            // the job.
            await _scheme.InsertAsync(new InspectionSchemeEntity()
            {
                CreateDate = DateTime.Now,
                Creator = edit.userId,
                SchemeName = edit.schemeName,
                DeviceType=edit.deviceType,
                Enable = 1
            });
        }

        public async Task EditInspectionScheme(SchemeInfo info)
        {
            // Fields are changed in memory first and are saved only inside the type branch's
            // transaction below.
            var model = await _scheme.GetByIdAsync(info.ID);
            if (model==null)
            {
                throw new Exception("巡检方案不存在");
            }

            model.SchemeType = info.schemeType;
            model.StartDate = info.startDate;
            model.EndDate = info.endDate;
            model.PushMode = info.pushMode;
            model.Pusher = info.pusher;
            model.PushGroup = info.pushGroup;
            model.SchemeName = info.schemeName;
            model.Unit = info.unit;
            model.Cycle = info.cycle;

            // These names feed the IN lists of the lookups below; a duplicate name in
            // sensorConfigs yields duplicate setting rows.
            var names = info.sensorConfigs.Select(w => w.sensorName).ToArray();

            // The branch follows the just-assigned info.schemeType, so changing type writes the
            // new type's table, and rows in the old type's table are not deleted here. An
            // unrecognised type matches no branch, writes nothing to the database, and still
            // reaches the scheduler step.
            if (model.SchemeType=="针对所有设备有效")
            {
                // All-devices settings are stored by tag name alone, so no lookup is needed; each
                // entry becomes one row.
                var configs = info.sensorConfigs.Select(w => new ISensorConfigEntity()
                {
                    SchemeID = model.ID,
                    ComputeMode = w.computeMode,
                    LowLimit = w.lowLimit,
                    HighLimit = w.highLimit,
                    NormalValue = w.normalValue,
                    SensorName = w.sensorName,
                    IsDel = 0
                }).ToList();
              // Update, delete and re-insert run together inside UseTranAsync, so the scheme and
              // its replaced settings are applied as one unit.
              var isApply =  await  _scheme.UseTranAsync(async ()=>{
                    await _scheme.UpdateAsync(model);
                    await _sensorConfig.DeleteAsync(w => w.SchemeID == model.ID);
                    await _sensorConfig.InsertRangeAsync(configs);
                });

            }
            else if (model.SchemeType == "针对特定版本有效")
            {
                // The version type requires FVersion and throws before anything is written.
                if (string.IsNullOrWhiteSpace(info.FVersion))
                {
                   throw new Exception("请选择指定的版本");
                }

                // Resolves sensor names to point-address entry ids within the chosen version and
                // the scheme's device type; names absent from that version return no row.
                var sql = @"select t.Id,t.名称 as [name] from  PointAddress pa
                               inner join PointAddressEntry t on t.版本Id =pa.Id
                               where pa.FVersion=@version and t.名称 in @sensors and FName=@deviceType";
                var tagValue= await _dapper.QueryAsync<Item>(sql,new {version=info.FVersion, sensors= names, deviceType=model.DeviceType } );

                // Inner join on name: a setting whose name found no entry is dropped, and a name
                // matching two entries yields two rows. For example, settings {A, B} with only A
                // found as entry 7 give one row for entry 7.
                var tagConfigs = info.sensorConfigs.Join(tagValue, c => c.sensorName, en => en.name, (c, en) => new IAddressEntryConfigEntity()
                {
                    pointAddressEntryID = en.id,
                    ComputeMode = c.computeMode,
                    LowLimit = c.lowLimit,
                    HighLimit = c.highLimit,
                    NormalValue = c.normalValue,
                    SchemeId = model.ID
                }).ToList();
               var isApply= await _scheme.UseTranAsync(async () => {
                    await _scheme.UpdateAsync(model);
                    await _addressConfig.DeleteAsync(w => w.SchemeId == model.ID);
                    await _addressConfig.InsertRangeAsync(tagConfigs);
                });
             

            }
            else if (model.SchemeType == "针对特定设备有效")
            {
                // The device type needs at least one device code; null or empty throws before
                // anything is saved.
                if (info.deviceCodes != null && info.deviceCodes.Any())
                {
                    // Returns one row per named sensor on each chosen station, so two devices and
                    // three names give up to six sensor ids.
                    string _sql = @"select sor.Id,sor.[name] from SCADA_Station sta
                               inner join SCADA_Sensor sor on sta.Id =sor.StationID
                               where sta.Code in @deviceCodes
                               and sor.[Name] in @sensors";
                    var tagValue = await _dapper.QueryAsync<Item>(_sql, new { deviceCodes= info.deviceCodes, sensors = names }); 

                    // Each matched sensor gets its own setting row copying the shared limits,
                    // which is why GetInspectionSchemeInfo groups them back into one entry per
                    // setting.
                    var tagConfigs = info.sensorConfigs.Join(tagValue, c => c.sensorName, en => en.name, (c, en) => new IDeviceConfigEntity()
                    {
                        sensorID = en.id,
                        ComputeMode = c.computeMode,
                        LowLimit = c.lowLimit,
                        HighLimit = c.highLimit,
                        NormalValue = c.normalValue,
                        SchemeId = model.ID
                    }).ToList();

                    var isApply = await _scheme.UseTranAsync(async () => {
                        await _scheme.UpdateAsync(model);
                        await _deviceConfig.DeleteAsync(w => w.SchemeId == model.ID);
                        await _deviceConfig.InsertRangeAsync(tagConfigs);
                    });

                    
                }
                else
                {
                    throw new Exception("请选择指定的设备");
                }
            }

            // Scheduler registration runs after the database write, and its failures are only
            // logged, so the edit stays saved even when no job was registered.
            try
            {
                string url =await _businessService.GetOcelotDownUrl();
                string addUrl = url + "/PandaOMS/OMS/MessageConfig/AddIISAgentConfig";
                AgentConfig agent = new AgentConfig();
                // The job name embeds the scheme id; DelInspectionScheme and
                // SettingInspectionSchemeState remove the job by rebuilding this same name, so the
                // three must stay in step.
                agent.Name = "巡检定时任务-方案" + model.ID;
                // Relative callback path the scheduler calls each interval; it runs
                // ExcutePatrolJob with isAuto at its default of true.
                agent.Url = "PandaMonitor/Monitor/Patrol/ExcutePatrolJob?schemeId=" + model.ID;
                agent.Absolute = false;
                agent.LoopMode = "ByLoop";
                agent.StartFrom = DBTool.ToDateString(model.StartDate, "yyyy-MM-dd HH:mm:ss");
                // Unit and Cycle become the loop unit and interval, the same pair NextTime uses to
                // predict the next run.
                agent.LoopUnit = model.Unit;
                agent.Interval = model.Cycle + "";
                agent.UsePostState = false;
                agent.AllowReentrant = false;
                agent.Timeout = 0;
                agent.Enabled = true;
                agent.AllowLog = true;
                // An open-ended scheme sends an empty end string.
                if (model.EndDate.HasValue)
                {
                    agent.EndAt = DBTool.ToDateString(model.EndDate, "yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    agent.EndAt = "";
                }

                string responseText = "";
                HttpHelper.HttpPost(addUrl, "", JsonConvert.SerializeObject(agent), ref responseText);

                // Looks for the newest log row that has not run yet (no latest execution time);
                // the code treats 0 as meaning no such row exists.
                var sql = $@"select top 1 ID  from 巡检_作业日志表 where 方案ID = {model.ID} and 最新执行时间 is null order by 录入时间 desc ";
                int id = await _dapper.ExecuteScalarAsync<int>(sql);
                // Without a pending row a new one is added; otherwise the newest pending row's
                // next time is refreshed, so repeated edits reuse it rather than adding another.
                // Example: Cycle 2, Unit "Hour", edited at 09:15 gives a next time of 11:15.
                if (id == 0)
                {
                    sql = $@"insert into 巡检_作业日志表 (方案ID,下次执行时间, 录入时间) values ({model.ID}, '{NextTime(model.Cycle, model.Unit, null)}'
                , getdate())";
                }
                else
                {
                    sql = $@"update 巡检_作业日志表 set 下次执行时间 = '{NextTime(model.Cycle, model.Unit, null)}' where ID = {id}";
                }

                await _dapper.ExecuteAsync(sql);

                LogHelper.Info($@"添加巡检job,调用地址{addUrl}, 接口返回：{responseText}");
                LogHelper.AddBussinessLog("添加巡检job", string.IsNullOrEmpty(responseText), responseText);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "巡检添加obj失败：");
            }
        }

        /// <summary>
        /// Adds Cycle units to time (now when null) and formats the result. For example, Cycle 15,
        /// Unit "Minute" and time 08:50:00 give 09:05:00. Units other than Minute, Hour, Day and
        /// Second return an empty string, which callers splice into SQL unchanged.
        /// </summary>
        public string NextTime(int CyCle, string Unit, DateTime? time)
        {
            if (time == null)
            {
                time = DateTime.Now;
            }
            switch (Unit)
            {
                case "Minute":
                    return DBTool.ToDateString(time.Value.AddMinutes(CyCle), "yyyy-MM-dd HH:mm:ss");
                case "Hour":
                    return DBTool.ToDateString(time.Value.AddHours(CyCle), "yyyy-MM-dd HH:mm:ss");
                case "Day":
                    return DBTool.ToDateString(time.Value.AddDays(CyCle), "yyyy-MM-dd HH:mm:ss");
                case "Second":
                    return DBTool.ToDateString(time.Value.AddSeconds(CyCle), "yyyy-MM-dd HH:mm:ss");
                default:
                    return "";
            }
        }

        public async Task<PatrolDevices> GetSchemeDevices(int schemeId)
        {
            var model  = await _scheme.GetByIdAsync(schemeId);
            if (model == null)
            {
                throw new Exception("未查询到该方案id！");
            }
            // The device-type config supplies the account table name spliced into the query; a
            // missing config throws.
            var config = await _businessService.GetSelfDeviceTypeConfig(model.DeviceType);
            if (config == null)
            {
                throw new Exception("未查询到对应的设备台账信息！");
            }
            string sql = "";
            // Each branch joins the scheme's setting table through sensors and stations to the
            // account table, skipping soft-deleted settings, stations and accounts. DISTINCT gives
            // one row per device however many tags match. An unknown type leaves sql empty, which
            // throws below.
            switch (model.SchemeType)
            {
                case "针对所有设备有效":
                    sql = $@"SELECT DISTINCT sta.code,account.设备名称 Name,account.设备简称 ShortName, account.坐标位置 point, account.风貌图 picImage
                            FROM [巡检_设备类型配置表] c 
                            INNER JOIN PointAddressEntry t on c.标签名 = t.名称
                            INNER JOIN SCADA_Sensor sen on  t.ID = sen.PointAddressID
                            INNER JOIN SCADA_Station sta on sen.StationID = sta.ID
                            INNER JOIN {config.AccountTableName} account on account.编码 = sta.code
                            WHERE c.是否删除=0 AND ISNULL(sta.是否删除,0)=0 AND ISNULL(account.是否删除,0)=0 AND c.方案Id =@id";
                    break;
                case "针对特定版本有效":
                    sql = $@"SELECT DISTINCT sta.code, account.设备名称 Name,account.设备简称 ShortName, account.坐标位置 point, account.风貌图 picImage  
                               FROM [dbo].[巡检_地址方案配置表] c
                               INNER JOIN PointAddressEntry t on c.pointAddressEntryId = t.Id
                               INNER JOIN SCADA_Sensor sen on t.ID = sen.PointAddressID
							   INNER JOIN SCADA_Station sta on sta.ID = sen.StationID
                               INNER JOIN {config.AccountTableName} account on account.编码 = sta.code
                               WHERE c.是否删除=0 AND ISNULL(sta.是否删除,0)=0 AND ISNULL(account.是否删除,0)=0 AND 方案ID = @id";
                    break;
                case "针对特定设备有效":
                    sql = $@"SELECT DISTINCT sta.CODE ,account.设备名称 Name,account.设备简称 ShortName, account.坐标位置 point, account.风貌图 picImage 
                               FROM 巡检_传感器配置表 c
                               INNER JOIN SCADA_Sensor sensor on c.sensorId = sensor.Id
                               INNER JOIN SCADA_Station sta on sensor.StationId = sta.Id
                               INNER JOIN {config.AccountTableName} account on account.编码 = sta.code
                               WHERE c.是否删除=0 AND ISNULL(sta.是否删除,0)=0 AND ISNULL(account.是否删除,0)=0 AND c.方案Id =@id";
                    break;
            }

            if (sql == "")
            {
                throw new Exception("方案类型错误！");
            }
            var info = new PatrolDevices
            {
                DeviceType = model.DeviceType
            };
            // Only the scheme id is a bound parameter; the account table name is already in the
            // text.
            info.Devices = await _dapper.QueryAsync<PatrolDevice>(sql,new {id= schemeId });
            return info;
        }


        /// <summary>
        /// The early checks (missing scheme, missing device-type config, unknown type or no
        /// settings) return quietly instead of throwing, and no log row is written in those cases.
        /// isAuto false marks a manual run and changes how the next time is computed.
        /// </summary>
        public async Task ExcutePatrolJob(int schemeId, bool isAuto=true)
        {
            var model = await _scheme.GetByIdAsync(schemeId);
            if (model == null)
            {
                return;
            }
            // dt stamps every record; on manual runs it is later replaced as the base for the next
            // time, while time below keeps the real run time.
            DateTime dt = DateTime.Now;
            var config = await _businessService.GetSelfDeviceTypeConfig(model.DeviceType);
            if (config == null)
            {
                return;
            }
            string sql = "";
            // Each query returns one row per station, sensor and setting, carrying the station
            // code, tag name and check rule used to match real-time columns.
            switch (model.SchemeType)
            {
                case "针对所有设备有效":
                    sql = @"select sta.code, sen.id sensorId,c.ID SettingID, c.标签名 name, 取值类型 type, 低限 low, 高限 high, 正常值 value  from
                            [巡检_设备类型配置表] c 
                            inner join PointAddressEntry t on c.标签名 = t.名称
                            inner join SCADA_Sensor sen on  t.ID = sen.PointAddressID
                            inner join SCADA_Station sta on sen.StationID = sta.ID
                             where c.是否删除=0 and c.方案Id =@id";
                    break;
                case "针对特定版本有效":
                    sql = @"select sta.code, t.名称 name, sen.ID sensorID ,c.取值类型 as type,c.ID SettingID,
                               c.低限 as low,c.高限 as high,c.正常值 as value
                               from [dbo].[巡检_地址方案配置表] c
                               inner join PointAddressEntry t on c.pointAddressEntryId = t.Id
                               inner join SCADA_Sensor sen on t.ID = sen.PointAddressID
							   inner join SCADA_Station sta on sta.ID = sen.StationID
                               where c.是否删除=0 and 方案ID = @id";
                    break;
                case "针对特定设备有效":
                    sql = @"select sta.CODE ,t.名称 name , sensor.ID sensorID, c.ID SettingID,
                               c.取值类型 as type,
                               c.低限 as low,c.高限 as high,c.正常值 as value
                               from 巡检_传感器配置表 c
                               inner join  SCADA_Sensor sensor on c.sensorId = sensor.Id
                                inner join PointAddressEntry t on  t.ID = sensor.PointAddressID
                               inner join SCADA_Station sta on sensor.StationId = sta.Id
                               where c.是否删除=0 and c.方案Id =@id";
                    break;
            }
            if (sql == "")
            {
                return;
            }
            var list = await _dapper.QueryAsync<PatrolJobModel>(sql,new {id=schemeId });

            if (!list.Any())
            {
                return;
            }
            // Each distinct tag name becomes a bracketed column of the device type's real-time
            // table, so every tag name must exist as a column there for the query to run.
            var cols = list.Select(x => x.name).Distinct().ToList();
            // Only rows updated in the last ten minutes are read, so a device whose data is older
            // gets no records this run.
            sql = @"select " + string.Join(",", cols.Select(QuoteColumnName)) + ", 更新时间,设备编码 from " + config.RealTimeTableName + " where 更新时间 >= '" + DBTool.ToDateString(DateTime.Now.AddMinutes(-10), "yyyy-MM-dd HH:mm:ss") + "'";
            // All-devices schemes read every recent row, and the other types restrict rows to
            // station codes from their settings. deviceCodes is passed in both cases but unused in
            // the first.
            if (model.SchemeType != "针对所有设备有效")
            {
                sql += " and 设备编码 in @deviceCodes";
            }

            DataTable dt_org = await _dapper.QueryAsync(sql, new { deviceCodes = list.Select(x => x.code).Distinct().ToArray() });

            List<InspecRecordEntity> result = new List<InspecRecordEntity>();
            // Each row and tag pair is matched to a setting by station code and tag name, and
            // pairs without a setting produce nothing. A device with two recent rows gets two sets
            // of records.
            foreach (DataRow row in dt_org.Rows)
            {
                foreach (string col in cols)
                {
                    InspecRecordEntity info = new InspecRecordEntity();
                    info.Code = row["设备编码"].ToString();
                    info.SchemeId = schemeId;
                    PatrolJobModel job = list.FirstOrDefault(x => x.code == info.Code && x.name == col);
                    if (job != null)
                    {
                        info.SensorID = job.sensorId;
                        info.Value = row[col].ToString();
                        info.SettingID = job.SettingID;
                        info.RecordTime = DBTool.ToDateString(dt, "yyyy-MM-dd HH:mm:ss");
                        // An empty reading is stored with no check run and Result left unassigned.
                        if (string.IsNullOrWhiteSpace(info.Value))
                        {
                            result.Add(info);
                            continue;
                        }
                        else
                        {
                            // Limit mode example with high 10 and low 2: reading "5" passes both
                            // steps (5 <= 10, then true && 5 >= 2). Reading "12" fails the high
                            // step, and the low step keeps false because it ANDs the earlier
                            // result. With only low set, the !HasValue test makes the high part
                            // true. With neither limit set, Result is never assigned.
                            if (job.type == "限值指标")
                            {
                                if (job.high.HasValue)
                                {
                                    info.Result = DBTool.ToFloat(info.Value) <= job.high.Value;
                                }
                                if (job.low.HasValue)
                                {
                                    info.Result = (!job.high.HasValue || info.Result) && DBTool.ToFloat(info.Value) >= job.low.Value;
                                }
                            }
                            else
                            {
                                // Other modes pass when job.value contains the reading text.
                                info.Result = job.value.Contains(info.Value);
                            }

                            result.Add(info);
                            continue;
                        }
                    }
                }
            }

            // Records go in one batch insert only when any exist; the log row below is written
            // even for zero records.
            if (result.Count > 0)
            {
                await _record.InsertRangeAsync(result);
            }

            string time = DBTool.ToDateString(dt, "yyyy-MM-dd HH:mm:ss");
            // Manual runs base the next time on the latest stored next time instead of now. For
            // example, a stored 10:00 with Cycle 1 "Hour" writes 11:00. With no stored time, dt
            // stays the run time.
            if (!isAuto)
            {
                sql = $@"select top 1 下次执行时间 from 巡检_作业日志表 where 方案ID ={model.ID} order by 下次执行时间 desc";
                DateTime? nextTime = await _dapper.ExecuteScalarAsync<DateTime?>(sql);
                if (nextTime != null)
                {
                    dt = nextTime.Value;
                }
            }
            // Each run appends a new log row. The abnormal count is records whose Result is false
            // and the normal count those true, so the two sum to the total; 5 records with 3
            // passing give 5, 2 and 3.
            sql = $@"insert into 巡检_作业日志表 (方案ID,最新执行时间, 下次执行时间, 总数,异常数, 正常数, 是否自动, 录入时间) values 
                ({model.ID}, '{time}', '{NextTime(model.Cycle, model.Unit, dt)}', {result.Count},{result.Count(x => !x.Result)}, {result.Count(x => x.Result)},
                {(isAuto ? 1 : 0)}, getdate())";

            await _dapper.ExecuteAsync(sql);


        }

        /// <summary>
        /// Brackets a name for SQL Server and doubles any closing bracket, so "a]b" becomes
        /// "[a]]b]" and null becomes "[]".
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        public async Task<IEnumerable<PatrolJobLog>> GetPatrolJobLogs(string schemeIds)
        {
            // row_number per scheme, ordered by next time descending, keeps only the newest log
            // row; the inner join leaves out schemes that have no log row yet.
            string sql = @"select s.方案名称 schemeName, s.id schemeId,   CONVERT(varchar(100), 最新执行时间, 20) lastExcuteTime, 
                        CONVERT(varchar(100), 下次执行时间, 20) nextExcuteTime,
                        总数 total, 异常数 notPassCount, 正常数  passCount ,备注 remark, 是否自动 isAuto,  CONVERT(varchar(100), 录入时间, 20) recordTime from  [巡检_方案配置表] s 
                        inner join 
                        (select * from (select row_number() over(partition by 方案ID order by 下次执行时间 desc) as num, * from 巡检_作业日志表 ) t where t.num = 1) 
                        j on s.ID = j.方案ID";
            // The IN filter is added only for non-blank input; otherwise every scheme that has a
            // log row is returned.
            if (!string.IsNullOrWhiteSpace(schemeIds))
            {
                sql += $" where s.id in @schemeIds";
            }
         return  await _dapper.QueryAsync<PatrolJobLog>(sql, new {schemeIds= schemeIds.ToStringArray() });

        }

        public async Task<List<SchemeListResult>> GetInspectionSchemeList(string schemeName)
        {
            // Soft-deleted schemes are always excluded; a non-blank name adds a substring match.
            System.Linq.Expressions.Expression<Func<InspectionSchemeEntity, bool>> where = null;
            if (!string.IsNullOrWhiteSpace(schemeName))
            {
                where = w => w.IsDel == 0 && w.SchemeName.Contains(schemeName);
            }
            else
            {
                where = w => w.IsDel == 0;
            }

            var zqJobs = await this._scheme.GetListAsync(where);
            // Groups schemes by device type in sorted order, then each group lists its schemes'
            // id, name and enable flag.
            var result = zqJobs.GroupBy(w=>w.DeviceType).Select(w=>new SchemeListResult()
            {
                deviceType=w.Key
            }).OrderBy(w=>w.deviceType).ToList();
            foreach (var item in result)
            {
                item.schemeInfos = zqJobs.Where(w=>w.DeviceType==item.deviceType).Select(w=>new SchemeMain()
                {
                    ID=w.ID,
                     enable=w.Enable,
                      schemeName=w.SchemeName
                }).ToList();
            }
            return result;

        }

        /// <summary>
        /// Soft delete: the row is kept with IsDel set, then the scheduler job is removed by the
        /// name it was registered under.
        /// </summary>
        public async Task DelInspectionScheme(int id)
        {
            var model = await _scheme.GetByIdAsync(id);
            if (model==null)
            {
                throw new Exception("巡检方案不存在");
            }
            model.IsDel = 1;
               await _scheme.UpdateAsync(model);

            // The delete call's response is only logged; a failed HTTP delete does not undo the
            // soft delete already saved.
            string url = await _businessService.GetOcelotDownUrl();
            string deleteUrl = url + "/PandaOMS/OMS/MessageConfig/DeleteIISAgentConfig?agentName=" + "巡检定时任务-方案" + model.ID;
            string responseText = "";
            HttpHelper.HttpGet(deleteUrl, "", ref responseText);
            LogHelper.Info($@"删除巡检job,调用地址{deleteUrl}, 接口返回：{responseText}");

        }

        /// <summary>
        /// Rebuilds the SchemeInfo shape that EditInspectionScheme accepts, reading settings from
        /// the table the scheme's type selects; an unknown type returns the scheme fields with no
        /// settings.
        /// </summary>
        public async Task<SchemeInfo> GetInspectionSchemeInfo(int id)
        {
            var model = await _scheme.GetByIdAsync(id);
            if (model == null)
            {
                throw new Exception("巡检方案不存在");
            }
            var info = new SchemeInfo();
            info.ID = model.ID;
            info.schemeName = model.SchemeName;
            info.schemeType = model.SchemeType;
            info.startDate = model.StartDate;
            info.endDate = model.EndDate;
            info.unit = model.Unit;
            info.pushMode = model.PushMode;
            info.pusher = model.Pusher;
            info.pushGroup = model.PushGroup;

           
            info.cycle = model.Cycle;
            

            if (model.SchemeType == "针对所有设备有效")
            {
                string sql = @"select 标签名 as sensorName,取值类型 as computeMode,
                               低限 as lowLimit,高限 as highLimit,正常值 as normalValue
                               from [dbo].[巡检_设备类型配置表] 
                               where 是否删除=0 and 方案ID = @id";
                var configs = await _dapper.QueryAsync<SchemeSensor>(sql,new { id=id });

                info.sensorConfigs = configs.ToList();
            }
            else if (model.SchemeType == "针对特定版本有效")
            {
                string sql = @"select pa.FVersion,t.名称 as sensorName,c.取值类型 as computeMode,
                               c.低限 as lowLimit,c.高限 as highLimit,c.正常值 as normalValue
                               from [dbo].[巡检_地址方案配置表] c
                               inner join PointAddressEntry t on c.pointAddressEntryId = t.Id
                               inner join PointAddress pa on t.版本Id =pa.Id
                               where c.是否删除=0 and 方案ID = @id";
                var configs = await _dapper.QueryAsync<VersionConfig>(sql,new{id=id });

                info.sensorConfigs = configs.Select(w=>new SchemeSensor
                {
                    sensorName=w.sensorName,
                    computeMode=w.computeMode,
                    lowLimit=w.lowLimit,
                    highLimit=w.highLimit,
                    normalValue=w.normalValue
                }).ToList();
                // FVersion comes from the first row and is null when the scheme has no version
                // settings. Saving through EditInspectionScheme filters on one version, so rows
                // saved that way share it.
                info.FVersion= configs.FirstOrDefault()?.FVersion;


             
            }
            else if (model.SchemeType == "针对特定设备有效")
            {
                string sql = @"select sta.CODE as deviceCode,t.名称 as sensorName,
                               c.取值类型 as computeMode,
                               c.低限 as lowLimit,c.高限 as highLimit,c.正常值 as normalValue
                               from 巡检_传感器配置表 c
                               inner join  SCADA_Sensor sensor on c.sensorId = sensor.Id
                               inner join SCADA_Station sta on sensor.StationId = sta.Id
                               inner join PointAddressEntry t on  t.ID = sensor.PointAddressID
                               where c.是否删除=0 and c.方案Id =@id";

                var configs = await _dapper.QueryAsync<DeviceConfig>(sql, new { id=id});

                // Per-device rows with identical name and limits collapse into one setting, and
                // device codes are de-duplicated, undoing the per-sensor fan-out done on save.
                info.sensorConfigs = configs.GroupBy(w=>new {w.sensorName,w.computeMode,w.lowLimit,w.highLimit,w.normalValue }).Select(w=>new SchemeSensor
                {
                    sensorName = w.Key.sensorName,
                    computeMode = w.Key.computeMode,
                    lowLimit = w.Key.lowLimit,
                    highLimit = w.Key.highLimit,
                    normalValue = w.Key.normalValue
                }).ToList();
                info.deviceCodes = configs.GroupBy(w => w.deviceCode).Select(w => w.Key).ToArray();


            }
            return info;
        }

        public async Task SettingInspectionSchemeState(int id)
        {
            var model = await _scheme.GetByIdAsync(id);
            if (model == null)
            {
                throw new Exception("巡检方案不存在");
            }
            // Any nonzero Enable becomes 0, and 0 becomes 1.
            model.Enable=model.Enable==0? 1:0;

            // Disabling removes the scheduler job by name before saving. Enabling only saves the
            // flag and registers no job here; a new job is registered by EditInspectionScheme.
            if (model.Enable == 0)
            {
                string url = await _businessService.GetOcelotDownUrl();
                string deleteUrl = url + "/PandaOMS/OMS/MessageConfig/DeleteIISAgentConfig?agentName=" + "巡检定时任务-方案" + model.ID;
                string responseText = "";
                HttpHelper.HttpGet(deleteUrl, "", ref responseText);
                LogHelper.Info($@"删除巡检job,调用地址{deleteUrl}, 接口返回：{responseText}");
            }

            await _scheme.UpdateAsync(model);
        }

        public async Task<PagedList<PatrolRecord>> GetPartrolRecordList(Q_PatrolRecord q)
        {
            // The record query text comes from PatrolSql, and pages are sorted newest recordTime
            // first.
            string sql = PatrolSql.GetPatrolRecordSql(q);


            return await _dapper.QueryPageAsync<PatrolRecord>(sql, " recordTime desc", q.pageIndex, q.pageSize,new {schemeName=q.schemeName.ToStringArray()});
        }
        public async Task<FileStreamInfo> ExportPartrolRecordList(Q_PatrolRecord q)
        {
            string sql = PatrolSql.GetPatrolRecordSql(q, true);

            // The whole result is loaded before the 60000-row limit is checked.
            DataTable dt = await _dapper.QueryAsync(sql, new { schemeName = q.schemeName.ToStringArray() });

            FileStreamInfo info = new FileStreamInfo();
            if (dt.Rows.Count > 60000)
            {
                throw new Exception("超出最大支持导出数据条数");
            }
            string fileName = "巡检日志" + DateTime.Now.ToString("yyyyMMdd");
            string tmpFile = ExcelHelper.Export2Excel(dt, fileName, ConfigPath.CityTempSolutionPath);
            // The stream is returned open for the caller to read and dispose; this method neither
            // closes it nor deletes the temporary file.
            FileStream fs = new FileStream(Path.Combine(ConfigPath.CityTempSolutionPath,tmpFile), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            info.fileName = fileName + ".xls";
            info.stream = fs;

            return info;
        }


        public async Task<List<PatrolDetail>> GetPatrolRecordDetail(Q_PatrolDetail q)
        {
            InspectionSchemeEntity model = await _scheme.GetByIdAsync(q.schemeId);
            if (model == null)
            {
                throw new Exception("未查询到该方案id！");
            }
           var config=await _businessService.GetSelfDeviceTypeConfig(model.DeviceType);
            if (config==null)
            {
                throw new Exception("未查询到对应的设备台账信息！");
            }
            // Records are joined to their setting through a union of the three setting tables
            // keyed by scheme and setting id, so the rule shown is the one the record was checked
            // against. The device name prefers the short name when it is non-empty. Only records
            // with exactly this record time are returned.
            string sql = $@"select distinct CASE WHEN ISNULL(account.设备简称,'') != '' THEN account.设备简称 ELSE account.设备名称 END AS deviceName, r.code deviceCode, sen.name tagName, r.sensorID tagId, r.结果 result, r.值 realValue,
	                        c.取值类型 computeMode, c.正常值 normalValue, c.低限 lowLimit, c.高限 highLimit from [巡检_记录表] r 
	                        left join 巡检_方案配置表 s on r.方案ID = s.ID
	                        inner join SCADA_Station sta on r.CODE = sta.code
                            INNER JOIN {config.AccountTableName} account on account.编码 = sta.code
	                        inner join SCADA_Sensor sen on sen.ID = r.sensorID
	                        inner join 
	                         ( 	select 方案ID,ID 配置ID,取值类型 ,正常值 , 低限 ,高限 ,标签名 sensor from 巡检_设备类型配置表
		                        union
		                        select 方案ID,ID 配置ID,取值类型,正常值 , 低限 ,高限, convert(varchar(50),pointAddressEntryID) sensor from 巡检_地址方案配置表 
		                        union
		                        select 方案ID,ID 配置ID,取值类型,正常值 , 低限 ,高限,convert(varchar(50),sensorid) sensor from 巡检_传感器配置表 
	                         )
	                         c on c.方案ID = s.ID and r.配置ID = c.配置ID
	                        where r.方案ID = {q.schemeId} and 记录时间 = '{DBTool.ToDateString(q.recordTime, "yyyy-MM-dd HH:mm:ss")}' ";





            // Optional filters append IN lists, and one device-name list matches either the full
            // or the short name.
            if (!string.IsNullOrWhiteSpace(q.deviceName))
            {
                sql += " and (account.设备名称 in @deviceName or account.设备简称 in @deviceName)";
            }
            if (!string.IsNullOrWhiteSpace(q.sensorName))
            {
                sql += " and sen.name in @sensorName";
            }
            // A null result filter returns both passed and failed records.
            if (q.result!=null)
            {
                sql += " and r.结果 = " + (q.result.Value ? 1 : 0);
            }

            IEnumerable<PatrolDetailTm> patrolDetails =await _dapper.QueryAsync<PatrolDetailTm>(sql,new { deviceName= q.deviceName.ToStringArray(),sensorName= q.sensorName.ToStringArray() });
            List<PatrolDetail> result = new List<PatrolDetail>();
            if (!patrolDetails.Any())
            {
                return result;
            }
      

            // Builds one entry per device with its tags listed; notPassCount is derived as total
            // minus passCount.
            foreach (var item in patrolDetails.GroupBy(x => new { x.deviceCode, x.deviceName }))
            {
                PatrolDetail info = new PatrolDetail() { deviceName = item.Key.deviceName, deviceCode = item.Key.deviceCode };

                info.tags.AddRange(item.Select(x => new TagDetail()
                {
                    tagId = x.tagId,
                    tagName = x.tagName,
                    computeMode = x.computeMode,
                    highLimit = x.highLimit,
                    lowLimit = x.lowLimit,
                    normalValue = x.normalValue,
                    realValue = x.realValue,
                    result = x.result
                }).ToList());




                info.total = info.tags.Count;
                info.passCount = info.tags.Count(x => x.result);
                info.notPassCount = info.total - info.passCount;
               result.Add(info);

            }




            return result;
        }
    }
}
