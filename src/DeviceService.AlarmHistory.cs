/*
 * Reads alarm data for the device service in two ways: one alarm's detail, and a paged, grouped
 * history. GetAlarmInfo finds the device type's configuration and builds a single-row SQL query
 * whose account joins depend on parent-child mode. It maps that row into an AlarmInfo with level
 * text and a readable rule, and resolves push-person IDs to names in a second query.
 * GetAlarmHistoryByPage turns the comma-separated search filters into level and compute-mode
 * lists, and builds a history query over the station accounts of the selected device types. It
 * runs the count and the page in one batch, then groups the page rows by station and work-order
 * state. Both rely on GetDeviceTypeConfigList for the table names spliced into SQL, and on
 * _dapperService to run it.
 */
using Gridify;
using Panda.Common;
using Panda.Common.Auth.LoginModule.Entity;
using Panda.Common.PLCNetComm;
using Panda.Common.RemotingAPI;
using Panda.Consts.Consts;
using Panda.Monitor.ApplicationCore.Socket;
using Panda.Tool.IndicatorCache;
using Panda.Tool.IndicatorCalculationTool;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备服务
    /// </summary>
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 获取报警详情
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="id">报警ID</param>
        /// <param name="IsRealData">是否获取实时表报警数据</param>
        /// <param name="IsParentChildMap">是否开启父子设备模式</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<AlarmInfo> GetAlarmInfo([System.ComponentModel.DataAnnotations.Required] string deviceType, int id, bool IsRealData, bool IsParentChildMap = true)
        {
            //获取物联设备类型
            List<IotDeviceTypeConfig> deviceTypes = await GetDeviceTypeConfigList();
            // The configured device types supply the account and real-time table names used in the
            // SQL below, so a null or empty list stops the call before any query runs.
            if (deviceTypes == null || deviceTypes.Count == 0)
            {
                throw new Exception("设备类型不存在");
            }
            // Matching is exact string equality on the type name; if the list held duplicates, the
            // first entry would be used.
            IotDeviceTypeConfig nowDevice = deviceTypes.FirstOrDefault(w => w.DeviceType == deviceType);
            if (nowDevice == null)
            {
                throw new Exception("设备类型不存在");
            }
            string joinTables = "";
            string deviceInfo = "";
            // Flat mode is used when the type has no parent type or the caller turns parent-child
            // mapping off. The name falls back from 设备简称 to 设备名称 when the short name is null or
            // empty.
            if (string.IsNullOrWhiteSpace(nowDevice.ParentDeviceType) || IsParentChildMap == false)
            {
                deviceInfo = $"t1.编码 as DeviceCode,CASE WHEN ISNULL(t1.设备简称,'') != '' THEN t1.设备简称 ELSE t1.设备名称 END AS DeviceName,t1.风貌图 as PicImage,t1.详细地址 as DeviceAddr,";
                joinTables = $" inner join {nowDevice.AccountTableName} t1 on t1.编码 = his.Code";
            }
            else
            {
                // The parent type is resolved from the same configuration list. The name becomes
                // parent name, underscore, child name, so parent "P" and child "C" give "P_C",
                // while picture and address come from the parent account row. Because t2 is an
                // inner join, an alarm whose device has no parent account row returns no row.
                var parentDeviceType = deviceTypes.FirstOrDefault(w => w.DeviceType == nowDevice.ParentDeviceType);
                deviceInfo = $"t1.编码 as DeviceCode,t2.设备名称 + '_' + t1.设备名称 as DeviceName,t2.风貌图 as PicImage,t2.详细地址 as DeviceAddr,";
                joinTables = $@" inner join {nowDevice.AccountTableName} t1 on t1.编码 = his.Code
                                inner join {parentDeviceType.AccountTableName} t2 on t1.父设备编码 = t2.编码";
            }
            // IsRealData true reads the real-time alarm table and false reads the full record
            // table; the query below uses the same columns from either.
            string hisTableName = "[dbo].[报警_记录表_实时表]";
            if (IsRealData == false)
            {
                hisTableName = "[dbo].[报警_记录表]";
            }
            // The union of the three config tables keeps only non-deleted configs in the four
            // compute modes, matched on both scheme ID and config ID. The inner joins drop the
            // alarm when its config, scheme, sensor or account row is missing. IsOnline becomes 0
            // when the real-time table has no row for the device.
            string sql = $@"select {deviceInfo}isnull(realJz.是否在线, 0) IsOnline,
                           his.报警等级 as AlarmLevel,feedback.反馈人 as FeedbackMan,feedback.反馈时间 as FeedbackDate,feedback.反馈内容 as FeedbackContent,
                           his.开始时间 as StartDate,his.结束时间 as EndDate,fa.方案名称 as SchemeName,报警类型 as AlarmType,推送人 as PushPerson,取值方式 as ComputeMode,
                           报警低限 as AlarmLLimit,报警高限 as AlarmHLimit,报警低低限 as AlarmLLLimit,报警高高限 as AlarmHHLimit,固定报警值 as FixedLimit,报警值 as AlarmValue,
                           报警内容 as AlarmContent,sen.[Name] as SensorName,t.Unit,t.DecimalPoint,fa.报警事件表 as EventTable,isnull(IsTransWorkOrder,0) as IsTransWorkOrder
                           from {hisTableName} his
                           join(
                             select 方案ID, ID 配置ID, 报警等级, 取值方式, 报警低限, 报警高限, 报警低低限, 报警高高限, 固定报警值, 自定义报警内容 from 报警_设备类型配置表 where 取值方式 in ('直接取值', '取变化量', '取变化率', '取是否') and isnull(是否删除, 0) = 0
                               union
                             select 方案ID, ID 配置ID, 报警等级, 取值方式, 报警低限, 报警高限, 报警低低限, 报警高高限, 固定报警值, 自定义报警内容 from 报警_地址方案配置表 where 取值方式 in ('直接取值', '取变化量', '取变化率', '取是否') and isnull(是否删除, 0) = 0
                               union
                             select 方案ID, ID 配置ID, 报警等级, 取值方式, 报警低限, 报警高限, 报警低低限, 报警高高限, 固定报警值, 自定义报警内容 from 报警_传感器配置表 where 取值方式 in ('直接取值', '取变化量', '取变化率', '取是否') and isnull(是否删除, 0) = 0
                           ) c on his.方案Id = c.方案ID and his.配置Id = c.配置Id
                           inner join[报警_方案配置表] fa on fa.Id = c.方案ID
                           inner join SCADA_Sensor sen on sen.Id = his.SensorId
                           left join SCADA_SensorType t on sen.SensorTypeID = t.Id
                           {joinTables}
                           left join {nowDevice.RealTimeTableName} realJz on his.Code = realJz.设备编码
                           left join SCADA_AlertFeedBack feedback on his.反馈ID = feedback.ID
                           where his.Id = @Id";

            // The alarm ID is bound as the @Id parameter; when no row comes back, including when a
            // join above filtered it out, the call throws.
            var dto = await _dapperService.QueryFirstOrDefaultAsync<AlarmInfoDto>(sql, new { Id = id });
            if (dto == null)
            {
                throw new Exception("报警数据不存在");
            }
            var info = new AlarmInfo();
            info.DeviceCode = dto.DeviceCode;
            info.DeviceAddr = dto.DeviceAddr;
            info.DeviceName = dto.DeviceName;
            info.StartDate = dto.StartDate;
            info.EndDate = dto.EndDate;
            info.PicImage = dto.PicImage;
            info.FeedbackMan = dto.FeedbackMan;
            info.FeedbackDate = dto.FeedbackDate;
            info.FeedbackContent = dto.FeedbackContent;
            info.SchemeName = dto.SchemeName;
            // Level 1 shows as 普通 and every other value, including 0 and 2, shows as 紧急.
            info.AlarmLevel = dto.AlarmLevel == 1 ? "普通" : "紧急";
            info.AlarmType = dto.AlarmType;
            info.AlarmValue = dto.AlarmValue;
            info.AlarmContent = dto.AlarmContent;
            info.SensorName = dto.SensorName;
            info.Unit = dto.Unit;
            info.IsOnline = dto.IsOnline;
            info.DecimalPoint = dto.DecimalPoint;
            // Any positive work-order count marks the alarm as turned into a work order.
            info.IsTurnSingle = dto.IsTransWorkOrder > 0;
            #region 报警规则
            // 取是否 shows the fixed value, so FixedLimit 1 gives "取是否 (1)". Range modes wrap "指标取值"
            // with whichever limits are set. With low 10, low-low 5, high 80 and high-high 90, the
            // steps give "10<指标取值", then "5<<10<指标取值", then "...<80", then "5<<10<指标取值<80<<90".
            // Any other compute mode leaves AlarmRule unset.
            switch (dto.ComputeMode)
            {
                case "取是否":
                    info.AlarmRule = dto.ComputeMode + string.Format(" ({0})", dto.FixedLimit);
                    break;
                case "直接取值":
                case "取变化率":
                case "取变化量":
                    info.AlarmRule = "指标取值";
                    if (dto.AlarmLLimit.HasValue)
                    {
                        info.AlarmRule = dto.AlarmLLimit.Value.ToString() + "<" + info.AlarmRule;
                    }
                    if (dto.AlarmLLLimit.HasValue)
                    {
                        info.AlarmRule = dto.AlarmLLLimit.Value.ToString() + "<<" + info.AlarmRule;
                    }
                    if (dto.AlarmHLimit.HasValue)
                    {
                        info.AlarmRule += "<" + dto.AlarmHLimit.Value.ToString();
                    }
                    if (dto.AlarmHHLimit.HasValue)
                    {
                        info.AlarmRule += "<<" + dto.AlarmHHLimit.Value.ToString();
                    }
                    break;
            }
            #endregion
            #region 推送人名字
            // PushPerson holds comma-separated user IDs, which Dapper expands into the IN list.
            // The distinct names are joined with commas in the order the database returns them. A
            // blank PushPerson leaves the property unset.
            if (!string.IsNullOrWhiteSpace(dto.PushPerson))
            {
                var userIds = dto.PushPerson.Split(",");
                sql = @"select distinct 名称 from FLow_Users where 用户ID in @userIds";
                var names = await _dapperService.QueryAsync<string>(sql, new { userIds });
                info.PushPerson = string.Join(",", names);
            }
            #endregion
            return info;
        }

        /// <summary>
        /// 获取报警历史通过分页
        /// </summary>
        /// <param name="search">搜索</param>
        /// <returns></returns>
        public async Task<PagedList<AlarmRecordModel>> GetAlarmHistoryByPage(AlarmHistorySearch search)
        {
            // Every comma-separated level must parse as an integer or the call throws with the bad
            // item, so "1,2" gives [1,2]. An empty string also throws, because it splits into one
            // empty item.
            List<int> levels = new List<int>();
            foreach (var item in search.level.Split(','))
            {
                int n = 0;
                if (int.TryParse(item, out n))
                {
                    levels.Add(n);
                }
                else
                {
                    throw new Exception($"报警级别:{item},参数不合法");
                }
            }
            // Dash-separated device types are rewritten with commas so the Split(",") further down
            // sees each one, so "a-b" becomes "a,b".
            var deviceTypes = search.deviceType.Split("-");
            if (deviceTypes.Length > 1)
            {
                search.deviceType = String.Join(",", deviceTypes);
            }
            List<string> types = new List<string>();
            // Maps the alarm categories shown to users onto the compute modes stored in config:
            // threshold to 直接取值, sudden change to both rate and amount, and state to 取是否. Any
            // other text is passed through unchanged as a compute mode. The list is bound as
            // @types in all three config selects.
            foreach (string alertType in search.type.Split(','))
            {
                if (alertType.Equals("阈值报警"))
                {
                    types.Add("直接取值");
                }
                else if (alertType.Equals("突变报警"))
                {
                    types.Add("取变化率");
                    types.Add("取变化量");
                }
                else if (alertType.Equals("状态报警"))
                {
                    types.Add("取是否");
                }
                else
                {
                    types.Add(alertType);
                }
            }

            string authSql = "";
            // The permission filter applies only when userAccess is set and the user ID is
            // positive. The returned SQL becomes an inner join on device code, so only the devices
            // it lists remain. A blank result adds no restriction.
            if (search.userAccess && search.userID > 0)
            {
                authSql = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(authSql))
                {
                    authSql = $"inner join ({authSql})auth on auth.设备编码 =his.Code";
                }
            }
            StringBuilder hisWhere = new StringBuilder();
            // Both dates must have values, since .Value throws on null. The range on 开始时间 is
            // inclusive at both ends, at second precision.
            hisWhere.Append(" and 开始时间 >= '" + search.dateFrom.Value.ToString("yyyy-MM-dd HH:mm:ss")
                + "' and 开始时间 <= '" + search.dateTo.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            //查询优先级
            var priorities = await GetPriority();
            string statuSql = "";
            // Names are compared exactly against configured device types, and unknown names simply
            // drop out of the selection.
            var selectedTypes = search.deviceType.Split(",");//选中的搜索类型
            var dbTypes = await GetDeviceTypeConfigList();
            var searchTypes = dbTypes.Where(t => selectedTypes.Contains(t.DeviceType)).ToList();
            if (searchTypes == null)
            {
                throw new Exception("请输入正确的DeviceType!");
            };
            var notSerachTypes = dbTypes.Where(t => !selectedTypes.Contains(t.DeviceType));

            string stationName = "";
            // The station name is matched with LIKE, and the parameter below wraps it in % on both
            // sides, so any substring matches. The sensor name must match exactly.
            if (!string.IsNullOrWhiteSpace(search.stationName))
            {
                stationName = " and sta.Name like @name";
            }
            string sensorName = "";
            if (!string.IsNullOrWhiteSpace(search.sensorName))
            {
                sensorName = " and sen.Name = @sensorName";
            }
            // 已转单 requires a work order and 已确认 requires a feedback record. Any other non-empty
            // value keeps only rows without feedback, whatever their work-order state.
            if (!string.IsNullOrWhiteSpace(search.status))
            {
                if (search.status.Equals("已转单"))
                {
                    hisWhere.Append(" and IsTransWorkOrder > 0 ");
                }
                else if (search.status.Equals("已确认"))
                {
                    hisWhere.Append(" and 反馈ID is not null ");
                }
                else
                {
                    hisWhere.Append(" and 反馈ID is null ");
                }
            }
            // Accounts of the selected device types form the candidate stations. Accounts of all
            // other types are used only to look up a parent's name, which gives the "parent_child"
            // station name; with every type selected there are none, and the lookup is empty.
            var selectTypeUnion = searchTypes.Select(w => $@"select 父设备编码,编码,设备名称,风貌图 from [{w.AccountTableName}]");
            // DefaultIfEmpty supplies a query with the same two columns that returns no rows, so
            // the LEFT JOIN below stays valid SQL when there are no unselected types.
            var selectNotTypeUnion = notSerachTypes.Select(w => $@"select 编码,设备名称 from [{w.AccountTableName}]").DefaultIfEmpty("select '' 编码,'' 设备名称 where 1=0");
            // PCode falls back to the device's own code when it has no parent, and Name gets the
            // parent name and an underscore only when the parent is found among unselected types:
            // parent "P" and child "C" give "P_C", no match gives "C". Deleted stations are
            // excluded.
            string getStationac = $@"SELECT C.ID,PID,A.编码 Code,ISNULL(A.父设备编码,A.编码) PCode,ISNULL(B.设备名称 + '_', '') + A.设备名称 Name
                                      FROM SCADA_Station C JOIN ({string.Join(" UNION ALL ", selectTypeUnion)}) A ON A.编码 = C.Code
                                      LEFT JOIN ({string.Join(" UNION ALL ", selectNotTypeUnion)}) B ON B.编码 = A.父设备编码
					                  WHERE ISNULL(C.是否删除,0)=0";
            // Only non-deleted records of non-deleted schemes with 报警类型 '报警' are kept. Levels are
            // inlined as quoted values, so [1,2] becomes ('1','2'). The device-code filter matches
            // a record's own code or its parent code. PDeviceType is the parent type's name when
            // the type has one, otherwise its own. The attention join is narrowed to the user when
            // userID is positive.
            string sql = $@"select his.ID AlertlogID, his.方案ID as AlertProID,his.Code StationCode,his.开始时间 as StartDate,his.结束时间 as EndDate,his.备注 as Remark,
			                 his.报警值 as AlarmValue,his.报警限值 as AlertReferValue ,his.报警内容 as AlertContent,
                             info.方案名称 as AlertProName,c.取值方式 as computeMode,info.设备类型 as DeviceType,his.报警等级 as AlertLevel,info.推送方式 as AlertNotify,info.推送人 as AlertPerson,info.组合规则 as CombiRules,
                             sta.ID staID,sta.PCode as PStationCode,sta.Name as StationName,
			                 staAtt.ID AttenID, sen.ID senID,sen.Name senName,c.自定义报警内容 as customerContent,
                             senType.DecimalPoint,senType.unit,his.反馈ID as AlertFeedBackID,feedback.反馈人 as AlertFeedBackMan,feedback.反馈时间 as AlertFeedBackTime,feedback.反馈内容 as AlertFeedBackInfo,
			                 case when pConfig.设备类型 is null then config.设备类型 else pConfig.设备类型 end PDeviceType,his.IsTransWorkOrder,info.事件类型 as EventType
							 from 报警_记录表 his
                             join ({getStationac}) sta on his.Code = sta.Code  
							 inner join SCADA_Sensor sen on his.SensorID = sen.ID 
							 left join SCADA_StationAttention  staAtt on sta.PId = staAtt.StationID {(search.userID > 0 ? (" and userID=" + search.userID) : "")}
							 left join SCADA_SensorType senType on sen.SensorTypeID = senType.ID
                             join (
                                select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_设备类型配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                                  union
                                select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_地址方案配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                                  union
                                select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_传感器配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                             ) c on his.方案ID = c.方案ID and his.配置ID = c.配置ID
							join 报警_方案配置表 info on his.方案ID = info.ID and 报警类型='报警'             
                            join 配置_物联设备类型配置表 config on info.设备类型 = config.设备类型
                            left join 配置_物联设备类型配置表 pConfig on pConfig.设备类型 = config.父类型名称
                            left join SCADA_AlertFeedBack feedback on his.反馈ID = feedback.ID
                            {authSql} {statuSql}
							 where his.是否删除=0 and his.报警等级 in ('{(string.Join("','", levels))}')   and  info.是否删除 = 0 
                            {hisWhere} {sensorName} {stationName} {(string.IsNullOrWhiteSpace(search.deviceCode)?"":" and (his.code in @deviceCode or sta.PCode in @deviceCode)")}
                            ";
            //查询总数量

            var pageSql = _dapperService.GetPageSql(sql, "StartDate desc", search.pageIndex, search.pageSize);
            // The count query and the page query run as one batch with shared parameters.
            // GetPageSql orders the page by StartDate descending. The device codes are converted
            // to an array so Dapper can expand @deviceCode.
            var totalTuples = await _dapperService.QueryMultipeAsync<string, AlarmDto>(@" SELECT Count(*) as totalCount from (" + sql + $@") as t " + pageSql,
            new
            {
                name = $"%{search.stationName}%",
                sensorName = search.sensorName,
                deviceCode = DBTool.ToStringArray(search.deviceCode),
                types = types
            });
            // The first result set holds the count over the full filtered query. The second holds
            // the rows of the page, newest first, that are grouped below.
            int totalCount = DBTool.ToInt(totalTuples.list1.First());
            // With no matches the result is a default PagedList, so the search's page index and
            // size are not echoed back.
            if (totalCount == 0)
            {
                return new PagedList<AlarmRecordModel>();
            }
            List<AlarmRecordModel> records = new List<AlarmRecordModel>();
            // Rows are grouped by parent code, code, names, parent type and whether a work order
            // exists. A station can therefore appear twice on a page, once for alarms with a work
            // order and once for the rest. The station ID is taken from the first row of each
            // group.
            records = totalTuples.list2
                 .GroupBy(w => new
                 {
                     w.PStationCode,
                     w.StationCode,
                     w.PStationName,
                     w.StationName,
                     w.PDeviceType,
                     IsTransWorkOrder = w.IsTransWorkOrder > 0
                 }).Select(w => new AlarmRecordModel
                 {
                     StationCode = w.Key.StationCode,
                     PStationCode = w.Key.PStationCode,
                     pStationName = w.Key.PStationName,
                     StationID = w.First().staID,
                     StationName = w.Key.StationName,
                     PDeviceType = w.Key.PDeviceType,
                     IsTransWorkOrder = w.Key.IsTransWorkOrder,
                 }).ToList();

            //分组填充报警列表
            foreach (var record in records)
            {
                // Only rows whose station ID and work-order state equal the group's are copied into
                // each group, so every record listed in a group belongs to that one group.
                foreach (var item in totalTuples.list2.Where(w => w.staID == record.StationID && (w.IsTransWorkOrder > 0) == record.IsTransWorkOrder))
                {
                    AlarmInfoModel info = new AlarmInfoModel();
                    info.AlertlogID = item.AlertlogID;
                    info.AlertProID = item.AlertProID;
                    info.AlertProName = item.AlertProName;
                    info.EventType = item.EventType;

                    // Maps the compute mode back to the category shown to users; an unrecognised
                    // mode leaves AlertType unset.
                    switch (item.computeMode)
                    {
                        case "直接取值":
                            info.AlertType = "阈值报警";
                            break;
                        case "取变化率":
                        case "取变化量":
                            info.AlertType = "突变报警";
                            break;
                        case "取是否":
                            info.AlertType = "状态报警";
                            break;
                    }

                    // Level 2 shows as 紧急, level 1 as 普通, and any other value as empty. The
                    // content keywords further down can override this.
                    info.AlertLevel = item.AlertLevel == 2 ? "紧急" : (item.AlertLevel == 1 ? "普通" : "");

                    info.StationID = item.staID;

                    info.SensorID = item.senID;

                    info.SensorName = item.senName;

                    // A non-blank custom content from the config replaces the content stored on
                    // the record.
                    if (String.IsNullOrWhiteSpace(item.customerContent))
                    {
                        info.AlertContent = item.AlertContent;
                    }
                    else
                    {
                        info.AlertContent = item.customerContent;
                    }

                    // Only an exact empty string counts as a single-indicator alarm, so a null
                    // CombiRules is shown as multi-indicator.
                    if (item.CombiRules == "")
                    {
                        info.CombiRules = "单指标报警";
                    }
                    else
                    {
                        info.CombiRules = "多指标报警";
                    }
                    double value = 0;

                    // The alarm value is parsed as a double, with 0 as the default, and printed
                    // again, so "12.50" shows as "12.5" and text that does not parse shows as "0".
                    value = DBTool.ToDouble(item.AlarmValue, 0);
                    info.AlertValue = value.ToString();
                    // Keywords in the recorded content, not the custom content, override the
                    // level: 偏低 or 偏高 give 普通, and 过低 or 过高 give 紧急.
                    if (item.AlertContent.Contains("偏低") || item.AlertContent.Contains("偏高"))
                    {
                        info.AlertLevel = "普通";
                    }
                    else if (item.AlertContent.Contains("过低") || item.AlertContent.Contains("过高"))
                    {
                        info.AlertLevel = "紧急";
                    }

                    info.AlertReferValue = item.AlertReferValue;
                    // Rate-of-change alarms show their reference value in percent; every other
                    // mode uses the sensor type's unit.
                    info.AlertReferUnit = item.computeMode == "取变化率" ? "%" : item.unit;
                    info.Unit = item.unit;
                    info.StartTime = item.StartDate.ToString("yyyy-MM-dd HH:mm:ss");
                    // An alarm with no end time gets an empty EndTime, and IsEnd is true only when
                    // EndTime is non-empty.
                    info.EndTime = item.EndDate ==null ? "" : item.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    // The message is the group's station name followed directly by the chosen
                    // content, with no separator.
                    info.AlertMsg = record.StationName + info.AlertContent;
                    info.AlertPerson = item.AlertPerson;
                    info.AlertNotify = item.AlertNotify;
                    info.IsEnd = (info.EndTime == "" ? 0 : 1) == 1;
                    info.AlertNote = item.Remark;
                    info.IsTurnSingle = item.IsTransWorkOrder > 0;
                    info.AlertFeedBackID = item.AlertFeedBackID.ToString();
                    info.AlertFeedBackMan = item.AlertFeedBackMan;
                    info.AlertFeedBackTime = item.AlertFeedBackTime.HasValue ? item.AlertFeedBackTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
                    info.AlertFeedBackInfo = item.AlertFeedBackInfo;
                    // A work order takes priority over feedback, and a row with neither is
                    // labelled 已恢复 whether or not it has ended.
                    if (info.IsTurnSingle)
                    {
                        info.ProcessState = "已转单";
                    }
                    else if (item.AlertFeedBackID != null)
                    {
                        info.ProcessState = "已确认";
                    }
                    else
                    {
                        info.ProcessState = "已恢复";
                    }
                    record.AlarmRecords.Add(info);
                }

            }
            // The list covers only the grouped rows of this page, while TotalCount comes from the
            // count over the full filtered query.
            return new PagedList<AlarmRecordModel>()
            {
                list = records,
                PageIndex = search.pageIndex,
                PageSize = search.pageSize,
                TotalCount = totalCount
            };
        }
    }
}
