/*
 * Builds a paged, per-station view of live alarm records. It parses the level and type filters,
 * adds two columns to the alarm tables if they are missing, then assembles one SQL statement from
 * optional fragments (permission, attention, online status, device type, name and code) and runs
 * it with bound parameters. The flat rows are sorted in memory, grouped by device type, station
 * and attention flag, and only the requested page of groups is kept. Each kept group is then
 * filled with its alarm rows, converted to display models with text labels, converted values and
 * formatted times.
 */
using Gridify;
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable
    {
        /// <summary>
        /// 查询报警记录实时表
        /// </summary>
        public async Task<PagedList<AlarmRecordModel>> GetAlarmRealTime(AlarmRealTimeSearch search)
        {
            // Every comma-separated entry of search.level must parse as an integer, e.g. "1,2"
            // gives [1,2]; any other entry, including the empty one from an empty string or a
            // trailing comma, throws before the database is touched.
            var levels = new List<int>();
            foreach (var a in search.level.Split(','))
            {
                if (int.TryParse(a, out int grouplevel))
                {
                    levels.Add(grouplevel);
                }
                else
                    throw new Exception($"报警级别:{a},参数不合法");

            }


            // These column checks must run before the main query, which selects
            // his.IsTransWorkOrder and info.事件类型 and would fail on a table without them; they run
            // on every call.
            if (!await _dapperService.ExistColumn("报警_记录表_实时表", "IsTransWorkOrder"))
            {
                await _dapperService.ExecuteAsync("alter table 报警_记录表_实时表 add IsTransWorkOrder int");
            }

            if (!await _dapperService.ExistColumn("报警_方案配置表", "事件类型"))
            {
                await _dapperService.ExecuteAsync("alter table 报警_方案配置表 add 事件类型 varchar(50)");
            }
            var isDeviceTypeChange = false;
            // A dash-separated deviceType such as "A-B" is rewritten to "A,B" and flagged, which
            // later makes the code filter match parent codes (PCode) instead of own codes; a
            // single value or a comma list is left unchanged and unflagged.
            var deviceTypeArr = string.IsNullOrEmpty(search.deviceType) ? new string[] { } : search.deviceType.Split("-");
            if (deviceTypeArr.Length > 1)
            {
                search.deviceType = string.Join(",", deviceTypeArr);
                isDeviceTypeChange = true;
            }
            var types = new List<string>();
            // Maps the alarm type names from the request onto the 取值方式 values stored in the
            // configuration tables; 突变报警 expands to two modes and unknown names pass through as
            // given. The reverse mapping is applied when AlertType is set below.
            foreach (var a in search.type.Split(','))
            {
                if (a.Equals("阈值报警"))
                    types.Add("直接取值");
                else if (a.Equals("突变报警"))
                {
                    types.Add("取变化率");
                    types.Add("取变化量");
                }
                else if (a.Equals("状态报警"))
                    types.Add("取是否");
                else
                    types.Add(a);
            }

            string auth = "";
            // The permission join is added only when userAccess is set, userID is positive and the
            // returned SQL is not blank; that SQL must expose a 设备编码 column to join on sta.PCode.
            if (search.userAccess && search.userID > 0)
            {
                auth = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(auth))
                    auth = "inner join (" + auth + ")auth on auth.设备编码 =sta.PCode ";
            }

            var staAtt = "";
            // With isFocus the inner join keeps only stations the user follows, by own ID or
            // parent ID; otherwise the left join keeps every station and a null AttenID later
            // marks it as not followed.
            if (search.isFocus)
                staAtt = string.Format(" inner join (select StationID,ID from SCADA_StationAttention where userID='{0}') staAtt on (sta.Id = staAtt.StationID or sta.PID = staAtt.StationID ) ", search.userID);
            else
                staAtt = string.Format(" left join (select StationID,ID from SCADA_StationAttention where userID='{0}') staAtt on (sta.Id = staAtt.StationID or sta.PID = staAtt.StationID )  ", search.userID);

            var ignoreFeedBack = "";
            // Drops records that already carry a feedback ID.
            if (search.isIgnoreAlertFeedBack)
                ignoreFeedBack = " and 反馈ID is null";

            // These two switches work as a pair: the sensor subquery selects 备注 only when isMarks
            // is set, and only then does the outer select read sen.备注 as senMarks, so both must
            // change together.
            var addSenMarks = search.isMarks ? "sen.备注 as senMarks ," : "";

            var addHisMarks = search.isMarks ? "备注," : "";

            // The result is compared with "离线" below to decide whether an online-status join is
            // added.
            var getDeviceTable = await GetPriority();


            //设备类型 - 级联改造
            List<IotDeviceTypeConfig> iotConfig = new List<IotDeviceTypeConfig>();
            
            // One SELECT per device type account table is built here; the union of them is used
            // twice in the GetDevice CTE to resolve device names and parent codes. The
            // abbreviation replaces the full name whenever it is non-empty.
            var typeConfigs = await GetDeviceTypeConfigList();//所有类型
            // Only null is rejected here; an empty list passes this check.
            if (typeConfigs == null)
            {
                throw new Exception("请输入正确的DeviceType!");
            }

            var list = new List<string>();
            foreach (var cfg in typeConfigs)
            {
                list.Add($"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM {cfg.AccountTableName} WHERE 是否删除=0");
            }
            //离线或在线状态

            string statusWhere = "";
            string deviceTypeWhere = "";
            if (!string.IsNullOrWhiteSpace(search.deviceType))
            {
                iotConfig = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(search.deviceType);

                GetConfigIdFromDown(iotConfig, typeConfigs);


                // With getChild, rows whose type has a requested type as its parent type also
                // match.
                if (search.getChild)
                {
                    deviceTypeWhere = " and (config.设备类型 in @deviceTypes or config.父类型名称 in @deviceTypes)";
                }
                else
                {
                    deviceTypeWhere = " and (config.设备类型 in @deviceTypes)";
                }



                // This online filter applies only when a deviceType was given. For each requested
                // type it reads 是否在线=1 from the parent type's real-time table when the parent type
                // is found in typeConfigs, otherwise from its own, and joins on sta.PCode.
                if (getDeviceTable == "离线")
                {
                    var offLineTables = new List<string>();
                    foreach (var config in iotConfig)
                    {
                        IotDeviceTypeConfig parentConfig = null;
                        if (!string.IsNullOrWhiteSpace(config.ParentDeviceType))
                        {
                            parentConfig = typeConfigs.FirstOrDefault(x => x.DeviceType == config.ParentDeviceType);
                        }
                        if (parentConfig == null)
                        {
                            offLineTables.Add($"select 设备编码 from {config.RealTimeTableName} where 是否在线=1 ");
                        }
                        else
                        {
                            offLineTables.Add($"select 设备编码 from {parentConfig.RealTimeTableName} where 是否在线=1 ");
                        }
                    }
                    // With no configs no status join is added, so no online filter applies.
                    if (offLineTables.Count > 0)
                    {
                        statusWhere = $" inner join ({ string.Join(" union ", offLineTables)}) status on status.设备编码 = sta.PCode";
                    }
                }
            }

            var where = "";

            // The name parameter is wrapped in % below, giving a contains match.
            if (!string.IsNullOrWhiteSpace(search.name))
                where += " and sta.[Name] like @name";
            if (!string.IsNullOrWhiteSpace(search.code))
            {
                // The flag set from a dash-separated deviceType switches the code filter to parent
                // codes.
                if (isDeviceTypeChange)
                    where += " and sta.PCode in @Code";
                else
                    where += " and sta.Code in @Code";
            }

            // Sorting is applied in memory to AlarmDto rows via Gridify's ApplyOrdering, so
            // sortFields must name AlarmDto properties; without both a field and a direction the
            // default is newest start time first.
            var sortSql = $"StartDate desc";
            if (!string.IsNullOrWhiteSpace(search.sortFields) && !string.IsNullOrWhiteSpace(search.direction))
            {
                sortSql = $"{search.sortFields} {search.direction.ToLower()}";
            }


            // GetDevice joins each station to its account row A and that row's parent B; Name
            // becomes "parent_child" when a parent exists, and PCode falls back to the device's
            // own code. Alarm rows are kept only if their plan and config pair appears in one of
            // the three configuration tables with a requested mode, and the plan is an enabled,
            // undeleted 报警 plan.
            var sql = $@" with GetDevice as
                             (
                                SELECT C.ID,PID,A.编码 Code,ISNULL(A.父设备编码,A.编码) PCode,ISNULL(B.设备名称 + '_', '') + A.设备名称 Name
                                 FROM SCADA_Station C JOIN ({string.Join(" UNION ", list)}) A ON A.编码 = C.Code
                                 LEFT JOIN ({string.Join(" UNION ", list)}) B ON B.编码 = A.父设备编码
					             WHERE ISNULL(C.是否删除,0)=0
                              )
                             select his.ID AlertlogID, his.方案ID as AlertProID,his.配置ID as ConfigId,his.Code StationCode,his.开始时间 as StartDate,his.结束时间 as EndDate,his.备注 as Remark,
			                 his.报警值 as AlarmValue,his.报警限值 as AlertReferValue ,his.报警内容 as AlertContent,
                             info.方案名称 as AlertProName,c.取值方式 as computeMode,info.设备类型 as DeviceType,c.报警等级 as AlertLevel,info.推送方式 as AlertNotify,info.推送人 as AlertPerson,info.组合规则 as CombiRules,
                             sta.ID staID,sta.PCode as PStationCode, sta.Name as StationName,
                             staAtt.ID AttenID, sen.ID senID,sen.Name senName,c.自定义报警内容 as customerContent,{addSenMarks}
                             senType.DecimalPoint,senType.unit,his.反馈ID as AlertFeedBackID,feedback.反馈人 as AlertFeedBackMan,feedback.反馈时间 as AlertFeedBackTime,feedback.反馈内容 as AlertFeedBackInfo,
			                 case when pConfig.设备类型 is null then config.设备类型 else pConfig.设备类型 end PDeviceType,his.IsTransWorkOrder,info.事件类型 as EventType                       
                            from (select ID,方案ID,Code,开始时间,结束时间,备注,报警值,报警限值,报警内容,反馈ID,SensorID,配置ID,IsTransWorkOrder 
                             from 报警_记录表_实时表 where (是否删除 is null or 是否删除=0) 
                             {ignoreFeedBack} and 报警等级 in @levels  ) his 
                             join GetDevice sta on his.Code = sta.Code {where}
                             {auth}
                             {statusWhere}
                             {staAtt}
                             join (select ID,{addHisMarks}SensorTypeID,Name from SCADA_Sensor where  (是否删除 is null or 是否删除=0)) sen on his.SensorID = sen.ID
                             left join SCADA_SensorType senType on sen.SensorTypeID = senType.ID
                             join (
                               select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_设备类型配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                                 union
                               select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_地址方案配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                                 union
                               select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_传感器配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                             ) c on his.方案ID = c.方案ID and his.配置ID = c.配置ID
                             join (select ID,方案名称,设备类型,推送方式,推送人,组合规则,事件类型 from 报警_方案配置表 where 报警类型='报警' and 是否启用=1  and isnull(是否删除,0)=0) info on his.方案ID = info.ID
                             join 配置_物联设备类型配置表 config on info.设备类型 = config.设备类型 {deviceTypeWhere}
                             left join 配置_物联设备类型配置表 pConfig on pConfig.设备类型 = config.父类型名称
                             left join SCADA_AlertFeedBack feedback on his.反馈ID = feedback.ID";



            // Blank code and deviceType become empty arrays; deviceTypes uses the comma form
            // produced from a dash-separated input.
            IEnumerable<AlarmDto> desile = await _dapperService.QueryAsync<AlarmDto>(sql, new
            {
                Code = string.IsNullOrWhiteSpace(search.code) ? new string[] { } : search.code.Split(',').ToArray(),
                name = $"%{search.name}%",
                types = types.ToArray(),
                levels = levels.ToArray(),
                deviceTypes = string.IsNullOrWhiteSpace(search.deviceType) ? new string[] { } : search.deviceType.Split(',')
            });


            // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 groups and takes the
            // next 20.
            var skipCount = (search.pageIndex - 1) * search.pageSize;

            var takeCount = search.pageSize;

            var tableModel = new List<AlarmRecordModel>();

            // One output row per distinct key, not per alarm, so paging and the total both count
            // station groups; a station both followed and not would not split, since AttenID
            // depends only on the station.
            var groupData = desile.AsQueryable()
                    .ApplyOrdering(sortSql)
                    .GroupBy(w => new { w.DeviceType, w.PDeviceType, w.StationCode, w.PStationCode, w.StationName, StationIsAttention = w.AttenID != null ? true : false })
                    .Select(w => new AlarmRecordModel {
                        DeviceType = w.Key.DeviceType,
                        PDeviceType = w.Key.PDeviceType,
                        PStationCode = w.Key.PStationCode,
                        StationCode = w.Key.StationCode,
                        StationIsAttention = w.Key.StationIsAttention,
                        StationName = w.Key.StationName
                    });

            // The count is taken before Skip and Take so TotalCount covers every group.
            int tableCount = groupData.Count();

            tableModel = groupData.Skip(skipCount).Take(takeCount).ToList();

            foreach (var dr in tableModel)
            {
                // Rows are matched on StationCode alone from the unsorted query result, so alarms
                // inside a group keep query order rather than sortSql, and a station code present
                // in several groups receives the same alarms in each.
                foreach (var w in desile.Where(w => w.StationCode == dr.StationCode))
                {
                    AlarmInfoModel a = new AlarmInfoModel();
                    a.AlertlogID = w.AlertlogID;
                    a.AlertProID = w.AlertProID;
                    a.ConfigId = w.ConfigId;
                    a.AlertProName = w.AlertProName;
                    a.EventType = w.EventType;
                    // Reverses the earlier type mapping; an unlisted mode leaves AlertType unset.
                    switch (w.computeMode)
                    {
                        case "直接取值": a.AlertType = "阈值报警"; break;
                        case "取变化率":
                        case "取变化量":
                            a.AlertType = "突变报警";
                            break;
                        case "取是否":
                            a.AlertType = "状态报警";
                            break;
                        default:
                            break;
                    }
                    // 2 maps to 紧急, 1 to 普通, anything else to empty; the content check further
                    // down can override this.
                    a.AlertLevel = w.AlertLevel == 2 ? "紧急" : w.AlertLevel == 1 ? "普通" : "";
                    a.StationID = w.staID;
                    a.SensorID = w.senID;
                    a.SensorName = w.senName;

                    // Custom alarm text from the configuration wins over the recorded content when
                    // it is not blank.
                    if (string.IsNullOrWhiteSpace(w.customerContent))
                        a.AlertContent = w.AlertContent;
                    else
                        a.AlertContent = w.customerContent;

                    // Only an exactly empty string counts as single-indicator; a null CombiRules
                    // yields 多指标报警.
                    if (w.CombiRules == "")
                        a.CombiRules = "单指标报警";
                    else
                        a.CombiRules = "多指标报警";

                    if (search.isMarks)
                    {
                        a.Marks = w.senMarks;
                    }
                    double AlertValue = 0;
                    int dp = w.DecimalPoint.HasValue ? w.DecimalPoint.Value : 2;

                    AlertValue = DBTool.ToDouble(w.AlarmValue, dp);

                    a.AlertValue = AlertValue.ToString();

                    // This checks the recorded AlertContent, not the custom text, and replaces the
                    // numeric level: 偏低 or 偏高 give 普通, 过低 or 过高 give 紧急, otherwise the earlier
                    // value stays.
                    if (w.AlertContent.Contains("偏低") || w.AlertContent.Contains("偏高"))
                        a.AlertLevel = "普通";
                    else if (w.AlertContent.Contains("过低") || w.AlertContent.Contains("过高"))
                        a.AlertLevel = "紧急";

                    a.AlertReferValue = w.AlertReferValue;
                    // Rate-of-change alarms use a percent unit for the reference value; all others
                    // use the sensor unit.
                    a.AlertReferUnit = w.computeMode == "取变化率" ? "%" : w.unit;
                    a.Unit = w.unit;
                    a.StartTime = w.StartDate.ToString("yyyy-MM-dd HH:mm:ss");
                    a.EndTime = w.EndDate == null ? "" : w.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    a.AlertMsg = dr.StationName + a.AlertContent;
                    a.AlertPerson = w.AlertPerson;
                    a.AlertNotify = w.AlertNotify;
                    // An alarm counts as ended exactly when it has an end time.
                    a.IsEnd = a.EndTime == "" ? false : true;
                    // Only a positive IsTransWorkOrder marks the alarm as turned into a work
                    // order; null or zero does not.
                    a.IsTurnSingle = w.IsTransWorkOrder == null || w.IsTransWorkOrder.Value <= 0 ? false : true;
                    a.AlertNote = w.Remark;
                    a.AlertFeedBackID = w.AlertFeedBackID.ToString();
                    a.AlertFeedBackMan = w.AlertFeedBackMan;
                    a.AlertFeedBackTime = w.AlertFeedBackTime == null ? "" : w.AlertFeedBackTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    a.AlertFeedBackInfo = w.AlertFeedBackInfo;
                    dr.AlarmRecords.Add(a);
                }
            }


            // TotalCount is the number of station groups, matching what pageSize limits.
            var Result = new PagedList<AlarmRecordModel>()
            {
                list = tableModel,
                PageIndex = search.pageIndex,
                PageSize = search.pageSize,
                TotalCount = tableCount
            };



            return Result;
        }
    }
}
