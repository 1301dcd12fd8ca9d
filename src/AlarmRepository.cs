/*
 * Builds and runs one SQL query over the open alarm table for two entry points, a full list and a
 * sorted page. BuildSql first asks the business service for the device type configs and unions
 * their account tables into a station subquery; with no account table it returns a null query,
 * which both callers turn into an empty result. Filters are appended as text fragments whose
 * values travel in one anonymous parameter object given to the Dapper service. After each query,
 * SetMsg composes every row's Msg from its station name and alarm text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 报警仓储: the open alarms of 报警_记录表_实时表 with their scheme, rule line, device, sensor and
    /// feedback.
    /// </summary>
    public class AlarmRepository : BaseRepository<AlarmSchemeConfig>, IAlarmRepository, IScopedAutoDIable
    {
        /// <summary>
        /// Runs the built SQL: a plain query for the full list, a paged query for the page.
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// Supplies the device type configs whose account tables name the stations, and the
        /// permission SQL of a user.
        /// </summary>
        private readonly IBusinessService _businessService;

        public AlarmRepository(ISqlSugarClient db, IDapperService dapperService, IBusinessService businessService) : base(db)
        {
            _dapperService = dapperService;
            _businessService = businessService;
        }

        /// <summary>
        /// Nothing in this program calls it.
        /// </summary>
        public Task<IEnumerable<AlarmSchemeConfig>> GetAlarmSchemeConfigListAsync(List<string> deviceTypeList, string alarmType, string name)
        {
            throw new NotSupportedException("IAlarmRepository.GetAlarmSchemeConfigListAsync: nothing in this program calls it");
        }

        /// <summary>
        /// 即席查询告警信息: the open alarms of the device types, levels and alarm kinds, newest first.
        /// </summary>
        public async Task<List<AlarmRecord>> GetAlarmRealTime(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess)
        {
            // All-false flags and a null name leave out the followed-station, station-name and
            // feedback filters, and put null in the Marks column.
            var (sql, param) = await BuildSql(deviceType, level, type, userID, dateFrom, dateTo, code, userAccess, false, false, null, false);
            // A null query means no config names an account table, so there is no station source
            // to join; an empty list comes back instead.
            if (sql == null)
            {
                return new List<AlarmRecord>();
            }
            // BuildSql returns the query without an order. StartTime is text in style 120
            // (yyyy-mm-dd hh:mi:ss), so text order matches time order.
            var records = (await _dapperService.QueryAsync<AlarmRecord>(sql + " order by StartTime desc", param)).ToList();
            records.ForEach(SetMsg);
            return records;
        }

        /// <summary>
        /// 即席查询告警信息(分页): as GetAlarmRealTime, also filtered by followed stations, station
        /// name and feedback, sorted by an AlarmRecord field (default StartTime desc) and paged.
        /// </summary>
        public async Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess, bool isFocus, int pageIndex, int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack)
        {
            var (sql, param) = await BuildSql(deviceType, level, type, userID, dateFrom, dateTo, code, userAccess, isFocus, isMarks, name, isIgnoreAlertFeedBack);
            if (sql == null)
            {
                // The empty page keeps the requested index and size and reports a total of 0.
                return new PagedList<AlarmRecord>(new List<AlarmRecord>(), pageIndex, pageSize, 0);
            }
            var orderBy = "StartTime desc";
            // sortFields is matched case-insensitively against AlarmRecord property names, so only
            // a real column alias reaches the ORDER BY text; Records is skipped because the query
            // has no such column. Example: sortFields "levEL" with direction "DESC" gives "Level
            // desc"; a blank or unknown name keeps "StartTime desc".
            var field = typeof(AlarmRecord).GetProperties().FirstOrDefault(p => p.Name != nameof(AlarmRecord.Records) && p.Name.Equals(sortFields, StringComparison.OrdinalIgnoreCase));
            if (field != null)
            {
                // Any direction other than "desc" in any case, null included, sorts ascending.
                orderBy = field.Name + (string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase) ? " desc" : " asc");
            }
            var result = await _dapperService.QueryPageAsync<AlarmRecord>(sql, orderBy, pageIndex, pageSize, param);
            result.list.ForEach(SetMsg);
            return result;
        }

        private static void SetMsg(AlarmRecord record)
        {
            // The station name and the text are joined with no separator, and the custom content
            // wins unless it is null or whitespace. Example: StaName "P_C", CustomContent "",
            // Content "high" gives "P_Chigh".
            record.Msg = record.StaName + (string.IsNullOrWhiteSpace(record.CustomContent) ? record.Content : record.CustomContent);
        }

        /// <summary>
        /// The alarm query and its parameters; a null query when no device type is configured.
        /// Alarm kinds map to the rule's 取值方式: 阈值报警 直接取值, 突变报警 取变化率/取变化量, 状态报警 取是否,
        /// anything else is taken as a 取值方式 itself. The device name is "parent_child".
        /// </summary>
        private async Task<(string sql, object param)> BuildSql(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code,
            bool userAccess, bool isFocus, bool isMarks, string name, bool isIgnoreAlertFeedBack)
        {
            var configs = await _businessService.GetDeviceTypeConfigList();
            // Each distinct nonblank account table becomes one select of code, display name (the
            // short name when set, else the full name) and parent code over undeleted rows;
            // Distinct keeps a table shared by several device types from being unioned twice.
            var accounts = (configs ?? new List<IotDeviceTypeConfig>()).Select(x => x.AccountTableName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct()
                .Select(x => $"select 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END 设备名称,父设备编码 from {x} where isnull(是否删除,0)=0")
                .ToList();
            if (accounts.Count == 0)
            {
                return (null, null);
            }
            // type, level and deviceType are split without a null check, so each must be given.
            // Each alarm kind becomes the 取值方式 values stored in the rule tables. Example:
            // "阈值报警,突变报警" gives 直接取值, 取变化率 and 取变化量.
            var types = new List<string>();
            foreach (var item in type.Split(','))
            {
                if (item == "阈值报警")
                    types.Add("直接取值");
                else if (item == "突变报警")
                    types.AddRange(new[] { "取变化率", "取变化量" });
                else if (item == "状态报警")
                    types.Add("取是否");
                else
                    types.Add(item);
            }
            // Every fragment starts with " and " because it is appended after the fixed conditions
            // of the query.
            var where = "";
            // A code matches the device itself or any device whose parent it is, since PCode is
            // the parent code or, without a parent, the device's own code.
            if (!string.IsNullOrWhiteSpace(code))
                where += " and (sta.Code in @codes or sta.PCode in @codes)";
            if (!string.IsNullOrWhiteSpace(name))
                where += " and sta.Name like @name";
            // Both date bounds are inclusive and compare the alarm start time with the strings as
            // given.
            if (!string.IsNullOrWhiteSpace(dateFrom))
                where += " and his.开始时间 >= @dateFrom";
            if (!string.IsNullOrWhiteSpace(dateTo))
                where += " and his.开始时间 <= @dateTo";
            // Keeps only alarms that have no feedback yet.
            if (isIgnoreAlertFeedBack)
                where += " and his.反馈ID is null";
            // A station counts as followed when the user follows it or its parent station.
            var followed = "select 1 from SCADA_StationAttention att where att.UserID = @userID and (att.StationID = sta.ID or att.StationID = sta.PID)";
            // The same subquery text also fills StaIsAttention in the select list, so that flag is
            // computed whether or not isFocus filters on it.
            if (isFocus)
                where += $" and exists ({followed})";
            var auth = "";
            // Permission filtering needs both the flag and a positive user ID; a blank permission
            // SQL leaves the join out. The join is on PCode, so access to a parent device covers
            // its children.
            if (userAccess && userID > 0)
            {
                var permissionSql = await _businessService.GetPermissionSql(userID);
                if (!string.IsNullOrWhiteSpace(permissionSql))
                    auth = $" inner join ({permissionSql}) auth on auth.设备编码 = sta.PCode";
            }
            // The union is embedded twice below: once as A for the device row, once as B to look
            // up the parent's name.
            var union = string.Join(" union all ", accounts);
            // Station names read "parent_child" when the parent is found, else the device name
            // alone, because ISNULL(B.设备名称 + '_','') yields '' when B is missing. Rules come from
            // three config tables, deduplicated by union and matched on scheme and config ID; only
            // enabled, undeleted schemes of 报警类型 '报警' pass. Type maps 取值方式 back to the alarm kind,
            // TypeUnit is '%' for 取变化率, level 2 reads 紧急 and 1 普通, and IsEnd turns 1 once an end
            // time exists.
            var sql = $@"select his.ID LogID,his.方案ID ProID,info.方案名称 ProName,
                    case c.取值方式 when '直接取值' then '阈值报警' when '取变化率' then '突变报警' when '取变化量' then '突变报警' when '取是否' then '状态报警' else c.取值方式 end Type,
                    case when c.取值方式 = '取变化率' then '%' else senType.Unit end TypeUnit,
                    info.设备类型 DType,case when pConfig.设备类型 is null then config.设备类型 else pConfig.设备类型 end PDType,
                    case his.报警等级 when 2 then '紧急' when 1 then '普通' else '' end Level,
                    sta.ID StaID,sta.PCode PStaCode,sta.Code StaCode,sta.Name StaName,sen.ID SenID,sen.Name SenName,
                    his.报警限值 ReferValue,his.报警值 Value,senType.Unit Unit,
                    CONVERT(varchar(19),his.开始时间,120) StartTime,CONVERT(varchar(19),his.结束时间,120) EndTime,
                    his.报警内容 Content,c.自定义报警内容 CustomContent,info.推送人 Person,info.推送方式 Notify,
                    case when his.结束时间 is null then 0 else 1 end IsEnd,his.备注 Note,
                    his.反馈ID FeedBackID,feedback.反馈人 FeedBackMan,CONVERT(varchar(19),feedback.反馈时间,120) FeedBackTime,feedback.反馈内容 FeedBackInfo,
                    case when info.组合规则 = '' then '单指标报警' else '多指标报警' end CombiRules,
                    case when exists ({followed}) then 1 else 0 end StaIsAttention,
                    {(isMarks ? "sen.备注" : "null")} Marks,isnull(his.IsTransWorkOrder,0) IsTransWorkOrder
                from 报警_记录表_实时表 his
                join (select C.ID,C.PID,A.编码 Code,ISNULL(A.父设备编码,A.编码) PCode,ISNULL(B.设备名称 + '_','') + A.设备名称 Name
                      from SCADA_Station C join ({union}) A on A.编码 = C.Code
                      left join ({union}) B on B.编码 = A.父设备编码
                      where isnull(C.是否删除,0)=0) sta on his.Code = sta.Code
                {auth}
                join SCADA_Sensor sen on his.SensorID = sen.ID and isnull(sen.是否删除,0)=0
                left join SCADA_SensorType senType on sen.SensorTypeID = senType.ID
                join (
                    select 方案ID,ID 配置ID,取值方式,自定义报警内容 from 报警_设备类型配置表 where isnull(是否删除,0)=0
                    union
                    select 方案ID,ID 配置ID,取值方式,自定义报警内容 from 报警_地址方案配置表 where isnull(是否删除,0)=0
                    union
                    select 方案ID,ID 配置ID,取值方式,自定义报警内容 from 报警_传感器配置表 where isnull(是否删除,0)=0
                ) c on his.方案ID = c.方案ID and his.配置ID = c.配置ID
                join 报警_方案配置表 info on his.方案ID = info.ID and info.报警类型 = '报警' and info.是否启用 = 1 and isnull(info.是否删除,0)=0
                join 配置_物联设备类型配置表 config on info.设备类型 = config.设备类型
                left join 配置_物联设备类型配置表 pConfig on pConfig.设备类型 = config.父类型名称
                left join SCADA_AlertFeedBack feedback on his.反馈ID = feedback.ID
                where isnull(his.是否删除,0)=0 and his.报警等级 in @levels and c.取值方式 in @types and info.设备类型 in @deviceTypes {where}";
            // level must be comma-separated integers, since int.Parse throws otherwise; "1,2"
            // gives [1,2]. The arrays fill the "in @…" lists, name is wrapped in % for a contains
            // match, and codes stays empty when no code filter is written into the query.
            var param = new
            {
                levels = level.Split(',').Select(int.Parse).ToArray(),
                types = types.ToArray(),
                deviceTypes = deviceType.Split(','),
                codes = string.IsNullOrWhiteSpace(code) ? new string[0] : code.Split(','),
                name = $"%{name}%",
                dateFrom,
                dateTo,
                userID
            };
            return (sql, param);
        }
    }
}
