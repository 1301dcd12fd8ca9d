/*
 * Serves the device-monitoring read APIs: alarm history, a user's shortcut menu, notices, pump
 * operation logs, indicator lists, real-time values and sensor history, plus a device-follow
 * toggle. Most methods build SQL Server text at run time. The table names come from device-type
 * configuration objects, fetched from _businessService or GetDeviceTypeConfigList, and the text
 * runs through _dapperService. Where userAccess is set and userID is positive, permission SQL from
 * _businessService is inner-joined on a device code. Some reads also write: alarm history may add
 * a column, opening a notice marks it read, and following a device toggles a row.
 */
using Panda.Common;
using SqlSugar;
using Panda.Monitor.ApplicationCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Net.Sockets;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 历史报警
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<PagedList<AlarmListModel>> GetAlarmListHistory(AlarmHistorySearch search)
        {
            // Each comma-separated piece must parse as an int, or the method throws before any
            // database work. An empty piece also throws, so "1,2" gives [1,2] while "1," fails.
            List<int> levels = new List<int>();
            foreach (var item in search.level.Split(','))
            {

                if (int.TryParse(item, out int level))
                {
                    levels.Add(level);
                }
                else
                {
                    throw new Exception($"报警级别:{item},参数不合法");
                }
            }

            //报警_记录表_实时表 不符合《清除撤销的报警记录，重新生成工单》需求,为了兼容,新增IsTransWorkOrder字段
            if (!await _dapperService.ExistColumn("报警_记录表_实时表", "IsTransWorkOrder"))
            {
                // Runs only when ExistColumn reports the column absent, so repeated calls alter
                // the table at most once.
                await _dapperService.ExecuteAsync("alter table 报警_记录表_实时表 add IsTransWorkOrder int");
            }
            List<string> types = new List<string>();
            // Maps request categories onto the 取值方式 values stored in the config tables.
            // "阈值报警,突变报警" becomes 直接取值, 取变化率 and 取变化量, and any unrecognised item passes through
            // unchanged.
            foreach (var item in search.type.Split(','))
            {
                if (item.Equals("阈值报警"))
                {
                    types.Add("直接取值");
                }
                else if (item.Equals("突变报警"))
                {
                    types.Add(@"取变化率");
                    types.Add(@"取变化量");
                }
                else if (item.Equals("状态报警"))
                {
                    types.Add(@"取是否");
                }
                else
                {
                    types.Add(item);
                }
            }


            //权限的过滤
            string authSql = "";
            // Permission filtering needs both userAccess and a positive userID. If
            // GetPermissionSql returns blank text, authSql stays empty and no restriction join is
            // added. The join is on sta.PCode, so a child device is kept when its parent code is
            // permitted.
            if (search.userAccess && search.userID > 0)
            {
                authSql = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(authSql))
                {
                    authSql = $"inner join ({authSql})auth on auth.设备编码 =sta.PCode ";
                }
            }
            //历史表条件
            StringBuilder hisWhere = new StringBuilder();
            // Both dateFrom and dateTo are read with .Value, so neither may be null. The bounds
            // are inclusive, to the second, on 开始时间.
            hisWhere.Append($" and 开始时间 >= '{search.dateFrom.Value:yyyy-MM-dd HH:mm:ss}' and 开始时间 <= '{search.dateTo.Value:yyyy-MM-dd HH:mm:ss}'");
            //优先级告警情况
            string priority = await GetPriority();
            string statuSql = "";
            var configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(search.deviceType);

            // Only the "离线" priority adds the online-status join; for any other value statuSql
            // stays empty and every device is eligible.
            if (priority == "离线")
            {
                //离线查询
                List<string> onlineSql = new List<string>();

                // Parent types are looked up in the full type list rather than in configs, because
                // a parent need not be among the requested types. A child whose parent is not
                // found adds no subquery.
                var allDeviceTypes = await GetDeviceTypeConfigList();
                foreach (var item in configs)
                {
                    // A child type reads its parent type's real-time table, because alarms are matched on the parent code (PCode).
                    var statusConfig = string.IsNullOrWhiteSpace(item.ParentDeviceType) ? item : allDeviceTypes.FirstOrDefault(w => w.DeviceType == item.ParentDeviceType);
                    if (statusConfig != null)
                    {
                        onlineSql.Add($"select 设备编码 from {statusConfig.RealTimeTableName} where 是否在线=1 ");
                    }

                }
                // With priority "离线", only devices whose parent-type real-time table has 是否在线=1 are
                // kept.
                if (onlineSql.Count > 0)
                    statuSql = $" inner join ({string.Join(" union ", onlineSql)}) status on status.设备编码 = sta.PCode";
            }

            //sta查询条件---站点名称查询条件
            string staWhere = "";
            if (!string.IsNullOrWhiteSpace(search.stationName))
            {
                // The @name parameter is wrapped as %stationName% at the query call, so this is a
                // substring match on the station display name.
                staWhere = @" and sta.Name like @name ";
            }

            if (!string.IsNullOrWhiteSpace(search.deviceCode))
            {
                // Appended rather than assigned, so a station-name filter and a device-code filter
                // can apply together.
                staWhere = staWhere + " and sta.PCode = @deviceCode ";
            }

            //sen查询条件---传感器名称查询条件
            string senWhere = "";
            if (!string.IsNullOrWhiteSpace(search.sensorName))
            {
                senWhere = @" and sen.Name = @sensorName";
            }

            List<string> acSql = new List<string>();
            foreach (var item in configs)
            {
                if (string.IsNullOrWhiteSpace(item.ParentDeviceType))
                {
                    acSql.Add($" select 编码,详细地址 from {item.AccountTableName} ");
                }
                else
                {
                    var p = configs.FirstOrDefault(w => w.DeviceType == item.ParentDeviceType);
                    if (p != null)
                    {
                        acSql.Add($" select c.编码,m.详细地址 from {p.AccountTableName} m inner join {item.AccountTableName} c on m.编码 = c.父设备编码 ");
                    }
                }
            }
            // Unions the account tables of every requested type. The display name is 设备简称 when it
            // is non-empty and 设备名称 otherwise. acData uses this twice: once to resolve each
            // station's own account row (acc) and once to look up its parent's row (pAcc).
            string acAllSql = string.Join(" union all ", configs.Select(w => $"select 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,详细地址,父设备编码 from {w.AccountTableName}"));
            // Loads the non-deleted alarm records in the level and date window into #AlarmData,
            // joining each to its station and account row. PCode is the parent code, or the
            // device's own code when it has none. StationName becomes "Parent_Child" when a parent
            // name exists, e.g. "A泵房_1#机组", and is the plain name otherwise. The temp table and
            // its index exist only in this batch, so commandStr must run in the same command.
            string acData = $@"
                           select Alarm.ID,方案ID,Alarm.Code,开始时间,结束时间,备注,报警值,报警限值,报警内容,反馈ID,SensorID,配置ID,IsTransWorkOrder,
                           case when sta.PName ='' then sta.Name else sta.PName+'_'+sta.Name end as StationName,Sta.PId,Sta.详细地址 into #AlarmData
                           from (
                             select ID,方案ID,Code,开始时间,结束时间,备注,报警值,报警限值,报警内容,反馈ID,SensorID,配置ID,IsTransWorkOrder 
                             from 报警_记录表 where isnull(是否删除,0)=0 and 报警等级 in @levels {hisWhere.ToString()}
                           )Alarm
                           inner join (
                             select Sta.* from (
                             select sta.Code,sta.ID,acc.设备名称 Name,isnull(psta.Id,sta.Id) as PId,isnull(acc.父设备编码,acc.编码) as PCode, isnull(pAcc.设备名称,'') PName,acc.详细地址
                             from SCADA_Station sta 
                             JOIN ({acAllSql}) acc ON sta.Code = acc.编码
                             left join ({acAllSql}) pAcc on acc.父设备编码 = pAcc.编码
                             left join SCADA_Station psta ON sta.PID = psta.ID
                             where isnull(sta.是否删除,0)=0 and isnull(psta.是否删除,0)=0)Sta
                             {authSql}
                             {statuSql}
                           )Sta on Alarm.Code = Sta.Code " + staWhere + @"
                           CREATE NONCLUSTERED INDEX [#AlarmData_方案Id]
                           ON [dbo].[#AlarmData] ([方案ID],[配置ID]) INCLUDE ([Code],[开始时间],[结束时间],[报警内容],[反馈ID],[SensorID],[StationName],[PId])";

            // The inner joins drop any alarm with no non-deleted sensor, no matching config row,
            // or no enabled '报警' scheme for the requested device types. A config row matches only
            // when 方案ID and 配置ID both agree, across the device-type, address-scheme and sensor
            // config tables. The joins to attention, sensor type, parent config and feedback are
            // left joins, so they never remove rows.
            var commandStr = $@"select alarm.Code StationCode,alarm.开始时间 as StartDate,alarm.结束时间 as EndDate,
                            alarm.报警内容 as AlertContent,info.设备类型 as DeviceType,c.报警等级 as AlertLevel,
                            alarm.StationName,c.自定义报警内容 as customerContent,alarm.反馈ID as AlertFeedBackID, 
                            sen.ID as senID,sen.Name as senName,alarm.详细地址 as DeviceAddress
                            from  #AlarmData alarm
                            join (select ID,SensorTypeID,Name from SCADA_Sensor where  (是否删除 is null or 是否删除=0)) sen on alarm.SensorID = sen.ID {senWhere}
                            --join ({string.Join(" union all ", acSql)})tz on tz.编码 = alarm.Code
                            left join (select StationID,ID from SCADA_StationAttention where userID='{search.userID}') staAtt on alarm.PId = staAtt.StationID 
                            left join SCADA_SensorType senType on sen.SensorTypeID = senType.ID
                            join (
                               select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_设备类型配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                                 union
                               select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_地址方案配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                                 union
                               select 方案ID,ID 配置ID,报警等级,取值方式,报警低限,报警高限,报警低低限,报警高高限,固定报警值,自定义报警内容 from 报警_传感器配置表 where 取值方式 in @types and isnull(是否删除,0)=0
                             ) c on alarm.方案ID = c.方案ID and alarm.配置ID = c.配置ID
                             join (select ID,方案名称,设备类型,推送方式,推送人,组合规则 from 报警_方案配置表 where 报警类型='报警' and 是否启用=1 and 设备类型 in @deviceTypes and isnull(是否删除,0)=0) info on alarm.方案ID = info.ID
                             join 配置_物联设备类型配置表 config on info.设备类型 = config.设备类型
                             left join 配置_物联设备类型配置表 pConfig on pConfig.设备类型 = config.父类型名称
                             left join SCADA_AlertFeedBack feedback on alarm.反馈ID = feedback.ID";
            // Dapper expands each array parameter for the "in @..." clauses. deviceTypes is split
            // from the same comma string that selected configs.
            var query = await _dapperService.QueryAsync<AlarmDto>(acData + commandStr, new { name = $"%{search.stationName}%", types = types.ToArray(), levels = levels.ToArray(), sensorName = search.sensorName, deviceCode = search.deviceCode, deviceTypes = search.deviceType.Split(',') });


            // Every matching row is loaded before paging, so TotalCount is the full match count.
            // Only the page itself is built into models.
            var res = query.Count();
            // Newest first. With pageIndex 3 and pageSize 20 this skips 40 and takes 20; a
            // pageIndex of 0 gives a negative Skip, which LINQ treats as zero.
            var result = query.OrderByDescending(w => w.StartDate).Skip((search.pageIndex - 1) * search.pageSize).Take(search.pageSize);
            List<AlarmListModel> list = new List<AlarmListModel>();
            foreach (var entity in result)
            {
                AlarmListModel alarm = new AlarmListModel();
                alarm.DeviceType = entity.DeviceType;
                alarm.StationCode = entity.StationCode;
                alarm.StationName = entity.StationName;
                // Level 2 maps to 紧急 and level 1 to 普通; any other level maps to an empty string.
                // The content keywords below then override this. An alarm stored at level 2 whose
                // content contains 偏高 ends up as 普通, and the 偏低/偏高 check wins over 过低/过高.
                alarm.AlertLevel = entity.AlertLevel == 2 ? "紧急" : entity.AlertLevel == 1 ? "普通" : "";

                if (entity.AlertContent.Contains("偏低") || entity.AlertContent.Contains("偏高"))
                {
                    alarm.AlertLevel = "普通";
                }
                else if (entity.AlertContent.Contains("过低") || entity.AlertContent.Contains("过高"))
                {
                    alarm.AlertLevel = "紧急";
                }

                alarm.SensorID = entity.senID;
                alarm.SensorName = entity.senName;
                alarm.DeviceAddress = entity.DeviceAddress;
                alarm.StartTime = entity.StartDate.ToString("yyyy-MM-dd HH:mm:ss");
                // An alarm that has not ended has a null EndDate and reports an empty string.
                alarm.EndTime = entity.EndDate?.ToString("yyyy-MM-dd HH:mm:ss") ?? "";
                // The station name and the content are joined with no separator.
                alarm.AlertMsg = entity.StationName + entity.AlertContent;
                alarm.AlertFeedBackID = entity.AlertFeedBackID;
                list.Add(alarm);
            }
            return new PagedList<AlarmListModel> { list = list, PageIndex = search.pageIndex, PageSize = search.pageSize, TotalCount = res };
        }
        /// <summary>
        /// 获取常用模块列表
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<UserMenuModel> GetUserMenuList([Required] int userId)
        {
            UserMenuModel model = new UserMenuModel();
            model.userId = userId;
            var menuList = await _userMenu.GetListAsync(w => w.UserId == userId);
            // If the repository returns null, models keeps whatever default UserMenuModel gives
            // it. Otherwise items follow their stored Index order.
            if (menuList != null)
            {
                model.models = menuList.OrderBy(w => w.Index).Select(w => new MenuModel
                {
                    menuId = w.MenuId,
                    color = w.BackGroundColor
                }).ToList();
            }
            return model;
        }
        /// <summary>
        /// 获取未处理的通知公告列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<NoticeModel>> GetNoticeList()
        {
            // Returns at most ten non-deleted notices, highest Id first, with no per-user
            // filtering.
            var sql = $@"select top 10 Id, 标题 as title,内容 as content
                           from 台账_通知公告
                           where isnull(是否删除,0)=0 
                           order by Id desc";
            return (await _dapperService.QueryAsync<NoticeModel>(sql)).ToList();
        }
        /// <summary>
        /// 获取公告详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<NoticeInfo> GetNoticeInfo(int id, int userId)
        {
            // The read flag is updated before the counts are taken, so the read count includes
            // this caller. If the user has no record row for the notice, nothing is updated and no
            // row is created.
            await _dapperService.ExecuteAsync($"update 通知公告记录表 set 已读=1 where 公告Id = {id} and 用户Id={userId}");
            var sql = @"select id,标题 as title,内容 as content,
                           (select count(1) from 通知公告记录表 where 公告Id = @id and 已读=1) as [read],
                           (select count(1) from 通知公告记录表 where 公告Id = @id and 已读=0) as unread
                           from 台账_通知公告 
                           where ID=@id";
            // Returns null when no notice has this id. The read and unread counts only cover users
            // who have record rows.
            return await _dapperService.QueryFirstOrDefaultAsync<NoticeInfo>(sql, new { id });
        }
        /// <summary>
        /// 获取监控内容-泵房日志
        /// </summary>
        /// <returns></returns>
        public async Task<PagedList<PumpLogModel>> GetPumpLogList(PumpLogSearch search)
        {
            //只是针对远程控制和开关机的操作
            var configs = await GetDeviceTypeConfigList();
            // Throws when the type is not configured. Only the first child type found is included
            // in the log.
            var mainDevice = configs.Where(w => w.DeviceType == search.deviceType).FirstOrDefault();
            List<string> deviceArr = new List<string>();
            string deviceAccount = "";
            if (mainDevice == null)
            {
                throw new Exception("设备类型不存在");
            }
            deviceArr.Add(mainDevice.DeviceType);
            var childDevice = configs.Where(w => w.ParentDeviceType == search.deviceType).FirstOrDefault();
            if (childDevice != null)
            {
                deviceArr.Add(childDevice.DeviceType);
                // With a child type, the account subquery lists child rows named "parent_child"
                // plus the parent rows themselves. Log entries for either kind of device code then
                // find a name. Only non-deleted devices on both sides are included.
                deviceAccount = $@" select jz.编码,bf.设备名称+'_'+jz.设备名称 as 设备名称 from {mainDevice.AccountTableName} bf
                                        inner join (select 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,是否删除,父设备编码  from {childDevice.AccountTableName}) jz on bf.编码=jz.父设备编码 
                                        and isnull(jz.是否删除,0)=0 and isnull(bf.是否删除,0)=0
                                        union all 
                                        select bf.编码,CASE WHEN ISNULL(bf.设备简称,'') != '' THEN bf.设备简称 ELSE bf.设备名称 END AS 设备名称 from {mainDevice.AccountTableName} bf where isnull(bf.是否删除,0)=0";
            }
            else
            {
                deviceAccount = $@" select bf.编码, CASE WHEN ISNULL(bf.设备简称,'') != '' THEN bf.设备简称 ELSE bf.设备名称 END AS 设备名称 from {mainDevice.AccountTableName} bf where isnull(bf.是否删除,0)=0";
            }
            //权限的过滤
            string authSql = "";
            if (search.userAccess && search.userID > 0)
            {
                authSql = await _businessService.GetPermissionSql(search.userID);
                if (!string.IsNullOrWhiteSpace(authSql))
                {
                    // This filter applies to the log row's own device code (m.设备编码), not to a
                    // parent code.
                    authSql = $"inner join ({authSql})auth on auth.设备编码 =m.设备编码 ";
                }
            }
            var _sql = $@"select distinct 数据表名,指标名称 from [dbo].[数据_触发_配置表] config
                           inner join [数据_触发_指标表] norm on config.Id = norm.触发配置类型
                           where 触发类型=0 and config.设备类型名 in @deviceTypes";
            var dataRows = await _dapperService.QueryAsync(_sql, new { deviceTypes = deviceArr.ToArray() });
            var dataTables = dataRows.AsEnumerable().GroupBy(w => w["数据表名"].ToString()).Select(w => w.Key);
            string content = "";
            string dateSql = "";
            string opDateSql = "";
            // Date filters apply only when both bounds are set. If only dateFrom is given, both
            // sources are returned without any date limit.
            if (search.dateFrom.HasValue)
            {
                if (search.dateTo.HasValue)
                {
                    dateSql = $" and 开始时间 between '{search.dateFrom.Value.ToTimeString("yyyy-MM-dd HH:mm:ss")}' and '{search.dateTo.Value.ToTimeString("yyyy-MM-dd HH:mm:ss")}'";
                    opDateSql = $" and 操作时间 between '{search.dateFrom.Value.ToTimeString("yyyy-MM-dd HH:mm:ss")}' and '{search.dateTo.Value.ToTimeString("yyyy-MM-dd HH:mm:ss")}' ";
                }
            }

            // Trigger-sourced pump start/stop rows are added only when trigger tables exist;
            // otherwise only remote-control log rows are returned.
            if (dataRows.Rows.Count > 0)
            {
                List<string> unionDataSql = new List<string>();
                foreach (var item in dataTables)
                {
                    // A row whose 起始状态 is 1 is labelled 泵房停泵, and any other row 泵房启泵. Only
                    // indicators named like '泵%状态' are read. The content line shows 持续时长 divided
                    // by 60 as minutes, then the accumulated outflow and energy.
                    unionDataSql.Add($@"select case when 起始状态=1 or 起始状态=1 then '泵房停泵' else '泵房启泵' end as Lable,设备编码,开始时间 as [date],'' as [status],触发器配置Id,
                              '持续时长：'+Cast(持续时长/60 as varchar)+'分钟，供水：'+cast([出水累计流量] as varchar)+N'm³，用电：'+cast([累计电量] as varchar)+'kWh' as content
                               from {item} where 指标名称 like '泵%状态' {dateSql} ");
                }
                // The trigger name is prefixed with '-' and fills 名称. Trigger rows therefore show
                // as "device-trigger" in deviceName, while remote-control rows leave 名称 empty.
                content = $@"union all 
                            select d.Lable,d.设备编码,d.[date],'' as [status],'-'+c.触发器名称 as 触发器名称,d.content
                            from ({string.Join(" union all ", unionDataSql)}) d
                            inner join 数据_触发_配置表 c on d.触发器配置Id = c.Id
                            where c.触发类型=0";
            }
            // Remote-control rows take the unit of the sensor whose name equals the control point,
            // if any. The final inner join to the account subquery keeps only devices of the
            // requested types, and distinct drops exact duplicate rows.
            var command = $@"select distinct m.Lable,m.[date],m.[status],sb.设备名称+名称 as deviceName,m.content from (
                       select '远程控制' as Lable,设备编码, 操作时间 as [date],l.控制结果 as [status],'' as 名称,
                       控制点位+'：'+目标状态+isnull(t.Unit,'') as content 
                       from[dbo].[SCADA_远程控制_远程控制操作日志] l
                       inner join SCADA_Station sta on l.设备编码 = sta.Code
                       left join SCADA_Sensor sensor on sta.Id = sensor.StationId and sensor.[name] = l.控制点位
                       left join[dbo].[SCADA_SensorType] t on sensor.SensorTypeID = t.Id
                       where 1=1 {opDateSql} 
                       {content}
                     )m
                     {authSql}
                     inner join (
                     {deviceAccount}
                     )sb on m.设备编码 = sb.编码";
            // Paging and the "date desc" ordering are applied by QueryPageAsync, not in memory.
            return await _dapperService.QueryPageAsync<PumpLogModel>(command, "date desc", search.pageIndex, search.pageSize);
        }
        /// <summary>
        /// 获取指标列表
        /// </summary>
        /// <param name="addrSchemeID"></param>
        /// <param name="flag">当前报表是否需要过滤（true:过滤数据库中的报警，状态，开关，是否那些指标）</param>
        /// <returns></returns>
        public async Task<List<NormInfo>> GetQutaList(string acountName, int addrSchemeID, bool flag, bool isCommonTag = false)
        {
            //获取设备类型的有关信息
            //获取对应地址方案的指标
            string sql = "";
            string whereStr = "";
            string dsplayFlag = "";
            // A positive addrSchemeID narrows the result to that one PointAddress version; zero or
            // less keeps every version of the scheme.
            if (addrSchemeID > 0)
            {
                whereStr = $"and PA.ID = @addrSchemeID";
            }
            if (flag)
            {
                // The display filter drops alarm and control sensor types, type names containing
                // 状态, 开关 data types and writable points. Because of SQL NULL comparison, entries
                // whose 是否写入 is NULL are dropped as well.
                dsplayFlag = @" and ST.Name not in ('报警点','控制点') and ST.Name not like '%状态%' 
                          and PAE.数据类型 not like '%开关%' and PAE.是否写入 !=1";
            }
            // The address scheme is found by matching PA.FName to the type's 地址方案名. That subquery
            // must yield at most one row, or SQL Server raises an error. Only active, non-deleted,
            // named entries are kept, ordered by ID.
            sql = @"SELECT distinct PAE.ID,PAE.名称 as SensorName,ST.Unit,ST.DecimalPoint,ST.Name as [Type],
                     ST.[Format],ST.Style,PAE.表格显示 as IsShow,PAE.偏差 as Deviation,PAE.点位分组ID as GroupID
                     , PA.FVersion
                     FROM PointAddressEntry PAE
                     left join PointAddress PA on PAE.版本ID = PA.ID
                     left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                     where PA.FName =
                     (
                         SELECT 地址方案名 FROM 配置_物联设备类型配置表 A 
                         where A.设备类型 = @acountName
                     )
                     and ISNULL(PA.FIsDelete,0)=0 and ISNULL(PAE.是否删除,0)=0  and PAE.名称 is not null and PAE.是否激活=1 " + dsplayFlag + @" " + whereStr + @"
                     order by PAE.ID";
            var res = await _dapperService.QueryAsync<NormInfo>(sql, new { acountName = acountName, addrSchemeID = addrSchemeID });
            if (!res.Any())
            {
                return new List<NormInfo>();
            }
            //去重
            if (isCommonTag)
            {
                List<NormInfo> result = new List<NormInfo>();
                // The distinct non-blank versions are the universe used to report which versions
                // lack a given indicator. If there are none, the result is empty.
                var FVersions = res.Where(x => !string.IsNullOrWhiteSpace(x.FVersion))?.Select(x => x.FVersion)?.Distinct()?.ToList();
                if (FVersions == null || FVersions.Count == 0)
                {
                    return result;
                }
                // Keeps the first row per SensorName. Count is the number of rows sharing that
                // name, and NotInFVersion lists the versions without it. With versions V1, V2 and
                // V3 and a name found in V1 and V3, Count is 2 and NotInFVersion is "V2". Sorting
                // by Count puts the most widely shared indicators first.
                var group = res.GroupBy(x => x.SensorName);
                foreach (var item in group)
                {
                    var sdata = item.First();
                    sdata.Count = item.Count();
                    sdata.NotInFVersion = String.Join(",", FVersions.Except(item.Select(x => x.FVersion)));
                    result.Add(sdata);
                }
                result = result.OrderByDescending(x => x.Count).ToList();
                return result;
            }
            else
            {
                List<NormInfo> entities = new List<NormInfo>();
                // Keeps the first row per SensorName in ID order and skips empty names. Null names
                // are already excluded by the SQL.
                foreach (var item in res)
                {
                    if (!entities.Any(w => w.SensorName == item.SensorName))
                    {
                        if (item.SensorName != "")
                        {
                            entities.Add(item);
                        }
                    }
                }
                return entities;
            }

        }
        /// <summary>
        /// 设备加关注
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        public async Task SetDeviceAttention(int userId, string deviceCode)
        {
            string idStr = "select Id from [dbo].[SCADA_Station] where Code=@code and isnull(是否删除,0)=0";
            // The station Id is read as a string and converted, and an unknown or deleted code
            // throws.
            var staIdStr = await _dapperService.ExecuteScalarAsync<string>(idStr, new { code = deviceCode });
            if (string.IsNullOrWhiteSpace(staIdStr))
            {
                throw new Exception("设备不存在");
            }
            int staId = Convert.ToInt32(staIdStr);
            var query = await _attention.GetEntityAsync(w => w.UserID == userId && w.StationID == staId);
            // Toggles the follow state: it inserts when absent and deletes when present, so two
            // calls in a row restore the original state.
            if (query == null)
            {
                await _attention.InsertAsync(new DeviceAttentionEntity
                {
                    StationID = staId,
                    UserID = userId
                });
            }
            else
            {
                await _attention.DeleteAsync(query);
            }
        }
        /// <summary>
        /// 获取设备所有实时指标数据
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        public async Task<IEnumerable<DeviceSensorValue>> GetAllSensorRealTime(string deviceType, string deviceCode)
        {
            var config = await _businessService.GetSelfDeviceTypeConfig(deviceType);
            // Only the first row for the device code is used, and the method throws when the
            // real-time table has no row for it.
            var _sql = $@"select * from {config.RealTimeTableName} where 设备编码=@deviceCode";
            var dataRows = await _dapperService.QueryAsync(_sql, new { deviceCode = deviceCode });
            if (dataRows.Rows.Count == 0)
            {
                throw new Exception("数据不存在");
            }
            //获取单位
            var unitSql = @"select sen.[Name],t.Unit,t.DecimalPoint 
                    from SCADA_Station sta
                    inner join SCADA_Sensor sen on sta.Id = sen.StationId
                    inner join [dbo].[SCADA_SensorType] t on sen.SensorTypeID = t.ID
                    where sta.code=@deviceCode order by sen.[Name]";
            var units = await _dapperService.QueryAsync<DeviceSensorValue>(unitSql, new { deviceCode = deviceCode });
            var values = dataRows.Rows[0];
            foreach (var item in units)
            {
                // A value is filled only when the real-time table has a column named exactly like
                // the sensor. Other sensors keep their default Value.
                if (dataRows.Columns.Contains(item.Name))
                {
                    item.Value = values[item.Name].ToDoubleNull();
                }

            }
            return units;
        }
        /// <summary>
        /// 获取设备历史数据
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<IEnumerable<OneSensorValue>> GetDeviceHisData(DeviceHisSearch search)
        {
            var deviceConfig = await _businessService.GetSelfDeviceTypeConfig(search.deviceType);
            // The sensor name is spliced into the SQL as a column, so it must first be confirmed
            // to exist in the history table. An unknown name throws.
            if (!await _dapperService.ExistColumn(deviceConfig.HistoryTableName, search.sensorName))
            {
                throw new Exception("指标不存在");
            }
            var sql = @"select 采集时间 date,[" + search.sensorName + @"] as [value] 
                            from [dbo].[" + deviceConfig.HistoryTableName + @"] 
                            where 设备编码 = @deviceCode 
                            and 采集时间 between @startDate and @endDate 
                            order by 采集时间";
            // The bounds are sent as formatted strings and compared inclusively through BETWEEN.
            // Results come back oldest first.
            var datas = await _dapperService.QueryAsync<OneSensorValue>(sql, new { deviceCode = search.deviceCode, startDate = search.startDate.ToString("yyyy-MM-dd HH:mm:ss"), endDate = search.endDate.ToString("yyyy-MM-dd HH:mm:ss") });
            return datas;
        }
    }
}
