/*
 * Manages alarm schemes stored in SQL Server. It creates, edits, enables, disables and
 * soft-deletes scheme headers and their per-tag threshold rows, and answers list, detail, rule and
 * statistics queries over alarm records. Most writes build one T-SQL batch by concatenating text,
 * with thresholds, dates and escaped strings inlined, and run it in a single ExecuteAsync call,
 * while most lookups bind Dapper parameters. The stored 方案类型 selects which of three child tables
 * (报警_设备类型配置表, 报警_地址方案配置表, 报警_传感器配置表) the save, update, delete and detail paths use. Schema-repair
 * helpers add missing columns before the code that reads or writes them. When the 物联平台报警 setting
 * is on, scheme changes are also pushed to the IoT platform over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Panda.ConfCenter;
using Panda.Common;
using System.Data;
using Gridify;
using Newtonsoft.Json;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using Panda.Common.JSONResult;
using Newtonsoft.Json.Converters;
using Microsoft.Extensions.Caching.Distributed;
namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Holds no state beyond the three injected collaborators, so each call works only from its
    /// arguments, the database and the system configuration it reads.
    /// </summary>
    public class AlarmService : IAlarmService, Panda.Common.IScopedAutoDIable, Panda.Common.IAutoDIable
    {
        /// <summary>
        /// Supplies system configuration values (SiteCode, 物联平台报警, 报警版本), the IoT platform base
        /// URL, permission SQL, dictionary entries and device type configurations.
        /// </summary>
        private readonly IBusinessService _business;
        /// <summary>
        /// Used only by the two real-time alarm list methods, which check their arguments here and
        /// then forward every argument to it unchanged.
        /// </summary>
        private IAlarmRepository _alarm;
        /// <summary>
        /// Runs every SQL statement in the class. A write batch built by string concatenation goes
        /// through it as one command text, so its statements run in the order they were appended.
        /// </summary>
        private readonly IDapperService _dapper;
        public AlarmService(IDapperService dapper, IBusinessService business, IAlarmRepository alarm)
        {
            _dapper = dapper;
            _business = business;
            _alarm = alarm;
        }

        /// <summary>
        /// 新增方案名称
        /// </summary>
        /// <param name="schem"></param>
        /// <returns></returns>
        public async Task<int> InsertAlarmSchemeName(AlarmSchem schem)
        {
            // Soft-deleted schemes are ignored by the ISNULL(是否删除, 0)=0 test, so a name freed by
            // DeleteAlarmScheme can be taken again.
            string sql = $"select id from 报警_方案配置表 where ISNULL(是否删除, 0) =0 and 方案名称 = @name";
            // Any positive result means a live scheme already uses this name, and the method
            // throws before inserting.
            int count = await _dapper.QueryCountAsync(sql, new { name = schem.name });
            if (count > 0)
            {
                throw new Exception("方案名不能重复");
            }
            // A new scheme starts enabled (是否启用=1) and not deleted. SCOPE_IDENTITY in the same
            // batch returns the new row's ID, which is the method's result. Push settings, rules
            // and the remaining header columns stay empty until SaveAlarmInfoDetail fills them.
            sql = "insert into 报警_方案配置表(方案名称,设备类型,报警类型,创建人,是否启用,是否删除) values (@name, @deviceType , @type, @creator,1,0); select SCOPE_IDENTITY();";
            return await _dapper.ExecuteScalarAsync<int>(sql, new { name = schem.name ,deviceType= schem.deviceType,type= schem.type,creator = schem.creator });
        }
        /// <summary>
        /// 编辑报警方案基本信息
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        public async Task SaveAlarmInfoDetail(AlarmInfoDetail detail)
        {
            // Validates the scheme, rewrites its header and then appends new threshold rows to the
            // child table chosen by the request's InfoType. ParamIsValid throws for an unknown ID
            // and adds missing columns. EditAlarmScheme updates the header. One "select ... union
            // all" chunk is then built per rule and wrapped in a single insert...select. Existing
            // child rows of the scheme are neither updated nor removed here.
            await ParamIsValid(detail);
            string tableSql = "";
            StringBuilder sb = new StringBuilder();
            string sql;
            string insert_sql = "";
            string infoType = detail.InfoType;

            //更新方案表
            await EditAlarmScheme(detail);

            // A blank start date, or one that parses to DateTime.MinValue, is replaced by the
            // current time formatted with the thread's culture. A non-empty string that
            // DateTime.Parse cannot read throws FormatException at this point, after the header
            // update.
            if (detail.StartDate == null || string.IsNullOrWhiteSpace(detail.StartDate) || DateTime.Parse(detail.StartDate) == DateTime.MinValue)
            {
                detail.StartDate = DateTime.Now.ToString();
            }
            // The empty string set here is the marker each branch below tests in order to write
            // the SQL keyword NULL for 生效结束日期 instead of a quoted date.
            if (detail.ExpiryDate == null || string.IsNullOrWhiteSpace(detail.ExpiryDate) || DateTime.Parse(detail.ExpiryDate) == DateTime.MinValue)
            {
                detail.ExpiryDate = "";
            }
            // Only the three literal type strings produce rows. Any other InfoType leaves sb
            // empty, so no insert statement is built or run.
            switch (infoType)
            {
                case "针对所有设备有效":
                    {
                        // Each rule becomes one select of literals whose column aliases must match
                        // the names the outer insert later selects from T. A null threshold is
                        // written as NULL, so the column stays empty rather than becoming 0.
                        foreach (DeviceTypeAlarm deviceType in detail.DeviceTypeAlarms)
                        {
                            // Text values go through EscapeSqlString because they sit inside
                            // single quotes. The scheme ID, level and the date strings are inlined
                            // exactly as they are.
                            sb.Append($"select {detail.ID} 方案ID,'{EscapeSqlString(deviceType.TagName)}' 标签名,{deviceType.Level} 报警等级,'{detail.StartDate}' 生效开始日期,\n                                               '{EscapeSqlString(deviceType.HourFrom)}' 生效开始时间段,'{EscapeSqlString(deviceType.HourTo)}' 生效结束时间段,'{EscapeSqlString(deviceType.ComputeMode)}' 取值方式,");
                            if (detail.ExpiryDate == "")
                            {
                                sb.Append(" NULL 生效结束日期,");
                            }
                            else
                            {
                                sb.Append("'" + detail.ExpiryDate + "' 生效结束日期,");
                            }
                            if (deviceType.Lower != null)
                            {
                                sb.Append($" {deviceType.Lower} 报警低限,");
                            }
                            else
                            {
                                sb.Append(" NULL 报警低限,");
                            }
                            if (deviceType.LLower != null)
                            {
                                sb.Append($" {deviceType.LLower} 报警低低限,");
                            }
                            else
                            {
                                sb.Append(" NULL 报警低低限,");
                            }
                            if (deviceType.Higher != null)
                            {
                                sb.Append($" {deviceType.Higher} 报警高限,");
                            }
                            else
                            {
                                sb.Append(" NULL 报警高限,");
                            }
                            if (deviceType.HHigher != null)
                            {
                                sb.Append($" {deviceType.HHigher} 报警高高限,");
                            }
                            else
                            {
                                sb.Append(" NULL 报警高高限,");
                            }
                            // 固定报警值 is the last column of the chunk, so it carries no trailing
                            // comma before the union all separator.
                            if (deviceType.Fix != null)
                            {
                                sb.Append($" {deviceType.Fix} 固定报警值");
                            }
                            else
                            {
                                sb.Append(" NULL 固定报警值");
                            }
                            // Every chunk ends with " union all ". The extra separator after the
                            // last chunk is trimmed off once the loop ends.
                            sb.Append(" union all ");
                        }
                        break;
                    }
                case "针对特定版本有效":
                    {
                        // For version-scoped schemes each tag name is resolved to an active,
                        // non-deleted PointAddressEntry within detail.AddressSchemeID. When
                        // several entries match, the first row returned is used.
                        foreach (AddressSchemeAlarm schemeAlarm in detail.AddressSchemeAlarms)
                        {
                            sql = "select ID from PointAddressEntry where 名称=@tagName and 版本ID =@addressSchemeId and 是否激活=1 and (是否删除=0 or 是否删除 is null)";
                            DataTable addressData = await _dapper.QueryAsync(sql, new { tagName = schemeAlarm.TagName, addressSchemeId = detail.AddressSchemeID });
                            // An unresolvable tag aborts the whole save with an exception, whereas
                            // the specific-device branch skips such cases silently.
                            if (addressData.Rows.Count == 0)
                            {
                                throw new Exception("获取指标的ID失败");
                            }
                            if (addressData.Rows.Count != 0)
                            {
                                // The resolved entry ID is also written back onto the request's
                                // rule object before it is inlined into the chunk.
                                schemeAlarm.PointAddressEntryID = DBTool.ToInt(addressData.Rows[0]["ID"]);
                                sb.Append($"select {detail.ID} 方案ID,{schemeAlarm.PointAddressEntryID} pointAddressEntryID,{schemeAlarm.Level} 报警等级,'{detail.StartDate}' 生效开始日期,\n                                      '{EscapeSqlString(schemeAlarm.HourFrom)}' 生效开始时间段,'{EscapeSqlString(schemeAlarm.HourTo)}' 生效结束时间段,'{EscapeSqlString(schemeAlarm.ComputeMode)}' 取值方式,");
                                if (detail.ExpiryDate == "")
                                {
                                    sb.Append("NULL 生效结束日期,");
                                }
                                else
                                {
                                    sb.Append("'" + detail.ExpiryDate + "' 生效结束日期,");
                                }
                                if (schemeAlarm.Lower != null)
                                {
                                    sb.Append($"{schemeAlarm.Lower} 报警低限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警低限,");
                                }
                                if (schemeAlarm.LLower != null)
                                {
                                    sb.Append($"{schemeAlarm.LLower} 报警低低限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警低低限,");
                                }
                                if (schemeAlarm.Higher != null)
                                {
                                    sb.Append($"{schemeAlarm.Higher} 报警高限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警高限,");
                                }
                                if (schemeAlarm.HHigher != null)
                                {
                                    sb.Append($"{schemeAlarm.HHigher} 报警高高限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警高高限,");
                                }
                                if (schemeAlarm.Fix != null)
                                {
                                    sb.Append($"{schemeAlarm.Fix} 固定报警值");
                                }
                                else
                                {
                                    sb.Append("NULL 固定报警值");
                                }
                                sb.Append(" union all ");
                            }
                        }
                        break;
                    }
                case "针对特定设备有效":
                    {
                        // Builds the cross product of rules and device codes. For example, 2 rules
                        // and 3 codes give up to 6 rows, one for each sensor that is actually
                        // found.
                        foreach (SensorAlarm sensorAlarm in detail.SensorAlarms)
                        {
                            foreach (string deviceCode in detail.DeviceCodes)
                            {
                                // The sensor is looked up by tag name at the station whose Code
                                // equals the device code. The "=" subquery needs that Code to
                                // identify one station, otherwise SQL Server raises an error.
                                sql = "select ID from SCADA_Sensor where Name=@tagName and StationID = (select ID from SCADA_Station where Code = @code) and (是否删除=0 or 是否删除 is null)";
                                DataTable sensorData = await _dapper.QueryAsync(sql, new { tagName = sensorAlarm.TagName, code = deviceCode });
                                // Rule and device pairs with no live sensor are skipped without an
                                // error, so a save can insert fewer rows than rules times codes.
                                if (sensorData.Rows.Count != 0)
                                {
                                    sensorAlarm.SensorID = DBTool.ToInt(sensorData.Rows[0]["ID"]);
                                    sb.Append($"select {detail.ID} 方案ID,{sensorAlarm.SensorID} SensorID,{sensorAlarm.Level} 报警等级,'{detail.StartDate}' 生效开始日期,\n                                          '{EscapeSqlString(sensorAlarm.HourFrom)}' 生效开始时间段,'{EscapeSqlString(sensorAlarm.HourTo)}' 生效结束时间段,'{EscapeSqlString(sensorAlarm.ComputeMode)}' 取值方式,");
                                    if (detail.ExpiryDate == "")
                                    {
                                        sb.Append("NULL 生效结束日期,");
                                    }
                                    else
                                    {
                                        sb.Append("'" + detail.ExpiryDate + "' 生效结束日期,");
                                    }
                                    if (sensorAlarm.Lower != null)
                                    {
                                        sb.Append($"{sensorAlarm.Lower} 报警低限,");
                                    }
                                    else
                                    {
                                        sb.Append("NULL 报警低限,");
                                    }
                                    if (sensorAlarm.LLower != null)
                                    {
                                        sb.Append($"{sensorAlarm.LLower} 报警低低限,");
                                    }
                                    else
                                    {
                                        sb.Append("NULL 报警低低限,");
                                    }
                                    if (sensorAlarm.Higher != null)
                                    {
                                        sb.Append($"{sensorAlarm.Higher} 报警高限,");
                                    }
                                    else
                                    {
                                        sb.Append("NULL 报警高限,");
                                    }
                                    if (sensorAlarm.HHigher != null)
                                    {
                                        sb.Append($"{sensorAlarm.HHigher} 报警高高限,");
                                    }
                                    else
                                    {
                                        sb.Append("NULL 报警高高限,");
                                    }
                                    if (sensorAlarm.Fix != null)
                                    {
                                        sb.Append($"{sensorAlarm.Fix} 固定报警值");
                                    }
                                    else
                                    {
                                        sb.Append("NULL 固定报警值");
                                    }
                                    sb.Append(" union all ");
                                }
                            }
                        }
                        break;
                    }
            }
            // The same type string picks the target table. Each target's column list matches the
            // aliases its branch produced.
            if (infoType == "针对所有设备有效")
            {
                if (sb.ToString() != "")
                {
                    tableSql = sb.ToString();
                    // " union all " is 11 characters long, so cutting 10 removes the last
                    // separator but keeps its leading space. For example, "select 1 a union all "
                    // becomes "select 1 a ".
                    tableSql = tableSql.Substring(0, tableSql.Length - 10);
                    // All collected rows are inserted in one statement. 是否删除 is set to 0 by the
                    // outer select rather than inside each chunk, and this path writes no 强制结束
                    // value.
                    insert_sql += "insert into 报警_设备类型配置表(方案ID,标签名,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                             报警高限,报警低低限,报警高高限,固定报警值,是否删除)\n                             select 方案ID,标签名,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                             报警高限,报警低低限,报警高高限,固定报警值,0 是否删除 from (" + tableSql + ") T";
                }
            }
            else if (infoType == "针对特定版本有效")
            {
                if (sb.ToString() != "")
                {
                    tableSql = sb.ToString();
                    tableSql = tableSql.Substring(0, tableSql.Length - 10);
                    insert_sql += "insert into 报警_地址方案配置表(方案ID,PointAddressEntryID,报警等级,生效开始日期,生效结束日期,生效开始时间段,\n                             生效结束时间段,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,是否删除)\n                             select 方案ID,PointAddressEntryID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                             报警高限,报警低低限,报警高高限,固定报警值,0 是否删除 from (" + tableSql + ") T";
                }
            }
            else if (infoType == "针对特定设备有效")
            {
                if (sb.ToString() != "")
                {
                    tableSql = sb.ToString();
                    tableSql = tableSql.Substring(0, tableSql.Length - 10);
                    insert_sql += "insert into 报警_传感器配置表(方案ID,sensorID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                             报警高限,报警低低限,报警高高限,固定报警值,是否删除)\n                             select 方案ID,sensorID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                             报警高限,报警低低限,报警高高限,固定报警值,0 是否删除 from (" + tableSql + ") T";
                }
            }
            // Nothing is executed when no row was produced, which happens with an empty rule list,
            // an unknown type or no sensors found.
            if (insert_sql != "")
            {
                await _dapper.ExecuteAsync(insert_sql);
            }
        }
        /// <summary>
        /// Loads the full 报警_方案配置表 row for detail.ID and throws when none exists. It then runs
        /// AlterTable, so the columns EditAlarmScheme writes exist before the update.
        /// UpdateAlarmInfoDetail reads 方案类型 from the returned table.
        /// </summary>
        private async Task<DataTable> ParamIsValid(AlarmInfoDetail detail)
        {
            string sql = $"select * from 报警_方案配置表 where ID=@Id";
            DataTable configData = await _dapper.QueryAsync(sql, new { Id = detail.ID });
            if (configData.Rows.Count == 0)
            {
                throw new Exception("报警方案不存在");
            }
            // Schema repair runs after the existence check and before any header write, so
            // EditAlarmScheme can set 事件类型, 是否为故障 and the other added columns on databases that
            // lack them.
            await AlterTable();
            return configData;
        }
        /// <summary>
        /// Adds any of five header columns missing from 报警_方案配置表 with one ALTER TABLE ... ADD. It
        /// then adds 强制结束 to each of the three child tables where it is absent. Once every column
        /// exists, a call issues no ALTER at all.
        /// </summary>
        private async Task AlterTable()
        {
            // The returned comma-separated text is treated as the list of names still missing. For
            // example, "防范建议,自动转工单" leads to one ADD clause for each of those two columns.
            var missingColumns = await _dapper.ExistColumns("报警_方案配置表", "事件类型,是否为故障,防范建议,自定义报警内容,自动转工单", true);
            string alterSql = "";
            if (!string.IsNullOrWhiteSpace(missingColumns))
            {
                foreach (var item in missingColumns.Split(','))
                {
                    // Names are trimmed before matching. Any name outside the five known columns
                    // adds nothing.
                    switch (item.Trim())
                    {
                        case "事件类型":
                            alterSql += " 事件类型 varchar(100) ,";
                            break;
                        case "是否为故障":
                            alterSql += " 是否为故障 int default(0) ,";
                            break;
                        case "防范建议":
                            alterSql += " 防范建议 varchar(1000) ,";
                            break;
                        case "自定义报警内容":
                            alterSql += " 自定义报警内容 varchar(1000) ,";
                            break;
                        case "自动转工单":
                            alterSql += " 自动转工单 int default(0) ,";
                            break;
                        default:
                            break;
                    }
                }
                if (alterSql != "")
                {
                    // The trailing comma is removed so that, for example, " 事件类型 varchar(100) ,
                    // 防范建议 varchar(1000) ," becomes a valid column list after "add".
                    alterSql = "alter table 报警_方案配置表 add " + alterSql.TrimEnd(',');
                    await _dapper.ExecuteAsync(alterSql);
                }
            }
            alterSql = "";
            // Each child table is checked separately, and the needed statements are joined with
            // semicolons into one batch.
            if (!await _dapper.ExistColumn("报警_传感器配置表", "强制结束"))
            {
                alterSql += $"alter table 报警_传感器配置表 add   强制结束 int default(0) ;";
            }
            if (!await _dapper.ExistColumn("报警_地址方案配置表", "强制结束"))
            {
                alterSql += $"alter table 报警_地址方案配置表 add   强制结束 int default(0) ;";
            }
            if (!await _dapper.ExistColumn("报警_设备类型配置表", "强制结束"))
            {
                alterSql += $"alter table 报警_设备类型配置表 add   强制结束 int default(0) ;";
            }
            if (alterSql != "")
            {
                await _dapper.ExecuteAsync(alterSql);
            }
        }
        private async Task EditAlarmScheme(AlarmInfoDetail detail)
        {
            string sql;
            sql = @"update 报警_方案配置表 
                           set 
                           报警事件表=@eventTable,事件类型=@eventType,方案名称=@schemeName,组合规则=@rule,
                           推送方式=@pushMode,推送人=@pushPerson,推送组=@pushGroup,
                           是否弹窗=@isPopover,是否视频弹窗=@isVideoPopover,延迟报警=@delayedAlarm,
                           智能工单=@smartWork,自定义报警内容=@CustomizeAlarmContent,方案类型=@InfoType,
                           是否为故障 =@isFault, 防范建议=@suggestions,自动转工单=@IsAutoWork
                           where ID=@id";
            await _dapper.ExecuteAsync(sql, new
            {
                ID = detail.ID,
                eventTable = detail.EventTable,
                eventType = detail.EventType,
                schemeName = detail.name,
                rule = detail.Rule,
                pushMode = detail.NotifyWay,
                pushPerson = detail.Users,
                pushGroup = detail.Groups,
                isPopover = detail.IsPopup,
                isVideoPopover = detail.IsVideoPopup,
                delayedAlarm = detail.DelaySeconds,
                smartWork = detail.SmartWork,
                detail.InfoType,
                detail.CustomizeAlarmContent,
                detail.Suggestions,
                detail.IsAutoWork,
                detail.isFault
            });
        }
        /// <summary>
        /// 更新方案接口
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        public async Task<string> UpdateAlarmInfoDetail(AlarmInfoDetail detail)
        {
            // Applies a list of rule edits to an existing scheme. A rule's Type of 0 updates an
            // existing row by ID, 1 removes it, and 2 inserts it. All statements are concatenated
            // into value_sql and run as one batch, and the IoT platform is then notified when sync
            // is on. The result is a message naming device codes whose sensor lookup came back as
            // 0, or an empty string.
            DataTable configData = await ParamIsValid(detail);
            string msg = "";
            string tableSql = "";
            StringBuilder sb = new StringBuilder();
            string sql;
            string value_sql = "";
            // The stored 方案类型 decides which table the SQL below targets, and the request's
            // InfoType is used only when the stored value is blank. EditAlarmScheme still writes
            // detail.InfoType into 方案类型, which affects later calls.
            string infoType = DBTool.ToString(configData.Rows[0]["方案类型"]);
            if (string.IsNullOrWhiteSpace(infoType))
            {
                infoType = detail.InfoType;
            }

            // The header is written before the child statements are built and executed. An
            // exception later in this method keeps the header changes.
            await EditAlarmScheme(detail);

            if (detail.StartDate == null || string.IsNullOrWhiteSpace(detail.StartDate) || DateTime.Parse(detail.StartDate) == DateTime.MinValue)
            {
                detail.StartDate = DateTime.Now.ToString();
            }
            if (detail.ExpiryDate == null || string.IsNullOrWhiteSpace(detail.ExpiryDate) || DateTime.Parse(detail.ExpiryDate) == DateTime.MinValue)
            {
                detail.ExpiryDate = "";
            }
            switch (infoType)
            {
                case "针对所有设备有效":
                    {
                        foreach (DeviceTypeAlarm deviceType in detail.DeviceTypeAlarms)
                        {
                            // Type 0 rewrites the child row identified by the rule's own ID,
                            // including its tag name and 强制结束.
                            if (deviceType.Type == 0)
                            {
                                sb.Clear();
                                sb.Append($"update 报警_设备类型配置表 set 报警等级={deviceType.Level},生效开始日期='{detail.StartDate}',生效开始时间段='{EscapeSqlString(deviceType.HourFrom)}',生效结束时间段='{EscapeSqlString(deviceType.HourTo)}',");
                                if (detail.ExpiryDate == "")
                                {
                                    sb.Append("生效结束日期=NULL,");
                                }
                                else
                                {
                                    sb.Append("生效结束日期='" + detail.ExpiryDate + "',");
                                }
                                sb.Append($"强制结束={deviceType.IsForceEnd},");
                                sb.Append("标签名='" + EscapeSqlString(deviceType.TagName) + "',");
                                if (deviceType.Lower != null)
                                {
                                    sb.Append($"报警低限={deviceType.Lower},");
                                }
                                else
                                {
                                    sb.Append("报警低限=NULL,");
                                }
                                if (deviceType.LLower != null)
                                {
                                    sb.Append($"报警低低限={deviceType.LLower},");
                                }
                                else
                                {
                                    sb.Append("报警低低限=NULL,");
                                }
                                if (deviceType.Higher != null)
                                {
                                    sb.Append($"报警高限={deviceType.Higher},");
                                }
                                else
                                {
                                    sb.Append("报警高限=NULL,");
                                }
                                if (deviceType.HHigher != null)
                                {
                                    sb.Append($"报警高高限={deviceType.HHigher},");
                                }
                                else
                                {
                                    sb.Append("报警高高限=NULL,");
                                }
                                // A blank ComputeMode is stored as NULL on update, while the
                                // insert chunks quote it as given, so a null value becomes an
                                // empty string there.
                                if (!string.IsNullOrWhiteSpace(deviceType.ComputeMode))
                                {
                                    sb.Append("取值方式='" + EscapeSqlString(deviceType.ComputeMode) + "',");
                                }
                                else
                                {
                                    sb.Append("取值方式=NULL,");
                                }
                                if (deviceType.Fix != null)
                                {
                                    sb.Append($"固定报警值={deviceType.Fix} ");
                                }
                                else
                                {
                                    sb.Append("固定报警值=NULL");
                                }
                                sb.Append($" where ID={deviceType.ID};");
                                // Open alarm records of this config row (结束时间 still null) are
                                // given the server's current time once its thresholds are
                                // rewritten.
                                sb.Append($" update 报警_记录表 set 结束时间=GETDATE() where 方案ID={detail.ID} and 配置ID={deviceType.ID} and 结束时间 is null;");
                                value_sql += sb.ToString();
                            }
                            else if (deviceType.Type == 1)
                            {
                                sb.Clear();
                                // Type 1 soft-deletes the config row. It also marks the row's
                                // still-open records as ended and deleted in the same batch.
                                sb.Append($@"update 报警_设备类型配置表 set 是否删除=1 where ID={deviceType.ID};
                                          update 报警_记录表 set 结束时间=GETDATE(),是否删除=1 where 方案ID={detail.ID} and 配置ID={deviceType.ID} and 结束时间 is null;");
                                value_sql += sb.ToString();
                            }
                            else if (deviceType.Type == 2)
                            {
                                sb.Clear();
                                // Type 2 chunks accumulate in tableSql and are inserted once after
                                // the loop. Unlike the Save path, they also carry 强制结束 from the
                                // rule.
                                sb.Append($"select {detail.ID} 方案ID,'{EscapeSqlString(deviceType.TagName)}' 标签名,{deviceType.Level} 报警等级,'{detail.StartDate}' 生效开始日期, '{EscapeSqlString(deviceType.HourFrom)}' 生效开始时间段,'{EscapeSqlString(deviceType.HourTo)}' 生效结束时间段,'{EscapeSqlString(deviceType.ComputeMode)}' 取值方式,");
                                if (detail.ExpiryDate == "")
                                {
                                    sb.Append(" NULL 生效结束日期,");
                                }
                                else
                                {
                                    sb.Append("'" + detail.ExpiryDate + "' 生效结束日期,");
                                }
                                sb.Append($"{deviceType.IsForceEnd} 强制结束,");
                                if (deviceType.Lower != null)
                                {
                                    sb.Append($" {deviceType.Lower} 报警低限,");
                                }
                                else
                                {
                                    sb.Append(" NULL 报警低限,");
                                }
                                if (deviceType.LLower != null)
                                {
                                    sb.Append($" {deviceType.LLower} 报警低低限,");
                                }
                                else
                                {
                                    sb.Append(" NULL 报警低低限,");
                                }
                                if (deviceType.Higher != null)
                                {
                                    sb.Append($" {deviceType.Higher} 报警高限,");
                                }
                                else
                                {
                                    sb.Append(" NULL 报警高限,");
                                }
                                if (deviceType.HHigher != null)
                                {
                                    sb.Append($" {deviceType.HHigher} 报警高高限,");
                                }
                                else
                                {
                                    sb.Append(" NULL 报警高高限,");
                                }
                                if (deviceType.Fix != null)
                                {
                                    sb.Append($" {deviceType.Fix} 固定报警值");
                                }
                                else
                                {
                                    sb.Append(" NULL 固定报警值 ");
                                }
                                sb.Append(" union all ");
                                tableSql += sb.ToString();
                            }
                        }
                        if (tableSql != "")
                        {
                            // This is the same trim as in the Save path: 10 of the 11 separator
                            // characters are removed from the end.
                            tableSql = tableSql.Substring(0, tableSql.Length - 10);
                            value_sql += "insert into 报警_设备类型配置表(方案ID,标签名,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,是否删除,强制结束)\n                                 select 方案ID,标签名,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,0 是否删除,强制结束 from (" + tableSql + ") T;";
                            tableSql = "";
                        }
                        break;
                    }
                case "针对特定版本有效":
                    {
                        // Resolves all distinct tag names in one query. The entry ID comes back as
                        // id, and the name is aliased "type" so the rows fit SchemeT.
                        sql = "select ID,名称 type  from PointAddressEntry where 名称 in @tagNames and 版本ID =@addressSchemeId and 是否激活=1 and (是否删除=0 or 是否删除 is null)";
                        var schemeList = await _dapper.QueryAsync<SchemeT>(sql, new { tagNames = detail.AddressSchemeAlarms.Select(x => x.TagName).Distinct().ToArray(), addressSchemeId = detail.AddressSchemeID });
                        // Throws only when none of the tags resolve. A single unresolved tag is
                        // handled per Type further down.
                        if (!schemeList.Any())
                        {
                            throw new Exception("获取指标的ID失败");
                        }
                        foreach (AddressSchemeAlarm schemeAlarm in detail.AddressSchemeAlarms)
                        {
                            // The lookup matches on name and is null when this tag has no active
                            // entry in the version.
                            var scheme = schemeList.FirstOrDefault(x => x.type == schemeAlarm.TagName);
                            if (schemeAlarm.Type == 0)
                            {
                                sb.Clear();
                                sb.Append($"update 报警_地址方案配置表 set 报警等级={schemeAlarm.Level},生效开始日期='{detail.StartDate}',生效开始时间段='{EscapeSqlString(schemeAlarm.HourFrom)}',生效结束时间段='{EscapeSqlString(schemeAlarm.HourTo)}',");
                                if (detail.ExpiryDate == "")
                                {
                                    sb.Append("生效结束日期=NULL,");
                                }
                                else
                                {
                                    sb.Append("生效结束日期='" + detail.ExpiryDate + "',");
                                }
                                sb.Append($"强制结束={schemeAlarm.IsForceEnd},");
                                if (schemeAlarm.Lower != null)
                                {
                                    sb.Append($"报警低限={schemeAlarm.Lower},");
                                }
                                else
                                {
                                    sb.Append("报警低限=NULL,");
                                }
                                if (schemeAlarm.LLower != null)
                                {
                                    sb.Append($"报警低低限={schemeAlarm.LLower},");
                                }
                                else
                                {
                                    sb.Append("报警低低限=NULL,");
                                }
                                if (schemeAlarm.Higher != null)
                                {
                                    sb.Append($"报警高限={schemeAlarm.Higher},");
                                }
                                else
                                {
                                    sb.Append("报警高限=NULL,");
                                }
                                if (schemeAlarm.HHigher != null)
                                {
                                    sb.Append($"报警高高限={schemeAlarm.HHigher},");
                                }
                                else
                                {
                                    sb.Append("报警高高限=NULL,");
                                }
                                if (!string.IsNullOrWhiteSpace(schemeAlarm.ComputeMode))
                                {
                                    sb.Append("取值方式='" + EscapeSqlString(schemeAlarm.ComputeMode) + "',");
                                }
                                else
                                {
                                    sb.Append("取值方式=NULL,");
                                }
                                // When the tag resolves, the row is repointed to that entry.
                                // Otherwise its PointAddressEntryID column is left unchanged.
                                if (scheme != null)
                                {
                                    sb.Append($"PointAddressEntryID={scheme.id},");
                                }
                                if (schemeAlarm.Fix != null)
                                {
                                    sb.Append($"固定报警值={schemeAlarm.Fix}");
                                }
                                else
                                {
                                    sb.Append("固定报警值=NULL");
                                }
                                sb.Append($" where ID={schemeAlarm.ID};");
                                sb.Append($" update 报警_记录表 set 结束时间=GETDATE() where 方案ID={detail.ID} and 配置ID={schemeAlarm.ID} and 结束时间 is null;");
                                value_sql += sb.ToString();
                            }
                            else if (schemeAlarm.Type == 1)
                            {
                                // Type 1 removes the row the same way as for device-type rows: a
                                // soft delete plus closing and flagging its open records.
                                value_sql += $@"update 报警_地址方案配置表 set 是否删除=1 where ID={schemeAlarm.ID};
                                            update 报警_记录表 set 结束时间=GETDATE(),是否删除=1 where 方案ID={detail.ID} and 配置ID={schemeAlarm.ID} and 结束时间 is null;";
                            }
                            else if (schemeAlarm.Type == 2)
                            {
                                // A new rule whose tag has no entry in the version is skipped
                                // instead of failing the update.
                                if(scheme == null)
                                {
                                    continue;
                                }
                                schemeAlarm.PointAddressEntryID = scheme.id;
                                sb.Clear();
                                sb.Append($"select {detail.ID} 方案ID,{schemeAlarm.PointAddressEntryID} pointAddressEntryID,{schemeAlarm.Level} 报警等级,'{detail.StartDate}' 生效开始日期,\n                                          '{EscapeSqlString(schemeAlarm.HourFrom)}' 生效开始时间段,'{EscapeSqlString(schemeAlarm.HourTo)}' 生效结束时间段,'{EscapeSqlString(schemeAlarm.ComputeMode)}' 取值方式,");
                                if (detail.ExpiryDate == "")
                                {
                                    sb.Append("NULL 生效结束日期,");
                                }
                                else
                                {
                                    sb.Append("'" + detail.ExpiryDate + "' 生效结束日期,");
                                }
                                sb.Append($"{schemeAlarm.IsForceEnd} 强制结束,");
                                if (schemeAlarm.Lower != null)
                                {
                                    sb.Append($"{schemeAlarm.Lower} 报警低限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警低限,");
                                }
                                if (schemeAlarm.LLower != null)
                                {
                                    sb.Append($"{schemeAlarm.LLower} 报警低低限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警低低限,");
                                }
                                if (schemeAlarm.Higher != null)
                                {
                                    sb.Append($"{schemeAlarm.Higher} 报警高限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警高限,");
                                }
                                if (schemeAlarm.HHigher != null)
                                {
                                    sb.Append($"{schemeAlarm.HHigher} 报警高高限,");
                                }
                                else
                                {
                                    sb.Append("NULL 报警高高限,");
                                }
                                if (schemeAlarm.Fix != null)
                                {
                                    sb.Append($"{schemeAlarm.Fix} 固定报警值");
                                }
                                else
                                {
                                    sb.Append("NULL 固定报警值");
                                }
                                sb.Append(" union all ");
                                tableSql += sb.ToString();
                            }
                            // This flush sits inside the loop, so each Type 2 rule gets its own
                            // insert statement. tableSql is reset to "" so the next rule starts a
                            // fresh chunk.
                            if (tableSql != "")
                            {
                                tableSql = tableSql.Substring(0, tableSql.Length - 10);
                                value_sql += "insert into 报警_地址方案配置表(方案ID,PointAddressEntryID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,是否删除,强制结束)\n                                 select 方案ID,PointAddressEntryID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,0 是否删除,强制结束 from (" + tableSql + ") T;";
                                tableSql = "";
                            }
                        }
                        break;
                    }
                case "针对特定设备有效":
                    {

                        // The station table is the left side of the join, so every requested
                        // station code returns at least one row, even one without a sensor of a
                        // listed name. The two lines starting with -- are SQL comments and do not
                        // filter anything.
                        sql = $@" select sta.Code, sen.ID sensorID, sen.Name SensorName   from SCADA_Station sta 
                                            left join SCADA_Sensor sen on sta.ID = sen.StationID  and sen.Name in @tagNames
                                           -- left join 报警_传感器配置表 a on a.sensorID = sen.ID  and a.方案ID = {detail.ID}
                                           -- where isnull(sta.是否删除, 0) =0 and a.方案ID is null  and
                                           where sta.Code in @codes";

                        var codeSensors = await _dapper.QueryAsync<AlarmTempM>(sql, new { tagNames = detail.SensorAlarms.Select(x => x.TagName).ToArray(), codes = detail.DeviceCodes });

                        //存在编码的站点列表查不到传感器id
                        if (codeSensors != null)
                        {
                            // Rows whose sensorID is 0 are named in msg. This does not stop
                            // processing of the other codes, and msg is returned at the end.
                            var list = codeSensors.Where(x => x.sensorID == 0);
                            if (list.Any())
                            {
                                msg = "设备编码为： [" + string.Join(",", list.Select(x => x.Code)) + "] 的获取指标id失败";

                            }
                        }

                        foreach (var device in detail.DeviceCodes)
                        {
                            // insertSb collects the add rows for this one device. It is flushed
                            // into value_sql after all rules of that device have been handled.
                            StringBuilder insertSb = new StringBuilder();
                            foreach (SensorAlarm sensorAlarm in detail.SensorAlarms)
                            {
                                // The result is null when this device has no sensor with the
                                // rule's tag name, and the rule is then skipped for this device.
                                var sensorId = codeSensors?.FirstOrDefault(x => x.SensorName == sensorAlarm.TagName && x.Code == device)?.sensorID;

                                if (sensorId.HasValue)
                                {
                                    sb.Clear();
                                    // updateSql selects sensors already configured in this scheme
                                    // at the same station as sensorId whose name equals
                                    // sensorAlarm.Key, not TagName. The update and delete below
                                    // target those rows, so when Key and TagName differ the
                                    // matched rows are pointed at sensorId.
                                    string updateSql = $@"select a.sensorID from 报警_传感器配置表 a
                                            left join SCADA_Sensor b on a.sensorID = b.ID
                                            where a.方案ID = {detail.ID}
                                            and b.Name = '{EscapeSqlString(sensorAlarm.Key)}' and b.StationID = (select StationID from SCADA_Sensor where ID = {sensorId})";


                                    if (sensorAlarm.Type == 0)
                                    {

                                        #region 通过sensorID 视角  把sensor -字段值的处理变为一个一个的处理

                                        // Queues add rows for every sensor of this device named
                                        // TagName. They are inserted later only where the scheme
                                        // has no row for that sensor yet.
                                        AlarmSchemAddSql(sensorAlarm, codeSensors.Where(x => x.Code == device), insertSb, detail);

                                        #endregion

                                        // 是否删除 is also rewritten from IsDelete, so a Type 0 edit
                                        // can mark a row deleted or clear that flag.
                                        sb.Append($"update 报警_传感器配置表 set 报警等级={sensorAlarm.Level},生效开始日期='{detail.StartDate}',生效开始时间段='{EscapeSqlString(sensorAlarm.HourFrom)}',生效结束时间段='{EscapeSqlString(sensorAlarm.HourTo)}',是否删除={sensorAlarm.IsDelete},");
                                        sb.Append($"sensorID={sensorId},");
                                        if (detail.ExpiryDate == "")
                                        {
                                            sb.Append("生效结束日期=NULL,");
                                        }
                                        else
                                        {
                                            sb.Append("生效结束日期='" + detail.ExpiryDate + "',");
                                        }
                                        sb.Append($"强制结束={sensorAlarm.IsForceEnd},");
                                        if (sensorAlarm.Lower != null)
                                        {
                                            sb.Append($"报警低限={sensorAlarm.Lower},");
                                        }
                                        else
                                        {
                                            sb.Append("报警低限=NULL,");
                                        }
                                        if (sensorAlarm.LLower != null)
                                        {
                                            sb.Append($"报警低低限={sensorAlarm.LLower},");
                                        }
                                        else
                                        {
                                            sb.Append("报警低低限=NULL,");
                                        }
                                        if (sensorAlarm.Higher != null)
                                        {
                                            sb.Append($"报警高限={sensorAlarm.Higher},");
                                        }
                                        else
                                        {
                                            sb.Append("报警高限=NULL,");
                                        }
                                        if (sensorAlarm.HHigher != null)
                                        {
                                            sb.Append($"报警高高限={sensorAlarm.HHigher},");
                                        }
                                        else
                                        {
                                            sb.Append("报警高高限=NULL,");
                                        }
                                        if (!string.IsNullOrWhiteSpace(sensorAlarm.ComputeMode))
                                        {
                                            sb.Append("取值方式='" + EscapeSqlString(sensorAlarm.ComputeMode) + "',");
                                        }
                                        else
                                        {
                                            sb.Append("取值方式=NULL,");
                                        }

                                        if (sensorAlarm.Fix != null)
                                        {
                                            sb.Append($"固定报警值={sensorAlarm.Fix}");
                                        }
                                        else
                                        {
                                            sb.Append("固定报警值=NULL");
                                        }
                                        sb.Append($" where  sensorID in (\n                                           {updateSql}\n                                            ) and 方案ID={detail.ID}; ");
                                        // Open records of the affected sensors in this scheme are
                                        // closed with the server time.
                                        sb.Append($" update 报警_记录表 set 结束时间=GETDATE() where 方案ID={detail.ID} and SensorID in ({updateSql}) and 结束时间 is null;");
                                        value_sql += sb.ToString();
                                    }
                                    else if (sensorAlarm.Type == 1)
                                    {
                                        // Records are closed and flagged first. The config rows
                                        // are then removed with a real DELETE, unlike the soft
                                        // delete used for the other two scheme types.
                                        value_sql += $@"update 报警_记录表 set 结束时间=GETDATE(),是否删除=1 where 方案ID={detail.ID} and SensorID in ({updateSql}) and 结束时间 is null;";
                                        value_sql += $" delete 报警_传感器配置表 where sensorID in ({updateSql}) and 方案ID={detail.ID};";
                                    }
                                    else if (sensorAlarm.Type == 2)
                                    {

                                        tableSql = "";

                                        // This loop runs once for each occurrence of device in
                                        // DeviceCodes. A code listed twice is queried twice and
                                        // adds two rows.
                                        foreach (string deviceCode in detail.DeviceCodes.Where(x => x == device))
                                        {
                                            sql = "select ID from SCADA_Sensor where Name=@tagName and StationID = (select ID from SCADA_Station where Code = @code) and (是否删除=0 or 是否删除 is null)";
                                            DataTable sensorData = await _dapper.QueryAsync(sql, new { tagName = sensorAlarm.TagName, code = deviceCode });
                                            if (sensorData.Rows.Count == 0)
                                            {
                                                // This query also filters out deleted sensors. A
                                                // sensor found by the earlier join but marked
                                                // deleted therefore throws here and aborts the whole
                                                // update.
                                                throw new Exception("获取指标的ID失败");
                                            }
                                            if (sensorData.Rows.Count != 0)
                                            {
                                                sensorAlarm.SensorID = DBTool.ToInt(sensorData.Rows[0]["ID"]);
                                                sb.Clear();
                                                sb.Append($"select {detail.ID} 方案ID,{sensorAlarm.SensorID} SensorID,{sensorAlarm.Level} 报警等级,'{detail.StartDate}' 生效开始日期,\n                                                  '{EscapeSqlString(sensorAlarm.HourFrom)}' 生效开始时间段,'{EscapeSqlString(sensorAlarm.HourTo)}' 生效结束时间段,'{EscapeSqlString(sensorAlarm.ComputeMode)}' 取值方式,");
                                                if (detail.ExpiryDate == "")
                                                {
                                                    sb.Append("NULL 生效结束日期,");
                                                }
                                                else
                                                {
                                                    sb.Append("'" + detail.ExpiryDate + "' 生效结束日期,");
                                                }
                                                sb.Append($"{sensorAlarm.IsForceEnd} 强制结束,");
                                                if (sensorAlarm.Lower != null)
                                                {
                                                    sb.Append($"{sensorAlarm.Lower} 报警低限,");
                                                }
                                                else
                                                {
                                                    sb.Append("NULL 报警低限,");
                                                }
                                                if (sensorAlarm.LLower != null)
                                                {
                                                    sb.Append($"{sensorAlarm.LLower} 报警低低限,");
                                                }
                                                else
                                                {
                                                    sb.Append("NULL 报警低低限,");
                                                }
                                                if (sensorAlarm.Higher != null)
                                                {
                                                    sb.Append($"{sensorAlarm.Higher} 报警高限,");
                                                }
                                                else
                                                {
                                                    sb.Append("NULL 报警高限,");
                                                }
                                                if (sensorAlarm.HHigher != null)
                                                {
                                                    sb.Append($"{sensorAlarm.HHigher} 报警高高限,");
                                                }
                                                else
                                                {
                                                    sb.Append("NULL 报警高高限,");
                                                }
                                                if (sensorAlarm.Fix != null)
                                                {
                                                    sb.Append($"{sensorAlarm.Fix} 固定报警值");
                                                }
                                                else
                                                {
                                                    sb.Append("NULL 固定报警值");
                                                }
                                                sb.Append(" union all ");
                                                tableSql += sb.ToString();
                                            }
                                        }
                                        if (tableSql != "")
                                        {
                                            tableSql = tableSql.Substring(0, tableSql.Length - 10);
                                            // Type 2 rows are inserted without the not-exists
                                            // guard used for the insertSb rows.
                                            value_sql += "insert into 报警_传感器配置表(方案ID,sensorID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,是否删除,强制结束)\n                                 select 方案ID,sensorID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,0 是否删除,强制结束 from (" + tableSql + ") T;";
                                        }
                                    }
                                }
                            }
                            // Appended after this device's update statements, so the batch runs
                            // the updates first. The not-exists check then sees rows an update has
                            // just pointed at this device's sensors and does not add them again.
                            if(insertSb.Length > 0)
                            {
                                string insertSql = insertSb.ToString().Substring(0, insertSb.Length - 10);
                                // The guard on (方案ID, sensorID) keeps a sensor that is already
                                // configured in the scheme from getting a second row.
                                value_sql += "insert into 报警_传感器配置表(方案ID,sensorID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,是否删除,强制结束)\n                                 select 方案ID,sensorID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,\n                                      报警高限,报警低低限,报警高高限,固定报警值,0 是否删除,强制结束 from (" + insertSql + ") T where not exists (select 1 from 报警_传感器配置表 c where c.方案ID = T.方案ID and c.sensorID = T.sensorID);";

                            }
                        }
                        break;
                    }
            }
            // The whole batch is sent as one command, so statements run in the order they were
            // appended: per device, the updates and deletes come before the inserts.
            if (value_sql != "")
            {
                await _dapper.ExecuteAsync(value_sql);
            }
            // infoType is reused to hold the 物联平台报警 setting. Any value other than "" or "0" turns
            // the sync on.
            infoType = await _business.GetSysConfigurateValue("物联平台报警", "");
            var staus = infoType;
            string siteCode = await _business.GetSysConfigurateValue("SiteCode", "");
            if (staus == "" || staus == "0" ? false : true)
            {
                if (siteCode != "")
                {
                    IotAlarmInfo d = new IotAlarmInfo();
                    d.CaseId = detail.ID;
                    d.SiteCode = siteCode;
                    d.ActionName = "update";
                    if (value_sql != "")
                    {
                        // IsRemove is set whenever any SQL ran in this call.
                        d.IsRemove = true;
                    }

                    // The database changes have already been executed when this request is sent. A
                    // false reply throws but leaves those changes in place.
                    if(!await IotInternalcall("ActionAlert",JsonConvert.SerializeObject(d)))
                    {
                        throw new Exception("同步物联平台状态失败");
                    }

                }
                else
                {
                    // With sync on but no SiteCode configured, the method throws after the
                    // database batch has run.
                    throw new Exception("获取不到siteCode导致同步物联平台状态失败");
                }
            }
            return msg;
        }



        /// <summary>
        ///  添加一个主键id 的sql
        /// </summary>
        /// <param name="sensorAlarm"></param>
        /// <param name="codeSensors"></param>
        /// <param name="str"></param>
        public void AlarmSchemAddSql(SensorAlarm sensorAlarm, IEnumerable<AlarmTempM> codeSensors, StringBuilder str, AlarmInfoDetail detail)
        {
            // Appends one union-all chunk, with 强制结束 included, to str for each entry in
            // codeSensors whose SensorName equals the rule's TagName. It returns without appending
            // when none match. sensorAlarm.SensorID is overwritten on each pass and ends at the
            // last match. The caller trims the final separator.
            var sensorList = codeSensors.Where(x => x.SensorName == sensorAlarm.TagName);
            if (!sensorList.Any())
            {
                return;
            }
            foreach (var item in sensorList)
            {
                sensorAlarm.SensorID = item.sensorID;
                str.Append($"select {detail.ID} 方案ID,{sensorAlarm.SensorID} SensorID,{sensorAlarm.Level} 报警等级,'{detail.StartDate}' 生效开始日期,\n                                                  '{EscapeSqlString(sensorAlarm.HourFrom)}' 生效开始时间段,'{EscapeSqlString(sensorAlarm.HourTo)}' 生效结束时间段,'{EscapeSqlString(sensorAlarm.ComputeMode)}' 取值方式,");
                if (detail.ExpiryDate == "")
                {
                    str.Append("NULL 生效结束日期,");
                }
                else
                {
                    str.Append("'" + detail.ExpiryDate + "' 生效结束日期,");
                }
                str.Append($"{sensorAlarm.IsForceEnd} 强制结束,");
                if (sensorAlarm.Lower != null)
                {
                    str.Append($"{sensorAlarm.Lower} 报警低限,");
                }
                else
                {
                    str.Append("NULL 报警低限,");
                }
                if (sensorAlarm.LLower != null)
                {
                    str.Append($"{sensorAlarm.LLower} 报警低低限,");
                }
                else
                {
                    str.Append("NULL 报警低低限,");
                }
                if (sensorAlarm.Higher != null)
                {
                    str.Append($"{sensorAlarm.Higher} 报警高限,");
                }
                else
                {
                    str.Append("NULL 报警高限,");
                }
                if (sensorAlarm.HHigher != null)
                {
                    str.Append($"{sensorAlarm.HHigher} 报警高高限,");
                }
                else
                {
                    str.Append("NULL 报警高高限,");
                }
                if (sensorAlarm.Fix != null)
                {
                    str.Append($"{sensorAlarm.Fix} 固定报警值");
                }
                else
                {
                    str.Append("NULL 固定报警值");
                }
                str.Append(" union all ");
            }
        }



        private static string EscapeSqlString(string value)
        {
            // Doubles every single quote so the text fits inside a T-SQL '...' literal; for
            // example, a'b becomes a''b. Null stays null, which string interpolation renders as
            // nothing, giving ''.
            return value?.Replace("'", "''");
        }

        private async Task<bool> IotInternalcall(string url,string content)
        {
            // Blank content returns false without sending a request. Otherwise content is posted
            // to the IoT base URL plus "/" plus url, and any transport error reported through
            // httpError is rethrown as an exception. The result is true only when the reply's
            // statusCode is "0000".
            if(string.IsNullOrWhiteSpace(content))
            {
                return false;
            }

            string httpError = "";
            var iotUrl = await _business.GetIotPlatformUrl("");
            string callout = Common.HttpHelper.HttpPost(iotUrl + "/" + url, "", content, ref httpError);
            if (!string.IsNullOrWhiteSpace(httpError))
            {
                throw new Exception(httpError);
            }
            return JsonConvert.DeserializeObject<Panda.Common.JSONResult.Status>(callout).statusCode == "0000" ? true : false;
        }
        /// <summary>
        /// 删除报警方案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeleteAlarmScheme(int id)
        {
            // DeleteIotAlarm runs first. It throws for an unknown ID, notifies the IoT platform,
            // and returns the scheme's type, which picks the child table to soft-delete.
            var schemeT = await DeleteIotAlarm(id);

            StringBuilder sb = new StringBuilder("update 报警_方案配置表 set 是否删除=1 where ID=@id ;");
            // An unknown or blank type leaves the child rows alone, but the header and the records
            // are still flagged.
            switch (schemeT.type)
            {
                case "针对所有设备有效":
                    sb.Append("update 报警_设备类型配置表 set 是否删除=1 where 方案ID=@id;");
                    break;
                case "针对特定版本有效":
                    sb.Append("update 报警_地址方案配置表 set 是否删除=1 where 方案ID=@id;");
                    break;
                case "针对特定设备有效":
                    sb.Append("update 报警_传感器配置表 set 是否删除=1 where 方案ID=@id;");
                    break;
                default:
                    break;
            }
            // Records are marked deleted with remark '方案删除', and open ones get an end time.
            // Everything runs as one parameterized batch bound to @id.
            sb.Append(@"update 报警_记录表 set 是否删除=1,备注='方案删除' where 方案ID=@id;
                          update 报警_记录表 set 结束时间=GETDATE() where 方案ID=@id and 结束时间 is null;");
            string updateSql = sb.ToString();
            await _dapper.ExecuteAsync(updateSql, new { id = id });

        }
        private async Task<SchemeT> DeleteIotAlarm(int id)
        {

            // Shared by DeleteAlarmScheme and StopAlarmScheme. It loads the scheme's type and id
            // without a 是否删除 filter, so soft-deleted schemes are found too, and throws if the ID
            // is missing. With sync on it sends a "deleteOrStop" action. The reply is not checked,
            // so a false result does not stop the delete or stop.
            string sql = "select 方案类型 type, id from  报警_方案配置表  where ID=@id";
            var schemeT = await _dapper.QueryFirstOrDefaultAsync<SchemeT>(sql, new { id = id });
            if (schemeT == null)
            {
                throw new Exception("当前方案不存在，请输入正确的方案id！");
            }

            string infoType = await _business.GetSysConfigurateValue("物联平台报警", "");
            if (infoType == "" || infoType == "0" ? false : true)
            {

                string sitecode = await _business.GetSysConfigurateValue("SiteCode", "");
                if (sitecode != "")
                {

                    IotAlarmInfo d = new IotAlarmInfo();
                    d.CaseId = id;
                    d.SiteCode = sitecode;
                    d.ActionName = "deleteOrStop";

                    string s = JsonConvert.SerializeObject(d);

                    await IotInternalcall("ActionAlert", s);
                }
                else
                {
                    // With sync on but no SiteCode, this throws before the caller changes anything
                    // in the database.
                    throw new Exception("获取不到siteCode导致同步物联平台状态失败");
                }

            }

            return schemeT;
        }
        /// <summary>
        /// 停用报警方案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task StopAlarmScheme(int id)
        {
            // The existence check and IoT notification come first, so an unknown ID throws before
            // the update runs.
            await DeleteIotAlarm(id);

            // Disables the scheme and closes its open records with remark '方案停用'. The child rows
            // are kept, so StartAlarmScheme can re-enable the scheme with its rules unchanged.
            string sql = @"update 报警_方案配置表 set 是否启用=0 where ID=@id;
                            update 报警_记录表 set 结束时间=GetDate(),备注='方案停用' where 方案ID=@id and 结束时间 is null;";
            await _dapper.ExecuteAsync(sql, new { id = id });
        }
        /// <summary>
        /// 启用报警方案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task StartAlarmScheme(int id)
        {
            // Existence is judged by the affected row count, where 0 means no such ID. The filter
            // has no 是否删除 test, so a soft-deleted scheme is also re-enabled.
            string sql = "update 报警_方案配置表 set 是否启用=1 where ID=@id";
            int data = await _dapper.ExecuteAsync(sql, new { id = id });
            if (data == 0)
            {
                throw new Exception("当前方案不存在，请输入正确的方案id！");
            }


            // Re-enabling pushes an "update" action, and a reply other than "0000" throws after
            // the flag is already set.
            string infoType = await _business.GetSysConfigurateValue("物联平台报警", "");
            if (infoType == "" || infoType == "0" ? false : true)
            {
                string sitecode = await _business.GetSysConfigurateValue("SiteCode", "");
                if (sitecode != "")
                {
                    IotAlarmInfo d = new IotAlarmInfo();
                    d.CaseId = id;
                    d.SiteCode = sitecode;
                    d.ActionName = "update";

                    string s = JsonConvert.SerializeObject(d);
                    if(!await IotInternalcall("ActionAlert",s))
                    {
                        throw new Exception("同步物联平台状态失败");
                    }

                }
                else
                {
                    throw new Exception("获取不到siteCode导致同步物联平台状态失败");
                }
            }
        }
        /// <summary>
        /// 报警方案列表
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="alarmType"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AlarmSchemeInfo>> GetAlarmSchemeList(string deviceType, string alarmType, string name, string devicecodes, string groupNames)
        {
            // Returns schemes grouped by 设备类型, optionally filtered by comma-separated station
            // codes, creator groups, a name fragment and an alarm type.
            List<AlarmSchemeInfo> response = new List<AlarmSchemeInfo>();
            List<string> stationCodes = new List<string>();
            if (!string.IsNullOrEmpty(devicecodes))
            {
                stationCodes = devicecodes.Split(',').ToList();
            }
            IEnumerable<AlarmSchemeConfig> schemeConfigList;
            string sql = "";
            // The group filter joins creator to user, role and group. Only schemes whose creator
            // is in one of the named groups remain. Without it the text stays empty and nothing
            // extra is spliced into the queries.
            if (!string.IsNullOrWhiteSpace(groupNames))
            {
                sql = @"INNER JOIN FLOW_USERS users
                             ON a.创建人 = users.工号
                             INNER JOIN FLOW_USER_ROLE r
                             ON r.用户ID = users.用户ID
                             INNER JOIN FLOW_GROUPS g
                             ON r.机构ID = g.机构ID  and g.名称 IN @GroupNames  ";
            }
            // name is wrapped as %name% for LIKE, and the matching condition is added only when
            // name is non-blank. Otherwise the bound parameter is unused.
            var obj = new { GroupNames = groupNames?.Split(',')?.ToArray(), codes = stationCodes.ToArray(), name = "%" + name + "%", alarmType = alarmType };
            if (stationCodes.Count > 0)
            {
                // With station codes, only enabled schemes that have a sensor config row at one of
                // those stations are found, because the station.code test discards rows without a
                // station. distinct collapses the join fan-out to one row per scheme.
                schemeConfigList = await _dapper.QueryAsync<AlarmSchemeConfig>($@" select distinct a.设备类型 as DeviceType,a.ID as ID,a.方案名称 as SchemeName,a.是否启用 as IsEnabled from 报警_方案配置表 a
                                                                                  {sql}                                                                                  
                                                                                  left join 报警_传感器配置表 b on a.ID = b.方案ID
                                                                                  left join SCADA_Sensor s on b.sensorID = s.ID
                                                                                  left join scada_station station on station.id =s.stationid 
						                                                          where ISNULL(a.是否删除,0)=0 and ISNULL(b.是否删除,0)=0 and ISNULL(a.是否启用,0) = 1 and station.code in @codes
                                                                                  {(string.IsNullOrWhiteSpace(name) ? "" : " and a.方案名称 like @name ")} 
                                                                                  {(string.IsNullOrWhiteSpace(alarmType) ? "" : " and a.报警类型 = @alarmType ")}
                                                                                  order by a.设备类型,a.方案名称 ", obj);
            }
            else
            {
                // Without station codes, disabled schemes are listed too, and IsEnabled reports
                // their state.
                schemeConfigList = await _dapper.QueryAsync<AlarmSchemeConfig>($@" select distinct a.设备类型 as DeviceType,a.ID as ID,a.方案名称 as SchemeName,a.是否启用 as IsEnabled from 报警_方案配置表 a
                                                                                  {sql}                                    
						                                                          where ISNULL(a.是否删除,0)=0
                                                                                  {(string.IsNullOrWhiteSpace(name) ? "" : " and a.方案名称 like @name ")} 
                                                                                  {(string.IsNullOrWhiteSpace(alarmType) ? "" : " and a.报警类型 = @alarmType ")}
                                                                                  order by a.设备类型,a.方案名称 ", obj);
            }

            if (schemeConfigList.Any())
            {
                // One AlarmSchemeInfo is built per distinct device type, in the order first seen,
                // which follows the ORDER BY.
                foreach (var type in schemeConfigList.Select(s => s.DeviceType).Distinct())
                {
                    var temp = new AlarmSchemeInfo();
                    temp.DeviceType = type;
                    temp.SchemeList = schemeConfigList.Where(s => s.DeviceType == type).Select(s =>
                    {
                        // An IsEnabled that is null, or any value other than 1, maps to false.
                        return new Scheme() { ID = s.Id, Name = s.SchemeName, IsEnabled = s.IsEnabled == null ? false : (s.IsEnabled == 1 ? true : false) };
                    }).ToList();
                    response.Add(temp);
                }
            }
            return response;
        }
        /// <summary>
        /// 获取传感器报警规则
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task<IEnumerable<SensorAlarmInfo>> GetSensorAlarmRule(string deviceCode, string indexName)
        {
            // Matches live sensors at the given stations to enabled schemes of the station's
            // device type, linked through LedgerID, and to their live rules from all three child
            // tables. The unioned c.sensor column holds a tag name, a PointAddressEntry ID or a
            // sensor ID as text. The join accepts a match on sensor Name, ID or PointAddressID,
            // and GROUP BY removes duplicates produced by several forms matching.
            string sql = $@"   select  sen.ID SensorId,sen.Name SenName, info.ID SchemeId, info.方案名称 SchemeName, c.取值方式 ValueType,c.固定报警值 FixedAlarmValue,
						c.报警低低限 AlarmLowlowLimit,c.报警低限 AlarmLowLimit,c.报警高高限 AlarmHighhighLimit,c.报警高限 AlarmHighLimit
						from (select * from SCADA_Station where code in @code and isnull(是否删除,0) = 0) sta
						join (select * from SCADA_Sensor where name in @name and isnull(是否删除,0) = 0) sen on sen.StationId = sta.Id
						join 配置_物联设备类型配置表 config on sta.LedgerID = config.ID
						join (select ID,设备类型,方案名称 from 报警_方案配置表  where isnull(是否删除,0) = 0  and  是否启用 = 1 )info on info.设备类型 = config.设备类型
						join  (
						    select 方案ID,ID 配置ID,取值方式 ,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限,标签名 sensor from 报警_设备类型配置表 where (是否删除=0 or 是否删除 is null)
							union
							select 方案ID,ID 配置ID,取值方式,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限,convert(varchar(50),pointAddressEntryID) sensor from 报警_地址方案配置表 where (是否删除=0 or 是否删除 is null)
							union
							select 方案ID,ID 配置ID,取值方式,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限,convert(varchar(50),sensorid) sensor from 报警_传感器配置表 where (是否删除=0 or 是否删除 is null) 
							)c on info.ID = c.方案ID  and ((c.sensor = sen.Name) OR (c.sensor=convert(varchar(50),sen.ID)) OR (convert(varchar(50),sen.PointAddressID)=c.sensor))
						group by sen.ID,sen.Name, info.ID, info.方案名称, c.取值方式 ,c.固定报警值 , c.报警低低限 ,c.报警低限 ,c.报警高高限 ,c.报警高限";
            // Both comma-style arguments pass through DBTool.ToStringArray to feed the IN lists.
            return await _dapper.QueryAsync<SensorAlarmInfo>(sql, new { code = DBTool.ToStringArray(deviceCode), name = DBTool.ToStringArray(indexName) });
        }
        /// <summary>
        /// 获取报警规则
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public async Task<List<AlarmReturnInfo>> GetDeviceAlarmRule(string deviceType)
        {
            // Only enabled specific-device schemes with live config, sensor and station rows are
            // read. Each row pairs a device with one sensor's thresholds.
            string sql = $@" select a.ID, d.CODE DeviceCode,d.Name DeviceName,c.Name SenName,b.取值方式 ValueType,b.固定报警值 FixedAlarmValue,
                                                 b.报警低低限 AlarmLowlowLimit,b.报警低限 AlarmLowLimit,b.报警高高限 AlarmHighhighLimit,b.报警高限 AlarmHighLimit
                                                 from 报警_方案配置表 a join 报警_传感器配置表 b on a.ID = b.方案ID
                                                 join SCADA_Sensor c on b.sensorID = c.ID
                                                 join SCADA_Station d on c.StationID = d.ID
                                                where 方案类型 = '针对特定设备有效' and 是否启用 = 1 and ISNULL(a.是否删除,0)= 0 and ISNULL(b.是否删除,0)= 0 
                                                and ISNULL(c.是否删除,0)= 0 and ISNULL(d.是否删除,0)= 0";
            if (!string.IsNullOrWhiteSpace(deviceType))
            {
                // Without a device type no type filter is added, so rules for every type are
                // returned.
                sql += $" and a.设备类型 in @types";
            }
            var pagedList = await _dapper.QueryAsync<SensorAlarmInfo>(sql, new { types = DBTool.ToStringArray(deviceType) });
            // Rows are grouped per device code and name, and each group keeps its sensor rows as
            // SensorAlarmInfos.
            return pagedList.GroupBy(x => new { x.DeviceCode, x.DeviceName }).Select(x => new AlarmReturnInfo
            {
                DeviceName = x.Key.DeviceName,
                DeviceCode = x.Key.DeviceCode,
                SensorAlarmInfos = x.ToList()
            }).ToList();
        }
        /// <summary>
        /// 获取在线率
        /// </summary>
        /// <param name="deviceCodes"></param>
        /// <param name="sensorIds"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        public async Task<double> GetSensorPassRate(string deviceCodes, string sensorIds, DateTime dateFrom, DateTime dateTo)
        {
            // Counts distinct calendar days touched by alarms that start in the range and returns
            // 1 minus that share of the range's days, rounded to two places before subtracting.
            string sql = @"select SensorID, 开始时间 StartTime, 结束时间 EndTime
                                from 报警_记录表 where 是否删除=0 
                                and 开始时间 between @dateFrom and @dateTo ";
            if (!string.IsNullOrWhiteSpace(sensorIds))
            {
                sql += " and SensorID in @sensorIds";
            }
            if (!string.IsNullOrWhiteSpace(deviceCodes))
            {
                sql += " and Code in @Code";
            }
            sql += " order by 开始时间 asc";
            var allAlarm = await _dapper.QueryAsync<AlarmRateM>(sql, new { dateFrom = dateFrom, dateTo = dateTo, sensorIds = DBTool.ToStringArray(sensorIds), Code = DBTool.ToStringArray(deviceCodes) });

            // The day count is inclusive. For example, dateFrom and dateTo 9 days apart at the
            // same time of day give 10.
            double totalAlarmDays = (dateTo - dateFrom).TotalDays + 1;
            List<string> alarmDay = new List<string>();
            foreach (var item in allAlarm)
            {
                // Days are counted from the record's start date. A record from 08:00 one day to
                // 20:00 the next lasts 1.5 days, (int) gives 1, and adding 1 gives 2, so both
                // dates are marked.
                int allday = (int)(item.EndTime - item.StartTime).TotalDays + 1;
                for (int i = 0; i < allday; i++)
                {
                    var everyday = item.StartTime.AddDays(i).ToString("yyyy-MM-dd");
                    if (!alarmDay.Contains(everyday))
                    {
                        alarmDay.Add(everyday);
                    }
                }
            }
            // For example, 3 alarm days out of 10 give 3/10 = 0.30 and a result of 0.7.
            // Overlapping records mark a day only once.
            return 1 - Math.Round(alarmDay.Count() / totalAlarmDays, 2);
        }


        /// <summary>
        /// 获取报警方案详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<List<AlarmInfoDetail>> GetAlarmSchemeDetail(int id)
        {
            // AlterTable runs first so that select * returns 自动转工单, 防范建议, 强制结束 and the other added
            // columns. Reading a missing column by name from a DataRow throws.
            await AlterTable();
            List<AlarmInfoDetail> response = new List<AlarmInfoDetail>();
            string sql = $"select * from 报警_方案配置表 where ID={id}";
            DataTable detailData = await _dapper.QueryAsync(sql);
            if (detailData == null || detailData.Rows.Count == 0)
            {
                throw new Exception("获取方案信息失败");
            }
            // ID is the key being filtered, so normally one row comes back. The loop builds one
            // detail object per row returned.
            foreach (DataRow detailRow in detailData.Rows)
            {
                AlarmInfoDetail alarmInfoDetail = new AlarmInfoDetail();
                alarmInfoDetail.ID = DBTool.ToInt(detailRow["ID"]);
                alarmInfoDetail.name = DBTool.ToString(detailRow["方案名称"]);
                alarmInfoDetail.InfoType = DBTool.ToString(detailRow["方案类型"]);
                alarmInfoDetail.Rule = DBTool.ToString(detailRow["组合规则"]);
                alarmInfoDetail.NotifyWay = DBTool.ToString(detailRow["推送方式"]);
                alarmInfoDetail.Users = DBTool.ToString(detailRow["推送人"]);
                alarmInfoDetail.Groups = DBTool.ToString(detailRow["推送组"]);
                alarmInfoDetail.IsPopup = DBTool.ToInt(detailRow["是否弹窗"]);
                alarmInfoDetail.IsVideoPopup = DBTool.ToInt(detailRow["是否视频弹窗"]);
                alarmInfoDetail.DelaySeconds = DBTool.ToInt(detailRow["延迟报警"]);
                alarmInfoDetail.SmartWork = DBTool.ToString(detailRow["智能工单"]);
                alarmInfoDetail.IsAutoWork = DBTool.ToInt(detailRow["自动转工单"]);
                alarmInfoDetail.CustomizeAlarmContent = DBTool.ToString(detailRow["自定义报警内容"]);
                alarmInfoDetail.Suggestions = DBTool.ToString(detailRow["防范建议"]);
                alarmInfoDetail.EventType = DBTool.ToString(detailRow["事件类型"]);
                alarmInfoDetail.isFault = detailRow["是否为故障"] == DBNull.Value ? 0 : DBTool.ToInt(detailRow["是否为故障"]);
                response.Add(alarmInfoDetail);
                switch (alarmInfoDetail.InfoType)
                {
                    case "针对所有设备有效":
                        {
                            sql = $"select * from 报警_设备类型配置表 where 方案ID={id} and ISNULL(是否删除,0)=0;";
                            DataTable alarmData = await _dapper.QueryAsync(sql);
                            if (alarmData == null || alarmData.Rows.Count == 0)
                            {
                                // When a scheme has no live child rows, the detail with only
                                // header values is returned at once.
                                return response;
                            }
                            foreach (DataRow alarmRow in alarmData.Rows)
                            {
                                DeviceTypeAlarm deviceTypeAlarm = new DeviceTypeAlarm();
                                deviceTypeAlarm.ID = DBTool.ToInt(alarmRow["ID"]);
                                deviceTypeAlarm.TagName = DBTool.ToString(alarmRow["标签名"]);
                                deviceTypeAlarm.Level = DBTool.ToInt(alarmRow["报警等级"]);
                                deviceTypeAlarm.HourFrom = DBTool.ToString(alarmRow["生效开始时间段"]);
                                deviceTypeAlarm.HourTo = DBTool.ToString(alarmRow["生效结束时间段"]);
                                deviceTypeAlarm.ComputeMode = DBTool.ToString(alarmRow["取值方式"]);
                                deviceTypeAlarm.IsForceEnd = DBTool.ToInt(alarmRow["强制结束"]);
                                if (alarmRow["报警低限"] != DBNull.Value)
                                {
                                    deviceTypeAlarm.Lower = DBTool.ToDouble(alarmRow["报警低限"]);
                                }
                                if (alarmRow["报警高限"] != DBNull.Value)
                                {
                                    deviceTypeAlarm.Higher = DBTool.ToDouble(alarmRow["报警高限"]);
                                }
                                if (alarmRow["报警低低限"] != DBNull.Value)
                                {
                                    deviceTypeAlarm.LLower = DBTool.ToDouble(alarmRow["报警低低限"]);
                                }
                                if (alarmRow["报警高高限"] != DBNull.Value)
                                {
                                    deviceTypeAlarm.HHigher = DBTool.ToDouble(alarmRow["报警高高限"]);
                                }
                                if (alarmRow["固定报警值"] != DBNull.Value)
                                {
                                    deviceTypeAlarm.Fix = DBTool.ToDouble(alarmRow["固定报警值"]);
                                }
                                // StartDate and ExpiryDate are taken from each child row in turn,
                                // so the detail shows the dates of the last row read.
                                alarmInfoDetail.StartDate = DBTool.ToDateString(alarmRow["生效开始日期"], "yyyy-MM-dd");
                                alarmInfoDetail.ExpiryDate = DBTool.ToDateString(alarmRow["生效结束日期"], "yyyy-MM-dd");
                                alarmInfoDetail.DeviceTypeAlarms.Add(deviceTypeAlarm);
                            }
                            break;
                        }
                    case "针对特定版本有效":
                        {
                            sql = $"select * from 报警_地址方案配置表 where 方案ID={id} and ISNULL(是否删除,0)=0";
                            DataTable dataAddressScheme = await _dapper.QueryAsync(sql);
                            if (dataAddressScheme == null || dataAddressScheme.Rows.Count == 0)
                            {
                                return response;
                            }
                            foreach (DataRow detailAddressSchemeRow in dataAddressScheme.Rows)
                            {
                                AddressSchemeAlarm schemeAlarm = new AddressSchemeAlarm();
                                schemeAlarm.ID = DBTool.ToInt(detailAddressSchemeRow["ID"]);
                                schemeAlarm.PointAddressEntryID = DBTool.ToInt(detailAddressSchemeRow["PointAddressEntryID"]);
                                schemeAlarm.Level = DBTool.ToInt(detailAddressSchemeRow["报警等级"]);
                                schemeAlarm.HourFrom = DBTool.ToString(detailAddressSchemeRow["生效开始时间段"]);
                                schemeAlarm.HourTo = DBTool.ToString(detailAddressSchemeRow["生效结束时间段"]);
                                schemeAlarm.ComputeMode = DBTool.ToString(detailAddressSchemeRow["取值方式"]);
                                schemeAlarm.IsForceEnd = DBTool.ToInt(detailAddressSchemeRow["强制结束"]);
                                if (detailAddressSchemeRow["报警低限"] != DBNull.Value)
                                {
                                    schemeAlarm.Lower = DBTool.ToDouble(detailAddressSchemeRow["报警低限"]);
                                }
                                if (detailAddressSchemeRow["报警高限"] != DBNull.Value)
                                {
                                    schemeAlarm.Higher = DBTool.ToDouble(detailAddressSchemeRow["报警高限"]);
                                }
                                if (detailAddressSchemeRow["报警低低限"] != DBNull.Value)
                                {
                                    schemeAlarm.LLower = DBTool.ToDouble(detailAddressSchemeRow["报警低低限"]);
                                }
                                if (detailAddressSchemeRow["报警高高限"] != DBNull.Value)
                                {
                                    schemeAlarm.HHigher = DBTool.ToDouble(detailAddressSchemeRow["报警高高限"]);
                                }
                                if (detailAddressSchemeRow["固定报警值"] != DBNull.Value)
                                {
                                    schemeAlarm.Fix = DBTool.ToDouble(detailAddressSchemeRow["固定报警值"]);
                                }
                                // Each rule needs its PointAddressEntry row. An ID with no
                                // matching entry throws and aborts the whole detail.
                                string sqlAddress = $"select * from PointAddressEntry where ID={schemeAlarm.PointAddressEntryID}";
                                DataTable dataTableAddress = await _dapper.QueryAsync(sqlAddress);
                                if (dataTableAddress == null || dataTableAddress.Rows.Count == 0)
                                {
                                    throw new Exception("获取地址方案信息失败");
                                }

                                foreach (DataRow rowAddress in dataTableAddress.Rows)
                                {
                                    schemeAlarm.TagName = DBTool.ToString(rowAddress["名称"]);
                                    // The version ID comes from the entry, so AddressSchemeID ends
                                    // up as the version of the last rule read.
                                    alarmInfoDetail.AddressSchemeID = DBTool.ToInt(rowAddress["版本ID"]);
                                }
                                alarmInfoDetail.StartDate = DBTool.ToDateString(detailAddressSchemeRow["生效开始日期"], "yyyy-MM-dd");
                                alarmInfoDetail.ExpiryDate = DBTool.ToDateString(detailAddressSchemeRow["生效结束日期"], "yyyy-MM-dd");
                                alarmInfoDetail.AddressSchemeAlarms.Add(schemeAlarm);
                            }
                            break;
                        }
                    case "针对特定设备有效":
                        {
                            // Grouping by the rule values and sensor name collapses a rule stored
                            // once per station into one row, since such rows differ only by
                            // sensorID.
                            sql = $@" select b.name,方案ID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,报警低低限,报警高限,报警高高限,固定报警值,a.是否删除,自定义报警内容,a.强制结束 
                                from 报警_传感器配置表 a left
                                join SCADA_Sensor b
                                on a.sensorID = b.ID
                                where a.方案ID = {id} and ISNULL(a.是否删除,0)= 0
                                group by 方案ID,报警等级,生效开始日期,生效结束日期,生效开始时间段,生效结束时间段,取值方式,报警低限,报警低低限,报警高限,报警高高限,固定报警值,a.是否删除,自定义报警内容,a.强制结束,b.Name ";

                            DataTable dataSensorScheme = await _dapper.QueryAsync(sql);
                            if (dataSensorScheme == null || dataSensorScheme.Rows.Count == 0)
                            {
                                return response;
                            }
                            // Device codes come from every config row of the scheme, soft-deleted
                            // ones included, because the subquery has no 是否删除 filter.
                            sql = $"select distinct b.Code from SCADA_Sensor a join SCADA_Station b on a.StationID=b.ID where a.ID in (select sensorID from 报警_传感器配置表 where 方案ID ={id})";
                            // The cast needs QueryAsync<string> to return a List<string>. Any
                            // other sequence type throws InvalidCastException.
                            alarmInfoDetail.DeviceCodes = (List<string>)await _dapper.QueryAsync<string>(sql);
                            foreach (DataRow rowAddress in dataSensorScheme.Rows)
                            {
                                SensorAlarm sensorAlarm = new SensorAlarm();
                                sensorAlarm.Level = DBTool.ToInt(rowAddress["报警等级"]);
                                sensorAlarm.HourFrom = DBTool.ToString(rowAddress["生效开始时间段"]);
                                sensorAlarm.HourTo = DBTool.ToString(rowAddress["生效结束时间段"]);
                                sensorAlarm.ComputeMode = DBTool.ToString(rowAddress["取值方式"]);
                                sensorAlarm.IsForceEnd = DBTool.ToInt(rowAddress["强制结束"]);
                                if (rowAddress["报警低限"] != DBNull.Value)
                                {
                                    sensorAlarm.Lower = DBTool.ToDouble(rowAddress["报警低限"]);
                                }
                                if (rowAddress["报警高限"] != DBNull.Value)
                                {
                                    sensorAlarm.Higher = DBTool.ToDouble(rowAddress["报警高限"]);
                                }
                                if (rowAddress["报警低低限"] != DBNull.Value)
                                {
                                    sensorAlarm.LLower = DBTool.ToDouble(rowAddress["报警低低限"]);
                                }
                                if (rowAddress["报警高高限"] != DBNull.Value)
                                {
                                    sensorAlarm.HHigher = DBTool.ToDouble(rowAddress["报警高高限"]);
                                }
                                if (rowAddress["固定报警值"] != DBNull.Value)
                                {
                                    sensorAlarm.Fix = DBTool.ToDouble(rowAddress["固定报警值"]);
                                }
                                sensorAlarm.TagName = DBTool.ToString(rowAddress["name"]);
                                alarmInfoDetail.StartDate = DBTool.ToDateString(rowAddress["生效开始日期"], "yyyy-MM-dd");
                                alarmInfoDetail.ExpiryDate = DBTool.ToDateString(rowAddress["生效结束日期"], "yyyy-MM-dd");
                                alarmInfoDetail.SensorAlarms.Add(sensorAlarm);
                            }
                            break;
                        }
                }
            }
            return response;
        }
        /// <summary>
        /// 获取指标列表
        /// </summary>
        /// <param name="type">1.所有方案 2.特定版本 3.特定设备</param>
        /// <param name="query">1. query[0]设备类型 2.  query[0] 地址方案ID 3.query[] 设备编码</param>
        /// <returns></returns>
        public async Task<List<string>> GetTagNameList(IndecatorM model)
        {
            List<string> response = new List<string>();
            // Lists candidate tag names for model.type: "1" for all devices of a type, "2" for one
            // address version, "3" for specific stations. keyWord narrows them with LIKE
            // %keyWord%. An empty result throws rather than returning an empty list, and an
            // unrecognised type returns an empty list.
            if (string.IsNullOrWhiteSpace(model.type) || model.query == null || model.query.Count == 0)
            {
                throw new Exception("type、query参数不能为空");
            }
            string sql = "";
            switch (model.type)
            {
                case "1":
                    {
                        // Type 1 maps the device type to its 地址方案名, then to non-deleted
                        // pointAddress versions with that FName, and lists their active,
                        // non-deleted entries' names.
                        sql = "select distinct 名称 from pointAddressEntry where 版本ID in (select ID from pointAddress where FName in (select 地址方案名 from 配置_物联设备类型配置表 where 设备类型=@deviceType) and FIsDelete=0)\n                             and 是否激活=1 and (是否删除=0 or 是否删除 is null)";
                        if (!string.IsNullOrWhiteSpace(model.keyWord))
                        {
                            sql += $" and 名称 like @keyWord ";
                        }
                        DataTable dataNameAll = await _dapper.QueryAsync(sql, new { keyWord = "%" + model.keyWord + "%", deviceType = model.query[0] });
                        if (dataNameAll == null || dataNameAll.Rows.Count == 0)
                        {
                            throw new Exception("获取所有设备的指标列表失败");
                        }
                        foreach (DataRow rowName in dataNameAll.Rows)
                        {
                            string tagName = DBTool.ToString(rowName["名称"]);
                            response.Add(tagName);
                        }
                        break;
                    }
                case "2":
                    {
                        sql = "select distinct 名称 from pointAddressEntry where 版本ID=@versionId and 是否激活=1 and (是否删除=0 or 是否删除 is null)";

                        if (!string.IsNullOrWhiteSpace(model.keyWord))
                        {
                            sql += " and 名称 like @keyWord";
                        }
                        // For type 2, query[0] is bound as the version ID.
                        DataTable dataNameDevice = await _dapper.QueryAsync(sql, new { keyWord = "%" + model.keyWord + "%", versionId = model.query[0] });
                        if (dataNameDevice == null || dataNameDevice.Rows.Count == 0)
                        {
                            throw new Exception("获取特定版本的指标列表失败");
                        }
                        foreach (DataRow rowName in dataNameDevice.Rows)
                        {
                            string tagName = DBTool.ToString(rowName["名称"]);
                            response.Add(tagName);
                        }
                        break;
                    }
                case "3":
                    {
                        sql = "select distinct Name from SCADA_Sensor where stationID in (select ID from SCADA_Station where Code in @codes \n                           and (是否删除=0 or 是否删除 is null)) and (是否删除=0 or 是否删除 is null)";
                        if (!string.IsNullOrWhiteSpace(model.keyWord))
                        {
                            sql += $" and Name like  @keyWord";
                        }
                        // For type 3, the whole query list is bound as the station code list, and
                        // only live sensors at live stations are returned.
                        DataTable dataTableName = await _dapper.QueryAsync(sql, new { keyWord = "%" + model.keyWord + "%", codes = model.query });
                        if (dataTableName == null || dataTableName.Rows.Count == 0)
                        {
                            throw new Exception("获取特定设备的指标列表失败");
                        }
                        foreach (DataRow rowName in dataTableName.Rows)
                        {
                            string tagName = DBTool.ToString(rowName["Name"]);
                            response.Add(tagName);
                        }
                        break;
                    }
            }
            return response;
        }
        /// <summary>
        /// 获取报警对应的事件类型
        /// </summary>
        /// <returns></returns>
        public async Task<List<AlarmEvent>> GetAlarmEventTypeList()
        {
            // Joins each work-order event to the field list of its main table, giving one row per
            // event and field.
            string sql = @"select 事件名称 as EventName,事件主表 as EventTable,字段名 as FieldName 
                           from [dbo].[工单事件配置表] conf
                           inner join [dbo].[工单表字段配置表] fconf
                           on conf.事件主表 = fconf.表名";
            var dataSource = await _dapper.QueryAsync<AlarmEventDto>(sql);
            string[] alarmConfigAlarmFields = new string[]
            {
                "报警记录ID",
                "报警级别",
                "报警来源",
                "报警站点",
                "报警指标",
                "报警数据",
                "报警类型",
                "报警内容",
                "报警时间",
                "备注"
            };
            // Collapses the rows to one AlarmEvent per (name, table) pair.
            var allAlarmEvent = dataSource.GroupBy(w => new { w.EventName, w.EventTable }).Select(w => new AlarmEvent { EventName = w.Key.EventName, EventTable = w.Key.EventTable });
            List<AlarmEvent> list = new List<AlarmEvent>();
            foreach (var item in allAlarmEvent)
            {
                // Except leaves the required fields the event lacks, and zero means all ten exist;
                // an event missing only 备注 is dropped. Fields are gathered by EventName alone, so
                // tables of events sharing a name count together.
                if (alarmConfigAlarmFields.Except(dataSource.Where(w => w.EventName == item.EventName).Select(w => w.FieldName)).Count() == 0)
                {
                    list.Add(item);
                }
            }
            return list;
        }


        public async Task<bool> AlertCacheUsers()
        {
            // SiteCode is required. The IoT platform's AlertCacheUsers action is then called with
            // {"SiteCode": ...}, and its "0000" check is the return value.
            string sitecode = await _business.GetSysConfigurateValue("SiteCode", "");
            if (string.IsNullOrWhiteSpace(sitecode))
            {
                throw new Exception("获取siteCode失败!");
            }

            JObject job = new JObject
            {
                { "SiteCode", sitecode }
            };

            string content = JsonConvert.SerializeObject(job);

           return await IotInternalcall("AlertCacheUsers",content);
        }

        /// <summary>
        /// 自动转工单
        /// </summary>
        /// <returns></returns>
        public async Task AutoTurnToRepairOrder()
        {
            // Turns alarm records of schemes with 智能工单 set into workflow events submitted as the
            // admin user. A user ID of 0 or less throws before anything else is read.
            int userId = await _dapper.ExecuteScalarAsync<int>("SELECT 用户ID FROM Flow_Users WHERE 名称='admin'");
            if (userId <= 0)
            {
                throw new Exception("获取admin的用户ID失败");
            }
            List<IotDeviceTypeConfig> deviceTypeConfigs = await _business.GetDeviceTypeConfigList();
            if (deviceTypeConfigs == null)
            {
                throw new Exception("请输入正确的DeviceType!");
            }
            List<string> sqlList = new List<string>();
            foreach (var item in deviceTypeConfigs)
            {
                // Each device type's ledger table contributes 编码, a display name (设备简称 when
                // non-blank, otherwise 设备名称) and 坐标位置. The table name comes from the
                // configuration.
                sqlList.Add($"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,坐标位置 FROM {item.AccountTableName} WHERE 是否删除=0");
            }

            // Records are read from 报警_记录表 regardless of their own 是否删除 flag or end time. The
            // final WHERE keeps only records whose scheme is not deleted and has 智能工单 set, newest
            // first.
            string sql = $@"SELECT t1.ID alertlogID, t1.报警等级 AlertLevel, acc.设备名称 StationName,
                        t1.报警内容 alertDescription, t1.开始时间 StartTime, t1.报警值 alertValue, 
                        sen.Name SensorName,sen.ID SensorID, acc.坐标位置 coordinate, t2.智能工单 autoOrder 
                     FROM (SELECT ID,报警等级,报警内容,开始时间,报警值,Code,SensorID,方案ID FROM 报警_记录表)t1
                     LEFT JOIN (SELECT ID,智能工单 FROM 报警_方案配置表 WHERE ISNULL(是否删除,0)<>1 and 智能工单 is not null)t2 on t2.ID = t1.方案ID
                     LEFT JOIN ({string.Join(" UNION ", sqlList)}) acc on acc.编码 = t1.Code
                     LEFT JOIN (SELECT ID,Name FROM SCADA_Sensor WHERE ISNULL(是否删除,0)<>1)sen on sen.ID = t1.SensorID
					 WHERE 智能工单 is not null order by 开始时间 desc";


            var alarmInfo = await _dapper.QueryAsync<SCADAAlertInfo>(sql);
            // When no record qualifies, this throws and the workflow service is never contacted.
            if (!alarmInfo.Any())
            {
                throw new Exception("暂无报警信息可以转工单！");
            }
            var alarms = new List<SCADAAlertInfo>();
            foreach (var item in alarmInfo)
            {
                item.alertValue = DBTool.ToDouble(item.alertValue, 3).ToString();
                if (string.IsNullOrWhiteSpace(item.alertLevel))
                {
                    item.alertLevel = "1";
                }

                item.startTime = DBTool.ToDateString(item.startTime, "yyyy-MM-dd HH:mm:ss");

                // Records without a sensor ID are skipped. 智能工单 "全部" forwards every level, and any
                // other value forwards only level "2".
                if (!string.IsNullOrEmpty(item.sensorID))
                {
                    if (item.autoOrder == "全部")
                    {
                        alarms.Add(item);
                    }
                    else
                    {
                        if (item.alertLevel == "2")
                        {
                            alarms.Add(item);
                        }
                    }
                }
            }
            //都要工作流的信息 取一次
            var accountModel = await _business.GetDictionaryInfoAll("服务器信息", "WorkFlow服务");
            // The workflow base URL is the first entry under 服务器信息 / WorkFlow服务. Having none
            // throws before any HTTP call.
            if (!accountModel.Any())
            {
                throw new Exception("获取WorkFlow服务地址异常。请在运维字典里配置 【WorkFlow服务】节点！");
            }
            //http get
            string httpError = null;
            // Fetches the flow configuration for event 系统报警 as the admin user. A transport error
            // or a code other than 0 throws.
            string result = Panda.Common.HttpHelper.HttpGet(accountModel.First().FieldValue + string.Format("/PandaWorkFlow/WorkFlow/EventManage/GetFlowCenterData?userID={0}&type=web&systemType=业务系统&eventName=系统报警", userId), "", ref httpError);
            if (!string.IsNullOrWhiteSpace(httpError))
            {
                throw new Exception("内部调用/PandaWorkFlow/WorkFlow/EventManage/GetFlowCenterData服务获取事件流程信息失败：" + httpError);
            }
            ResponseBase<List<FlowCenterData>> request = JsonConvert.DeserializeObject<ResponseBase<List<FlowCenterData>>>(result);
            if (request.code != 0)
            {
                throw new Exception("无法获取事件的配置信息，请联系系统管理员");
            }
            // Only the entry whose TableName is SCADA报警事件表 supplies the business code, flow and
            // node used for every post.
            var flowCenterData = request.data.FirstOrDefault(x => x.TableName == "SCADA报警事件表");
            if (flowCenterData == null)
            {
                throw new Exception("无法获取事件的配置信息，请联系系统管理员");
            }

            // Each alarm is posted separately. A failure throws inside the loop, and the alarms
            // posted before it stay submitted.
            foreach (var alert in alarms)
            {
                FlowInfoPostParam flowInfoParam = new FlowInfoPostParam();
                flowInfoParam.caseInfo.BizCode = flowCenterData.BizCode;
                flowInfoParam.caseInfo.EventMainTable = flowCenterData.TableName;
                flowInfoParam.caseInfo.EventName = flowCenterData.EventName;
                flowInfoParam.caseInfo.FlowName = flowCenterData.FlowName;
                flowInfoParam.caseInfo.NodeName = flowCenterData.NodeName;
                flowInfoParam.caseInfo.IsCreate = flowCenterData.IsCreate;
                flowInfoParam.caseInfo.Opinion = "请快速办理!";
                flowInfoParam.caseInfo.Station = "站点_全部";
                flowInfoParam.caseInfo.TableGroup = "";
                flowInfoParam.caseInfo.UserID = userId;


                List<TableValue> tableValues = new List<TableValue>();

                tableValues.Add(new TableValue() { FieldName = "报警记录ID", FieldValue = alert.alertlogID});
                // Level "1" is sent as 普通 and anything else as 紧急. Blank levels were already
                // defaulted to "1".
                tableValues.Add(new TableValue() { FieldName = "报警级别", FieldValue = alert.alertLevel == "1" ? "普通" : "紧急" });
                tableValues.Add(new TableValue() { FieldName = "报警来源", FieldValue = alert.stationName});
                tableValues.Add(new TableValue() { FieldName = "报警内容", FieldValue = alert.alertDescription});
                tableValues.Add(new TableValue() { FieldName = "报警时间", FieldValue = alert.startTime});
                tableValues.Add(new TableValue() { FieldName = "报警数据", FieldValue = alert.alertValue});
                tableValues.Add(new TableValue() { FieldName = "报警站点", FieldValue = "平台管理员" });
                tableValues.Add( new TableValue() { FieldName = "报警指标", FieldValue = alert.sensorName});
                tableValues.Add(new TableValue() { FieldName = "备注", FieldValue = "自动转工单!"});
                tableValues.Add(new TableValue() { FieldName = "事件名称", FieldValue = "系统报警"});
                tableValues.Add(new TableValue() { FieldName = "上报人名称", FieldValue = "admin"});
                tableValues.Add(new TableValue() { FieldName = "上报时间", FieldValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")});
                tableValues.Add(new TableValue() { FieldName = "上报站点", FieldValue = "站点_全部"});
                tableValues.Add(new TableValue() { FieldName = "处理站点", FieldValue = "站点_全部"});
                tableValues.Add(new TableValue() { FieldName = "上报人部门", FieldValue = "平台管理员"});
                tableValues.Add(new TableValue() { FieldName = "坐标位置", FieldValue = alert.coordinate});
                //Values
                flowInfoParam.flowNodeMeta.Values = tableValues;

                string postResult = Panda.Common.HttpHelper.HttpPost(accountModel.First().FieldValue + "/PandaWorkFlow/WorkFlow/EventManage/PostFlowNodeData", "", JsonConvert.SerializeObject(flowInfoParam), ref httpError);
                if (!string.IsNullOrWhiteSpace(httpError))
                {
                    throw new Exception("内部调用/PandaWorkFlow/WorkFlow/EventManage/PostFlowNodeData服务事件上报失败：" + httpError);
                }
                // A returned data value of 0 or less counts as a failed dispatch for this alarm
                // record.
                if (JsonConvert.DeserializeObject<ResponseBase<int>>(postResult).data <= 0)
                {
                    throw new Exception("报警记录ID为" + alert.alertlogID + "上报并分派失败!");
                }
            }
        }
        /// <summary>
        ///  报警规则同步 : 手动同步    异步任务
        /// </summary>
        /// <returns></returns>
        public async Task RegAlarmListener()
        {
            //(1.更改表中【是否监听报警】内容为1;2.如果设置页面是开启，则执行代码去开启数据库任务，如果页面是关闭，也需要执行代码去关闭数据库任务。
            if (await _business.GetSysConfigurateValue("报警版本", "") == "4.1")
            {
                // With 报警版本 "4.1", the 物联平台报警 setting is switched on and the IoT alert service is
                // started. Otherwise the SQL Agent alarm jobs are enabled. The results of
                // StartIOTAlarm and StartDBJob are discarded.
                string sql = "update [配置_系统信息表] set 配置项值 = '1', 是否启用=1 where 配置项名称 = '物联平台报警'";
                await _dapper.ExecuteAsync(sql);
                await StartIOTAlarm();
            }
            else
            {
                await StartDBJob();
            }
        }
        public async Task DeleteAlarmListener()
        {
            // Mirrors RegAlarmListener based on the current setting: blank or "0" disables the
            // database jobs, any other value stops the IoT service. The setting itself is not
            // changed.
            string infoType = await _business.GetSysConfigurateValue("物联平台报警", "");
            if (infoType == "" || infoType == "0")
            {
                await StopDBJob();
            }
            else
            {
                await StopIOTAlarm();
            }
        }


        public async Task EndAlarm()
        {
            // Closes every open record in 报警_记录表, across all schemes, with the current local time
            // formatted yyyy-MM-dd HH:mm:ss.
            string time = DBTool.ToDateString(DateTime.Now, "yyyy-MM-dd HH:mm:ss");
            await _dapper.ExecuteAsync($"update 报警_记录表 set 结束时间 = '{time}' where 结束时间 is null ");
        }


        /// <summary>
        /// 检查作业是否启动
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsJobStart()
        {
            // Only the first matching job decides the answer. With no job found the method returns
            // false.
            bool isStart = false;
            var data = (await GetJobInfos()).FirstOrDefault();
            if (data != null)
            {
                isStart = data.Enabled == "1";
            }
            return isStart;
        }

        /// <summary>
        /// 作业设置为启用
        /// </summary>
        /// <returns></returns>
        public async Task<Panda.Common.JSONResult.Status> StartDBJob()
        {
            Panda.Common.JSONResult.Status status = new Panda.Common.JSONResult.Status();

            try
            {
                // Only the first job found is enabled. Failures come back in the Status instead of
                // being thrown: "2001" for not found, already enabled or an exception, and "2002"
                // for no affected rows. On success the newly constructed Status is returned
                // unchanged.
                var data = (await GetJobInfos()).FirstOrDefault();
                if (data == null)
                {
                    status.statusCode = "2001";
                    status.errMsg = "未查询到作业的启用状态，启用作业失败！";
                    return status;
                }
                // Any Enabled value other than "0" is treated as already enabled.
                if (data.Enabled != "0")
                {
                    status.statusCode = "2001";
                    status.errMsg = "作业已是启用状态，启用作业失败！";
                    return status;
                }

                // IF EXISTS checks the job name in sysjobs_view before sp_update_job is called
                // with the job_id text.
                string sql = $@"IF EXISTS(SELECT job_id FROM msdb.dbo.sysjobs_view WHERE name = N'{data.Name}') EXEC msdb.dbo.sp_update_job @job_id = N'{data.JobId}', @enabled = 1";
                if (await _dapper.ExecuteAsync(sql) <= 0)
                {
                    status.statusCode = "2002";
                    status.errMsg = "作业启用失败！";
                }
                return status;
            }
            catch (Exception ex)
            {
                status.statusCode = "2001";
                status.errMsg = "作业启用失败，" + ex.Message;
                return status;
            }
        }

        /// <summary>
        /// 作业设置为停用
        /// </summary>
        /// <returns></returns>
        public async Task<Panda.Common.JSONResult.Status> StopDBJob()
        {
            Panda.Common.JSONResult.Status status = new Panda.Common.JSONResult.Status();

            try
            {
                // Disables every matching job, not just the first. If an exception occurs, jobs
                // handled before it stay disabled and the error comes back as status "2001".
                var jobs = await GetJobInfos();

                foreach (var item in jobs)
                {
                    string sql = $@"IF EXISTS(SELECT job_id FROM msdb.dbo.sysjobs_view WHERE name = N'{item.Name}') EXEC msdb.dbo.sp_update_job @job_id = N'{item.JobId}', @enabled = 0";
                    await _dapper.ExecuteAsync(sql);
                }
                return status;
            }
            catch (Exception ex)
            {
                status.statusCode = "2001";
                status.errMsg = "作业停用失败，" + ex.Message;
                return status;
            }
        }

        private async Task<IEnumerable<JobInfoModel>> GetJobInfos()
        {
            // The database name is parsed from the workflow connection string. A job qualifies
            // when one of its steps runs in that database and calls GenerateSingleAlarmRecord,
            // GenerateOrAlarmRecord or GenerateAndAlarmRecord. distinct removes duplicates from
            // jobs with several such steps.
            string dbName = ConfigHelper.ResolveConnectionString(ConfigHelper.WorkflowConnectionString, DBType.SqlServer).dbName;
            string sql = $@"SELECT distinct CONVERT(varchar(255), jobview.job_id) as JobId, job.name as Name,jobview.enabled as Enabled from [msdb].[dbo].[sysjobsteps] jobsteps 
                left join [msdb].[dbo].[sysjobs] job on jobsteps.job_id = job.job_id
                left join msdb.dbo.sysjobs_view jobview on job.name = jobview.name
                where jobsteps.database_name = '{dbName}' and (jobsteps.command like '%exec GenerateSingleAlarmRecord%' or jobsteps.command like '%exec GenerateOrAlarmRecord%' 
                or jobsteps.command like '%exec GenerateAndAlarmRecord%') ";
            return await _dapper.QueryAsync<JobInfoModel>(sql);
        }

        /// <summary>
        /// 对报警记录表禁用触发器
        /// </summary>
        /// <returns></returns>
        public async Task DisableTrigger()
        {
            // Turns off AddAlarmTrigger on 报警_记录表. Nothing in this class turns it back on.
            string sql = "ALTER TABLE [报警_记录表] DISABLE TRIGGER AddAlarmTrigger";
            await _dapper.ExecuteAsync(sql);
        }


        /// <summary>
        /// 是否是物联平台报警
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsIOTAlarm()
        {
            // True only for exactly "1". Other methods treat any value except "" and "0" as on, so
            // a value like "2" enables sync there but returns false here.
            return await _business.GetSysConfigurateValue("物联平台报警", ConfigHelper.WorkflowConnectionString) == "1";
        }

        public async Task<bool> StartIOTAlarm()
        {
            return await OperateAlert("StartAlertService");
        }

        public async Task<bool> StopIOTAlarm()
        {
            return await OperateAlert("StopAlertService");
        }


        private async Task<bool> OperateAlert(string operationType)
        {
            // SiteCode is sent as read, even when empty. This method does no blank check, unlike
            // the scheme actions.
            string site = await _business.GetSysConfigurateValue("SiteCode", ConfigHelper.WorkflowConnectionString);
            JObject job = new JObject
            {
                { "SiteCode", site }
            };
            string httpError = "";
            var iotUrl =await _business.GetIotPlatformUrl("");
            // The body is posted to the IoT base URL plus "/" plus the operation name. A transport
            // error throws, and the result is true only for statusCode "0000".
            string callout = Common.HttpHelper.HttpPost(iotUrl + "/" +operationType , "", job.ToString(), ref httpError);
            if (!string.IsNullOrWhiteSpace(httpError))
            {
                throw new Exception(httpError);
            }
            return JsonConvert.DeserializeObject<Panda.Common.JSONResult.Status>(callout).statusCode == "0000" ? true : false;
        }
        #region 获取实时报警列表
        public async Task<List<AlarmRecord>> GetAlarmRealTime(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess)
        {
            // All three filters are required. Each comma-separated level must parse as an integer,
            // so "1,2" passes, while "1,x" and "1," throw because an empty item fails TryParse.
            if (string.IsNullOrWhiteSpace(deviceType) || string.IsNullOrWhiteSpace(level) || string.IsNullOrWhiteSpace(type))
            {
                throw new Exception("未传入正确的设备类型、报警级别、报警类型。");
            }
            string[] levels = level.Split(',');
            int tempLevel = 0;
            foreach (string item in levels)
            {
                if (!int.TryParse(item, out tempLevel))
                {
                    throw new Exception("报警级别格式应为，隔开的数字");
                }
            }
            return await _alarm.GetAlarmRealTime(deviceType, level, type, userID, dateFrom, dateTo, code, userAccess);
        }

        public async Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess, bool isFocus, int pageIndex, int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack)
        {
            // Uses the same checks as GetAlarmRealTime before handing the paging, sorting and
            // focus options to the repository.
            if (string.IsNullOrWhiteSpace(deviceType) || string.IsNullOrWhiteSpace(level) || string.IsNullOrWhiteSpace(type))
            {
                throw new Exception("未传入正确的设备类型、报警级别、报警类型。");
            }
            string[] levels = level.Split(',');
            int tempLevel = 0;
            foreach (string item in levels)
            {
                if (!int.TryParse(item, out tempLevel))
                {
                    throw new Exception("报警级别格式应为，隔开的数字");
                }
            }
            return await _alarm.GetAlarmRealTimeV3(deviceType, level, type, userID, dateFrom, dateTo, code, userAccess, isFocus, pageIndex, pageSize, sortFields, direction, isMarks, name, isIgnoreAlertFeedBack);
        }
        public async Task AddAlarmFeedBack(int alertID, string userName, string words, bool IsTransWorkOrder)
        {
            // Inserts the feedback row and reads its ID back through @@identity as text. It then
            // links that ID and the work-order flag (1 or 0) to the record in 报警_记录表_实时表 only.
            DateTime time = DateTime.Now;
            string sql = $"insert SCADA_AlertFeedBack (反馈人,反馈时间,反馈内容) values(@userName,@time,@words);\n                           select @@identity ID";
            string strId = await _dapper.ExecuteScalarAsync<string>(sql, new { userName = userName, time = time, words = words });
            // A blank identity result throws, and no alarm record is touched.
            if (!string.IsNullOrWhiteSpace(strId))
            {
                sql = $"update 报警_记录表_实时表 set 反馈ID= @feedbackId,IsTransWorkOrder = @isTransWorkOrder where ID={alertID}";
                await _dapper.ExecuteAsync(sql, new { feedbackId = DBTool.ToInt(strId), isTransWorkOrder = IsTransWorkOrder ? 1 : 0 });
            }
            else
            {
                throw new Exception("报警反馈添加失败");
            }
        }
        #endregion
        #region 报警侧边功能建议
        public async Task<IEnumerable<AlarmAdvice>> GetAlarmAdvice(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            // Ranks knowledge-base entries by the number of matching alarms that have no feedback
            // yet, for the given device types, date range and permission filter.
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            // 指标名称 holds comma-separated tag names. REPLACE wraps them as XML, so "A,B" becomes
            // <root><v>A</v><v>B</v></root>, and OUTER APPLY over the v nodes yields one row per
            // name for the join on sensor Name.
            string sql = $@"select ID,类型 Type,标题 Title,详情 Advice,count(*) Num from (
            select * from (SELECT A.ID,类型,标题,详情, B.指标名称 FROM
            (
              SELECT ID,类型,标题,详情, 指标名称 = CONVERT(xml,'<root><v>' + REPLACE(指标名称, ',', '</v><v>') + '</v></root>') FROM 台账_专家知识库
              where ISNULL(是否删除,0)=0
            ) A OUTER APPLY
            (
              SELECT 指标名称 = N.v.value('.', 'varchar(100)') FROM A.指标名称.nodes('/root/v') N(v)
            ) B) a join 
            (select b.ID 报警ID,c.Name from 报警_记录表 b join SCADA_Sensor c on b.SensorID=c.ID
            join 报警_方案配置表 e on b.方案ID=e.ID  
            join SCADA_Station sta on b.Code = sta.Code
            where b.开始时间>=@dateFrom and b.开始时间<=@dateTo and e.设备类型 in @devices
            {staWhere}
            and ISNULL(b.是否删除,0)=0 and ISNULL(c.是否删除,0)=0 and ISNULL(e.是否删除,0)=0 and 反馈ID is null) d on a.指标名称 = d.Name
            ) T group by ID,类型,标题,详情
            order by Num desc";
            return await _dapper.QueryAsync<AlarmAdvice>(sql, new { dateFrom = dateFrom, dateTo = dateTo, devices = DBTool.ToStringArray(deviceType) });
        }
        private async Task<string> GeneralProcessing(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            // Checks the required filters and builds the permission condition shared by the
            // statistics queries. The condition refers to alias sta, so every caller's SQL must
            // join SCADA_Station as sta.
            if (string.IsNullOrWhiteSpace(deviceType) || string.IsNullOrWhiteSpace(dateFrom) || string.IsNullOrWhiteSpace(dateTo))
            {
                throw new Exception("未传入正确的设备类型、开始时间、结束时间");
            }
            string staWhere = "";
            // When userAccess is false or userID is 0 or less, the empty string is returned and no
            // station restriction applies.
            if (userAccess && userID > 0)
            {
                var validSql = await _business.GetPermissionSql(userID);
                if (string.IsNullOrWhiteSpace(validSql))
                {
                    // A blank permission SQL also means no restriction: the method returns "" at
                    // once.
                    return "";
                }
                // Allowed stations are those whose code is in the permission set and the children
                // of those stations, found through PID.
                var validList = await _dapper.QueryAsync<string>("select Code from SCADA_Station where (Code in (" + validSql + ") or PID in (select ID from SCADA_Station where Code in (" + validSql + ")))");
                if (!validList.Any())
                {
                    //权限过滤为一 
                    throw new Exception("您暂无此设备类型设备权限！");
                }
                // Up to 1000 codes are inlined as quoted literals, for example sta.Code in
                // ('A','B'). Above that, the permission SQL itself is embedded as the subquery.
                if (validList.Count() <= 1000)
                {
                    staWhere = " and (sta.Code in (" + string.Join(",", validList.Select(a => $"'{a}'")) + @") 
                                          or sta.PID in (select ID from SCADA_Station where Code in (" + string.Join(",", validList.Select(a => $"'{a}'")) + ")))";

                }
                else if (validList.Count() > 1000)
                {
                    //sql过滤
                    staWhere = " and (sta.Code in (" + validSql + @") 
                                          or sta.PID in (select ID from SCADA_Station where Code in (" + validSql + ")))";
                }
            }

            return staWhere;
        }
        /// <summary>
        /// 获取报警同比环比
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="dateType"></param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        public async Task<AlarmYoY> GetAlarmCompare(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess)
        {
            // Counts alarms in the range, in a previous window (环比) and in the same window one
            // year earlier (同比), and returns per-bucket counts by category.
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);

            #region sql
            StringBuilder timeWhere = new StringBuilder("");
            StringBuilder timeWhere2 = new StringBuilder("");

            StringBuilder timeWhere3 = new StringBuilder("");

            string format; string date1; string date2; string date1_y; string date2_y;
            string sqlMonth; string sql;

            int days;
            switch (dateType)
            {

                // For "year", buckets are months. Both comparison windows are set to the prior
                // year, so the 同比 and 环比 totals come out equal.
                case "year":
                    //再往 前推12个月 
                    format = " CONVERT(varchar(7),开始时间,120)";
                    date1 = DateTime.Parse(dateFrom).AddYears(-1).ToString("yyyy-MM");
                    date2 = DateTime.Parse(dateTo).AddYears(-1).ToString("yyyy-MM");
                    date1_y = date1;
                    date2_y = date2;
                    sqlMonth = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@dateFrom),120),1,7) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@dateFrom) <= @dateTo";
                    break;
                // For "day", buckets are hours ("yyyy-mm-dd hh"), and the 环比 window is 24 hours
                // earlier.
                case "day":
                    //再往前推24个小时
                    format = " CONVERT(varchar(13),开始时间,120)";
                    date1 = DateTime.Parse(dateFrom).AddHours(-24).ToString("yyyy-MM-dd HH:mm:ss");
                    date2 = DateTime.Parse(dateTo).AddHours(-24).ToString("yyyy-MM-dd HH:mm:ss");
                    date1_y = DateTime.Parse(dateFrom).AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss");
                    date2_y = DateTime.Parse(dateTo).AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss");
                    sqlMonth = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@dateFrom),120),1,13) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR,number,@dateFrom) <= @dateTo";
                    break;
                // For "month", buckets are days, and the 环比 window moves back one calendar month
                // through AddMonths.
                case "month":
                    //再往前推30天
                    format = " CONVERT(varchar(10),开始时间,120)";
                    date1 = DateTime.Parse(dateFrom).AddMonths(-1).ToString("yyyy-MM-dd");
                    date2 = DateTime.Parse(dateTo).AddMonths(-1).ToString("yyyy-MM-dd");
                    date1_y = DateTime.Parse(dateFrom).AddYears(-1).ToString("yyyy-MM-dd");
                    date2_y = DateTime.Parse(dateTo).AddYears(-1).ToString("yyyy-MM-dd");
                    sqlMonth = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@dateFrom),120),1,10) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@dateFrom) <= @dateTo";
                    break;
                case "week":
                    //再往前推7天
                    format = " CONVERT(varchar(10),开始时间,120)";
                    date1 = DateTime.Parse(dateFrom).AddDays(-7).ToString("yyyy-MM-dd");
                    date2 = DateTime.Parse(dateTo).AddDays(-7).ToString("yyyy-MM-dd");
                    date1_y = DateTime.Parse(dateFrom).AddYears(-1).ToString("yyyy-MM-dd");
                    date2_y = DateTime.Parse(dateTo).AddYears(-1).ToString("yyyy-MM-dd");
                    sqlMonth = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@dateFrom),120),1,10) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@dateFrom) <= @dateTo";
                    break;
                default:
                    //往前推结束时间-开始时间+1天
                    format = " CONVERT(varchar(10),开始时间,120)";
                    // The default window length is inclusive. For example, from and to 9 days
                    // apart give 10, so the previous window ends the day before dateFrom.
                    days = (DateTime.Parse(dateTo) - DateTime.Parse(dateFrom)).Days + 1;
                    date1 = DateTime.Parse(dateFrom).AddDays(-days).ToString("yyyy-MM-dd");
                    date2 = DateTime.Parse(dateTo).AddDays(-days).ToString("yyyy-MM-dd");
                    date1_y = DateTime.Parse(dateFrom).AddYears(-1).ToString("yyyy-MM-dd");
                    date2_y = DateTime.Parse(dateTo).AddYears(-1).ToString("yyyy-MM-dd");
                    sqlMonth = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@dateFrom),120),1,10) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@dateFrom) <= @dateTo";
                    break;
            }
            if (!string.IsNullOrWhiteSpace(dateFrom) && !string.IsNullOrWhiteSpace(dateTo))
            {
                // The formatted start time is compared as text with the given date strings. The
                // main window binds them as parameters.
                timeWhere.Append(" and " + format + " <= @dateTo and " + format + " >= @dateFrom");
                // Both comparison windows are inlined as quoted strings built from the shifted
                // dates.
                timeWhere2.Append(" and " + format + " <= '" + date2 + "' and " + format + " >= '" + date1 + "'");
                timeWhere3.Append(" and " + format + " <= '" + date2_y + "' and " + format + " >= '" + date1_y + "'");

            }
            // The AlarmHisSql fragment must expose the info alias, and sta when a permission
            // filter is present, because the added conditions reference them.
            string defaultSql = AlarmSql.AlarmHisSql(staWhere + " and info.设备类型 in @types ", false);
            string sql1 = string.Format(@"select COUNT(*) Num  , 'sql1' Level, '' Time
                                {0} {1} ", defaultSql, timeWhere);
            string sql2 = string.Format(@"select COUNT(*) Num , 'sql2' Level, '' Time
                                 {0} {1} ", defaultSql, timeWhere2);
            string sql3 = string.Format(@"select COUNT(*) Num , 'sql3' Level, '' Time
                                {0} {1} ", defaultSql, timeWhere3);

            // Calendar t1 is generated from master..spt_values type 'P' (0 to 2047), so "day"
            // covers at most 2048 hours. The left join leaves buckets without alarms with null
            // Level and Num. 是否为故障 = 1 takes precedence over 报警等级.
            string sql34 = string.Format(@" select t2.Num, t2.Level,t1.日期 Time from ({0}) t1 left join (
                                  select count(t2.Level) Num, t2.Level,t2.Time from (
                                  select case when info.是否为故障=1 then '故障' when 报警等级=1 then '普通' when 报警等级=2 then '紧急' end as Level, {1} Time
                                {2} {3} 
			                  ) t2 group by Level,Time) t2
             on t1.日期 = t2.Time", sqlMonth, format, defaultSql, timeWhere);

            // union drops identical rows. The three total rows carry the distinct Level tags sql1,
            // sql2 and sql3 and an empty Time.
            sql = @" " + sql1 + @" union " + sql2 + " union " + sql3 + " union " + sql34;
            #endregion

            IEnumerable<YoyM> datasource = await _dapper.QueryAsync<YoyM>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });

            AlarmYoY data = new AlarmYoY();
            data.Num = datasource.FirstOrDefault(x => x.Level == "sql1")?.Num ?? 0;  //报警总数
            data.HNum = datasource.FirstOrDefault(x => x.Level == "sql2")?.Num ?? 0;   //环比报警总数
            data.TNum = datasource.FirstOrDefault(x => x.Level == "sql3")?.Num ?? 0;   //同比报警总数
            if (data.HNum == 0)
            {
                data.HRatio = 0;
            }
            else
            {
                // For example, Num 120 and HNum 100 give (120-100)*100/100 = 20, a 20 percent
                // rise. A zero baseline reports 0.
                data.HRatio = Math.Round((data.Num - data.HNum) * 100 / data.HNum, 2);
            }
            if (data.TNum == 0)
            {
                data.TRatio = 0;
            }
            else
            {
                data.TRatio = Math.Round((data.Num - data.TNum) * 100 / data.TNum, 2);
            }
            // Only bucket rows have a Time. Per bucket, each category is summed (absent ones give
            // 0), and 系统 is 普通 plus 紧急.
            data.list = datasource.Where(x => !string.IsNullOrWhiteSpace(x.Time))
                                        .GroupBy(x => x.Time)
                                        .Select(x =>
                                        {
                                            YoyML temp = new YoyML();
                                            temp.Time = x.Key;
                                            temp.Value.Add("故障", x.Where(y => y.Level == "故障")?.Sum(y => y.Num) ?? 0);
                                            temp.Value.Add("普通", x.Where(y => y.Level == "普通")?.Sum(y => y.Num) ?? 0);
                                            temp.Value.Add("紧急", x.Where(y => y.Level == "紧急")?.Sum(y => y.Num) ?? 0);
                                            temp.Value.Add("系统", x.Where(y => y.Level == "紧急" || y.Level == "普通")?.Sum(y => y.Num) ?? 0);
                                            return temp;
                                        }).OrderBy(x => x.Time).ToList();
            return data;
        }
        /// <summary>
        /// 检查并更新表字段
        /// </summary>
        /// <returns></returns>
        private async Task CheckTableFields()
        {
            // Adds 报警反馈, 故障原因 and 反馈时间 to 报警_记录表 when missing, the same way AlarmTable does for
            // the header table. The ranking and evaluation queries call it before reading those
            // columns.
            var missingColumns = await _dapper.ExistColumns("报警_记录表", "报警反馈,故障原因,反馈时间", true);
            string alterSql = "";
            if (!string.IsNullOrWhiteSpace(missingColumns))
            {
                foreach (var item in missingColumns.Split(','))
                {
                    switch (item.Trim())
                    {
                        case "报警反馈":
                            alterSql += " 报警反馈 varchar(1000) ,";
                            break;
                        case "故障原因":
                            alterSql += " 故障原因 varchar(255) ,";
                            break;
                        case "反馈时间":
                            alterSql += " 反馈时间 datetime ,";
                            break;
                        default:
                            break;
                    }
                }
                if (alterSql != "")
                {
                    alterSql = "alter table 报警_记录表 add " + alterSql.TrimEnd(',');
                    await _dapper.ExecuteAsync(alterSql);
                }
            }
        }
        /// <summary>
        /// 获取报警事件故障排行rank10
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmFaultRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            // Top 10 device name and 故障原因 pairs by count of fault alarms (是否为故障 = 1) with a
            // non-empty cause.
            await CheckTableFields();
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            string hisWhere = "  and info.设备类型 in @types ";

            var allDevices = await _business.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);

            // An unknown device type throws before any statistics query runs.
            if ((allDevices == null || allDevices.Count <= 0))
            {
                throw new Exception("设备类型不存在!");
            }

            // The fragment from AlarmNameHisSql must supply the his, info and sta aliases, with
            // sta.设备名称, that the select list uses.
            string hisSql = AlarmSql.AlarmNameHisSql(staWhere + hisWhere, allDevices, true);

            string sql = $@"select top 10 sta.设备名称 DeviceName,COUNT(*) Num , his.故障原因 Contnet
                           {hisSql} and info.是否为故障 = 1 and sta.设备名称 is not null and his.故障原因 is not null and his.故障原因 != ''
                            group by sta.设备名称,his.故障原因 order by count(*) desc";
            return await _dapper.QueryAsync<AlarmFaultModel>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });
        }
        /// <summary>
        /// 获取报警事件风险排行rank10
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            await CheckTableFields();
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            string hisWhere = "  and info.设备类型 in @types ";
            var allDevices = await _business.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);

            if ((allDevices == null || allDevices.Count <= 0))
            {
                throw new Exception("设备类型不存在!");
            }

            string hisSql = AlarmSql.AlarmNameHisSql(staWhere + hisWhere, allDevices, true);

            // Non-fault alarms are grouped by device, content and SensorID, so the same content on
            // two sensors of one device appears as two entries.
            string sql = $@"select top 10 sta.设备名称 as DeviceName,COUNT(*) Num, his.报警内容 Contnet
                           {hisSql} and isnull(info.是否为故障,0)=0  and sta.设备名称 is not null and his.报警内容 is not null
                            group by sta.设备名称,his.报警内容, his.SensorID order by count(*) desc";
            return await _dapper.QueryAsync<AlarmFaultModel>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });
        }
        /// <summary>
        /// 获取报警常见防范措施rank10
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskSuggestions(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            await CheckTableFields();
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            string hisWhere = " and info.设备类型 in @types ";

            var allDevices = await _business.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);

            if ((allDevices == null || allDevices.Count <= 0))
            {
                throw new Exception("设备类型不存在!");
            }

            string hisSql = AlarmSql.AlarmNameHisSql(staWhere + hisWhere, allDevices, true);

            // Counts alarms per device and scheme 防范建议, keeping only schemes that have a
            // suggestion.
            string sql = $@"select top 10 sta.设备名称 DeviceName,COUNT(*) Num,info.防范建议 Contnet
                           {hisSql} and info.防范建议 is not null  and sta.设备名称 is not null
                            group by sta.设备名称,info.防范建议 order by count(*) desc";
            return await _dapper.QueryAsync<AlarmFaultModel>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });
        }
        /// <summary>
        /// 获取报警常见致险因素rank10
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskFactor(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            await CheckTableFields();
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            string hisWhere = "  and info.设备类型 in @types ";
            string hisSql = AlarmSql.AlarmHisSql(staWhere + hisWhere, true);

            // Uses AlarmHisSql without device configuration and groups only by 自定义报警内容 across all
            // devices.
            string sql = $@"select top 10  COUNT(*) Num , info.自定义报警内容 Contnet
                           {hisSql} and  info.自定义报警内容 is not null
                            group by  info.自定义报警内容 order by count(*) desc";
            return await _dapper.QueryAsync<AlarmFaultModel>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });
        }
        /// <summary>
        /// 获取步骤效能评定
        /// </summary>
        /// <returns></returns>
        public async Task<Evaluation> GetCapabilityEvaluation(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            await CheckTableFields();
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            string hisWhere = "  and info.设备类型 in @types ";
            string hisSql = AlarmSql.AlarmHisSql(staWhere + hisWhere, true);

            // sql1 covers alarms that ended within the range: their count and mean duration in
            // minutes. AVG of an int DATEDIFF is an int, so a mean of 150 seconds gives 2.
            string sql1 = $@"select COUNT(*) Num, avg(DATEDIFF(second,开始时间,结束时间))/60 Time, '1' Type
                              {hisSql} and 结束时间 between @dateFrom and @dateTo ";

            // sql2 reads both record tables directly and keeps alarms whose feedback time is at or
            // after their start. It gives the count and mean minutes until feedback.
            string sql2 = $@"select COUNT(*) Num, avg(DATEDIFF(second,开始时间,feed.反馈时间))/60  Time, '2' Type
                               from 
                            (select [方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警值], [报警内容], [反馈ID], [备注], [报警限值], [报警等级], [报警规则], [是否删除] from 报警_记录表 
                            where 是否删除 = 0  and 开始时间 between @dateFrom and @dateTo
                             UNION all 
                             select [方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警值], [报警内容], [反馈ID], [备注], [报警限值], [报警等级], [报警规则], [是否删除] FROM [报警_记录表_实时表]   where 是否删除 = 0  and 开始时间 between @dateFrom and @dateTo  )his
                                left join SCADA_Station sta on his.Code = sta.Code
                                left join SCADA_Sensor sen on his.SensorID = sen.ID
                                left join 报警_方案配置表 info on his.方案ID = info.ID and 报警类型 = '报警'
                                inner join SCADA_AlertFeedBack feed on feed.ID = his.反馈ID
                                where 1=1 " + staWhere + hisWhere + @"  and 反馈ID is not null   and feed.反馈时间 >= his.开始时间";

            // sql3 covers urgent (报警等级=2), non-fault alarms that ended within the range.
            string sql3 = $@"select COUNT(*) Num , avg(DATEDIFF(second,开始时间,结束时间))/60  Time, '3' Type
                              {hisSql} and 结束时间 between @dateFrom and @dateTo   and 报警等级=2  and info.是否为故障 != 1";

            // sql4 counts alarms per category name with Time 0. The Type column tells these rows
            // apart from the '1', '2' and '3' rows.
            string sql4 = $@"select  count(*) Num, 0 Time, 报警等级 Type  from
                             (select case when info.是否为故障=1 then '故障' when 报警等级=1 then '普通' when 报警等级=2 then '紧急' end as 报警等级
                              {hisSql} ) T group by 报警等级 ";

            string sql = $@" " + sql1 + @"  union " + sql2 + " union " + sql3 + " union " + sql4;

            var datasource = await _dapper.QueryAsync<Evalution_T>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });
            Evaluation data = new Evaluation();
            data.FaultNum = datasource.FirstOrDefault(x => x.Type == "故障")?.Num ?? 0;
            data.CommonNum = datasource.FirstOrDefault(x => x.Type == "普通")?.Num ?? 0;
            data.UrgentNum = datasource.FirstOrDefault(x => x.Type == "紧急")?.Num ?? 0;
            //系统故障数量
            data.SysAlarmNum = data.CommonNum + data.UrgentNum;
            //总数
            data.TotalNum = data.FaultNum + data.CommonNum + data.UrgentNum;

            // First cannot fail for types 1 to 3, because an aggregate select without GROUP BY
            // always returns one row.
            var first = datasource.First(x => x.Type == "1");
            var second = datasource.First(x => x.Type == "2");
            var third = datasource.First(x => x.Type == "3");
            data.Capability1 = new Capability1()
            {
                //平均检修执行时长
                ExcuteRate = DBTool.ToDouble(first.Time, 2),
                //紧急报警修复时长
                UrgentCapability = DBTool.ToDouble(third.Time, 2),
            };
            if (second.Num > 0)
            {
                //响应时长 - 平均报警反馈时长
                data.Capability1.RsponseRate = DBTool.ToDouble(second.Time, 2);
            }
            if (data.TotalNum > 0)
            {
                //检修完成数占比 除以报警记录表总条数 
                data.Capability1.RepairCapability = DBTool.ToDouble(first.Num * 1.0 / data.TotalNum, 2);
                //报警反馈率
                data.Capability1.FeedBackRate = DBTool.ToDouble(second.Num * 1.0 / data.TotalNum, 2);
            }
            data.Capability2 = new Capability2()
            {
                ResumeRate = data.Capability1.RepairCapability,
                AvgRepairTime = data.Capability1.ExcuteRate,
                AvgResponseTime = data.Capability1.RsponseRate,
                UrgentAvgRepairTime = data.Capability1.UrgentCapability,
            };
            if (data.TotalNum > 0)
            {
                // The urgent share is computed only with a positive total, and the urgent resolve
                // rate only when urgent alarms exist.
                data.Capability2.UrgentRate = DBTool.ToDouble(data.UrgentNum * 1.0 / data.TotalNum, 2);
            }
            //紧急报警解决率
            if (data.UrgentNum > 0)
            {
                data.Capability2.UrgentResumeRate = DBTool.ToDouble(third.Num * 1.0 / data.UrgentNum, 2);
            }
            return data;
        }

        /// <summary>
        /// 获取报警历史曲线
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<AlarmCountStatics>> GetAlarmHistoryCurve(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess)
        {
            // dateType is required. The buckets follow GetAlarmCompare: months for "year", hours
            // for "day", and days otherwise.
            if (string.IsNullOrWhiteSpace(dateType))
            {
                throw new Exception("日期类型必填！");
            }
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            string format; string sql;
            string hisTimeSql;
            switch (dateType)
            {
                case "year":
                    format = " CONVERT(varchar(7),开始时间,120)";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@dateFrom),120),1,7) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@dateFrom) <= @dateTo";
                    break;
                case "day":
                    format = " CONVERT(varchar(13),开始时间,120)";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@dateFrom),120),1,13) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR,number,@dateFrom) <= @dateTo";
                    break;
                default:
                    format = " CONVERT(varchar(10),开始时间,120)";
                    sql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@dateFrom),120),1,10) AS 日期                                                                               
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@dateFrom) <= @dateTo";
                    break;
            }
            hisTimeSql = " and " + format + " <= @dateTo and " + format + " >= @dateFrom";
            var staticalSql = AlarmSql.AlarmStaticSql(staWhere);
            // his pre-filters 报警_记录表 by the formatted start time. The AlarmStaticSql joins must
            // provide the aliases the permission filter uses. Buckets without alarms come back
            // with a null Num.
            sql = $@"select t1.日期 Time,t2.次数 Num from ({sql})t1
                            left join (
                                select 日期 ,COUNT(*) 次数 from (
                                    select 日期 from (select 方案ID,配置ID,Code,SensorID,{format} 日期 from 报警_记录表 where 是否删除=0 {hisTimeSql}) his 
                                   {staticalSql}
                                )t group by 日期
                            )t2 on t1.日期 = t2.日期";
            return await _dapper.QueryAsync<AlarmCountStatics>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });
        }
        /// <summary>
        /// 获取报警统计
        /// </summary>
        /// <returns></returns>
        public async Task<AlarmStatics> GetAlarmTypeStatics(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            // Builds five groupings over records starting in the range, each tagged with a
            // DataType from 1 to 5, unions them, and splits them into lists with percentage rates.
            string staWhere = await GeneralProcessing(deviceType, dateFrom, dateTo, userID, userAccess);
            string hisWhere = " and 开始时间 between @dateFrom and @dateTo";

            string staticalSql = AlarmSql.AlarmStaticSql(staWhere);

            // 取值方式 maps to threshold, sudden-change or state alarms. Any other value yields a null
            // type that is grouped on its own.
            string sql_type = $@"select 报警类型 Type,count(*) Num, 1 DataType from (
                            select case when c.取值方式 = '直接取值' then '阈值报警' when c.取值方式 in ('取变化率','取变化量')  then '突变报警' 
                            when c.取值方式='取是否' then '状态报警' end as 报警类型
                            from (select 方案ID,配置ID,Code,SensorID from 报警_记录表 where 是否删除=0 {hisWhere}) his 
                            {staticalSql}
                            ) T group by 报警类型";
            string sql_level = $@"select 报警等级 Type,count(*) Num, 2 DataType from (
                            select case when 报警等级=1 then '普通' when 报警等级=2 then '紧急' end as 报警等级
                            from (select 方案ID,配置ID,Code,SensorID,报警等级 from 报警_记录表 where 是否删除=0 {hisWhere}) his 
                            {staticalSql}
                            ) T group by 报警等级";
            // Feedback outranks ending, so a record with both feedback and an end time counts as
            // 已确认. Only records with neither count as 未处理.
            string sql_status = $@"select 报警状态 Type,count(*) Num, 3 DataType from (
                            select case when 反馈ID is null and 结束时间 is null then '未处理' 
                            when 反馈ID is not null then '已确认' when 结束时间 is not null then '已恢复' end as 报警状态
                            from (select 方案ID,配置ID,Code,SensorID,反馈ID,结束时间 from 报警_记录表 where 是否删除=0 {hisWhere}) his 
                           {staticalSql}
                            ) T group by 报警状态";
            // Cases are tested in order, with open alarms measured up to now. A 10-minute alarm
            // lands in 0-10分钟, and a 60-minute one in 10-60分钟.
            string sql_duration = $@"select 报警持续时长 Type,count(*) Num, 4 DataType from (
                            select case when DATEDIFF(MINUTE,开始时间,isnull(结束时间,getdate())) between 0 and 10 then '0-10分钟'
                            when DATEDIFF(MINUTE,开始时间,isnull(结束时间,getdate())) between 10 and 60 then '10-60分钟'
                            when DATEDIFF(HOUR,开始时间,isnull(结束时间,getdate())) between 1 and 24 then '1-24小时'
                            when DATEDIFF(DAY,开始时间,isnull(结束时间,getdate())) between 1 and 7 then '1-7天'
                            when DATEDIFF(DAY,开始时间,isnull(结束时间,getdate())) > 7 then '7天以上' end 报警持续时长 
                            from (select 方案ID,配置ID,Code,SensorID,开始时间,结束时间 from 报警_记录表 where 是否删除=0 {hisWhere}) his 
                           {staticalSql}
                            ) T group by 报警持续时长";
            // Counts alarms per station name. These rows form FrequencyList, sorted by count,
            // highest first.
            string sql_count = $@"select sta.Name Type,COUNT(*) Num , 5 DataType
                            from (select 方案ID,配置ID,Code,SensorID from 报警_记录表 where 是否删除=0 {hisWhere}) his 
                           {staticalSql}
                            group by sta.Name ";
            string sql = $@"select * from ({sql_type}  union {sql_level} union {sql_status} union {sql_duration} union {sql_count} ) e";
            var datasource = await _dapper.QueryAsync<AlarmTypeData>(sql, new { types = DBTool.ToStringArray(deviceType), dateFrom = dateFrom, dateTo = dateTo });
            if (!datasource.Any())
            {
                return new AlarmStatics();
            }
            AlarmStatics temp = new AlarmStatics()
            {
                TypeList = datasource.Where(x => x.DataType == 1).ToList() ?? new List<AlarmTypeData>(),
                DegreeList = datasource.Where(x => x.DataType == 2).ToList() ?? new List<AlarmTypeData>(),
                StatusList = datasource.Where(x => x.DataType == 3).ToList() ?? new List<AlarmTypeData>(),
                DurationList = datasource.Where(x => x.DataType == 4).ToList() ?? new List<AlarmTypeData>(),
                FrequencyList = datasource.Where(x => x.DataType == 5)?.OrderByDescending(x => x.Num).ToList() ?? new List<AlarmTypeData>(),
            };
            // The total is the sum of TypeList and is the denominator for every list; for example,
            // 40 of 200 gives 20.0. The total row is appended after the rates are set, so its Rate
            // keeps its default.
            AlarmTypeData info = new AlarmTypeData { Type = "报警总数", Num = temp.TypeList.Sum(y => y.Num) };
            if (info.Num != 0)
            {
                temp.TypeList.ForEach(x => x.Rate = Math.Round(x.Num * 100.0 / info.Num, 2));
                temp.DegreeList.ForEach(x => x.Rate = Math.Round(x.Num * 100.0 / info.Num, 2));
                temp.StatusList.ForEach(x => x.Rate = Math.Round(x.Num * 100.0 / info.Num, 2));
                temp.DurationList.ForEach(x => x.Rate = Math.Round(x.Num * 100.0 / info.Num, 2));
                temp.FrequencyList.ForEach(x => x.Rate = Math.Round(x.Num * 100.0 / info.Num, 2));
            }
            temp.TypeList.Add(info);
            return temp;
        }
        #endregion
    }
}
