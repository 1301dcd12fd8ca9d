/*
 * Builds SQL text for alarm queries and returns it as strings with @-named parameters that the
 * caller binds. The first four methods return complete SELECT statements. AlarmStaticSql,
 * AlarmNameHisSql and AlarmHisSql return fragments that start at a join or a from, so the caller
 * writes the SELECT list against their aliases (his, sta, sen, info). Every method is static and
 * they share no state, so calls can come in any order.
 */
using Gridify;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 报警联表查询语句类，用于拆分繁杂和工作量大的SQL语句
    /// </summary>
    public class AlarmSql
    {
        /// <summary>
        /// 某个传感器交叉配置的方案获取报警数量    
        /// </summary>
        public static string GetAlarmByDeviceCode()
        {
            // Returns one row per Code and limit set. A code whose alarms came from configs with
            // different limits therefore yields several rows. The three config tables are merged
            // with UNION, which drops duplicate rows. Joining on both 配置ID and 方案ID pins each
            // record to the config row of its own scheme. The time test keeps any alarm that
            // overlaps the window. For example, with @dateFrom 08:00 and @dateTo 10:00, an alarm
            // from 07:00 that is still open counts, but one starting at 10:30 does not.
            return @$"SELECT his.Code , count(his.ID) AlarmCount, c.报警低限 LowerLimit,  c.报警低低限 LowLowerLimit,  
                        c.报警高限 UpperLimit,  c.报警高高限 UpUpperLimit  FROM 报警_记录表 his with(nolock)
	                            LEFT JOIN SCADA_Sensor sen ON his.SensorID = sen.ID
                                 join 报警_方案配置表 b on his.方案ID = b.ID  
                                 join 
                                     (select ID,方案ID,报警低限,报警低低限,报警高限,报警高高限 from 报警_设备类型配置表 where {SqlFunctionHelper.ISNULL("是否删除", "0")}=0 union
                                     select ID, 方案ID,报警低限,报警低低限,报警高限,报警高高限 from 报警_地址方案配置表 where  {SqlFunctionHelper.ISNULL("是否删除", "0")}= 0 union
                                     select ID,方案ID,报警低限,报警低低限,报警高限,报警高高限 from 报警_传感器配置表 where  {SqlFunctionHelper.ISNULL("是否删除", "0")}= 0
                                 ) c  on his.配置ID = c.ID and his.方案ID = c.方案ID
                                WHERE his.Code in @codes and ISNULL(his.是否删除,0)=0 and his.反馈ID is null 
                                AND sen.Name =@sensorName AND (his.开始时间 <= @dateTo AND (his.结束时间 >= @dateFrom or his.结束时间 is null)) 
                                group by his.Code, c.报警低限,  c.报警低低限,  c.报警高限,  c.报警高高限
                                ";
        }

        public static string Get_AlarmVersion3()
        {
            return @$"SELECT sta.CODE Code,ah.StartTime 开始时间,ah.EndTime 结束时间,av.ValueType 报警内容,sen.Name FROM SCADA_AlertHistory ah
                                LEFT JOIN SCADA_Sensor sen on sen.ID = ah.SensorID
                                LEFT JOIN SCADA_station sta on sta.ID = sen.StationID
                                LEFT JOIN SCADA_AlertValue av on av.ID = ah.AlertFlag
                                WHERE sta.CODE in @stations AND sen.Name in @sensorStr AND (ah.StartTime <= @time2 AND (ah.EndTime >= @time1 or ah.EndTime is null))";
        }
        public static string Get_AlarmData()
        {
            // Beyond the deletion and feedback filters, this also requires an empty 备注 and a
            // scheme row that is neither deleted nor has 是否启用 other than 1. Because the WHERE
            // clause tests sen.Name, a record whose sensor is missing is dropped despite the LEFT
            // JOIN.
            return @$"SELECT his.Code,his.开始时间,his.结束时间,his.报警内容,sen.Name FROM 报警_记录表 his 
                                join 报警_方案配置表 b on his.方案ID = b.ID  
                                join (select ID,方案ID from 报警_设备类型配置表 where {SqlFunctionHelper.ISNULL("是否删除", "0")}=0 union
                                select ID,方案ID from 报警_地址方案配置表 where  {SqlFunctionHelper.ISNULL("是否删除", "0")}=0 union
                                select ID,方案ID from 报警_传感器配置表 where  {SqlFunctionHelper.ISNULL("是否删除", "0")}=0) c on his.配置ID=c.ID and his.方案ID=c.方案ID
	                            LEFT JOIN SCADA_Sensor sen ON his.SensorID = sen.ID
	                            WHERE his.Code in @stations and {SqlFunctionHelper.ISNULL("his.是否删除", "0")} =0 and his.反馈ID is null and his.备注 is null 
                                AND  {SqlFunctionHelper.ISNULL("b.是否删除", "0")}=0 and b.是否启用=1
                                AND sen.Name in @sensorStr AND (开始时间 <= @time2 AND (结束时间 >= @time1 or 结束时间 is null))";
        }


        /// <summary>
        /// 获取报警数据-历史报
        /// </summary>
        public static string Get_HistoryAlart()
        {
            // Starts from the sensors and puts the time filter inside the history subquery instead
            // of the outer WHERE. That way each sensor in @sensorIds still appears once with null
            // alert columns when nothing overlaps, while a sensor with three overlapping alerts
            // yields three rows.
            return $@"SELECT sen.ID, sen.Name, sen.ShortName, stype.DecimalPoint, stype.Unit, 
                                stat.Name stationName,stat.ShortName stationShortName , stat.CODE staCode
                                ,saInfo.AlertName, saVal.ValueType, sa.StartTime, sa.EndTime
                                , sen.采集频度
                                FROM SCADA_Sensor sen
                                LEFT JOIN SCADA_SensorType stype ON sen.SensorTypeID = stype.ID
                                LEFT JOIN (
                                SELECT * FROM SCADA_AlertHistory 
                                WHERE StartTime <= @endTime 
                                AND (EndTime >= @startTime OR EndTime IS NULL)
                                ) sa ON sen.ID = sa.SensorID
                                LEFT JOIN SCADA_AlertValue saVal ON sa.AlertFlag = saVal.ID
                                LEFT JOIN SCADA_AlertInfo saInfo ON saInfo.ID = saVal.AlertID
                                LEFT JOIN SCADA_Station stat ON stat.ID = sen.stationID
                                WHERE sen.ID IN @sensorIds 
                                ORDER BY sa.StartTime";
        }


        /// <summary>
        /// 报警统计sql 用于统计报警模块的数据
        /// </summary>
        public static string AlarmStaticSql(string staWhere)
        {
            #region
            // The fragment begins with join, so the caller must supply the FROM clause with the
            // record table under alias his. staWhere is concatenated raw after the station
            // deletion test, so it must start with a connector such as " and ...". @types
            // restricts the schemes to those whose device type is in the list.
            return $@"  join SCADA_Station sta on his.Code = sta.Code
                            join (select ID,name from SCADA_Sensor where (是否删除=0 or 是否删除 is null)) sen on his.SensorID = sen.ID
                            join (select 方案ID,ID 配置ID,取值方式 ,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限 from 报警_设备类型配置表 where (是否删除=0 or 是否删除 is null)
                                union
                                select 方案ID,ID 配置ID,取值方式,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限 from 报警_地址方案配置表 where (是否删除=0 or 是否删除 is null)
                               union
                               select 方案ID,ID 配置ID,取值方式,固定报警值 , 报警低低限 ,报警低限 ,报警高高限 ,报警高限 from 报警_传感器配置表 where (是否删除=0 or 是否删除 is null) 
                            )c on his.方案ID = c.方案ID and his.配置ID = c.配置ID
                             join (select ID, 方案名称,是否为故障,防范建议,自定义报警内容 from 报警_方案配置表 where 报警类型='报警' and 设备类型 in @types and (是否删除=0 or 是否删除 is null)) info on his.方案ID = info.ID               
                             where (sta.是否删除 = 0 or sta.是否删除 is null) {staWhere} ";
            #endregion
        }

        /// <summary>
        /// 通用报警带上设备名称
        /// </summary>
        public static string AlarmNameHisSql(string staWhere, List<IotDeviceTypeConfig> configs,bool isFilterStartTime=true)
        {
            // Builds one subquery per config against its AccountTableName and joins them with
            // UNION to form the derived table sta. The list needs at least one entry for that
            // table to have a body.
            List<string> sqls = new List<string>();
            foreach (var mode in configs)
            {
                // A short name that is null or empty falls back to the full name. For example,
                // short name '' with name 'Pump A' gives 'Pump A'.
                sqls.Add($"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM {mode.AccountTableName} WHERE 是否删除=0");
            }
            // his stacks the archive and real-time record tables with UNION ALL, keeping
            // duplicates. The real-time half selects '' for 故障原因 so the column counts line up.
            // With isFilterStartTime, BETWEEN keeps only alarms whose start lies inside the
            // inclusive range, so an alarm opened before @dateFrom is excluded even if still open.
            // Putting 报警类型 in the ON clause keeps other records with null info columns. where 1=1
            // lets staWhere begin with "and".
            return $@" from 	
                    (select [方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警值], [报警内容], [反馈ID], [备注], [报警限值], [报警等级], [报警规则] , [故障原因] 
                     from 报警_记录表 where 是否删除=0 {(isFilterStartTime?" and 开始时间 between @dateFrom and @dateTo ":"")} 
                    UNION all 
                    select [方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警值], [报警内容], [反馈ID], [备注], [报警限值], [报警等级], [报警规则]  ,'' [故障原因] 
                    FROM [报警_记录表_实时表] where 是否删除=0   {(isFilterStartTime ? " and 开始时间 between @dateFrom and @dateTo " : "")}   )his
                        --left join SCADA_Station sta on his.Code = sta.Code
                        left join ({string.Join(" UNION ", sqls)}) sta on his.Code = sta.编码
                        left join SCADA_Sensor sen on his.SensorID = sen.ID
                        left join 报警_方案配置表 info on his.方案ID = info.ID and 报警类型 = '报警' 
                        where 1=1 {staWhere}";
        }
        /// <summary>
        /// 通用历史报警
        /// </summary>
        public static string AlarmHisSql(string staWhere, bool isFilterStartTime = true)
        {
            // Same record source as AlarmNameHisSql but joins only the scheme table. staWhere and
            // the caller's SELECT list can therefore refer only to his and info.
            return $@" from 	
                    (select [方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警值], [报警内容], [反馈ID], [备注], [报警限值], [报警等级], [报警规则] , [故障原因] 
                     from 报警_记录表 where 是否删除=0 {(isFilterStartTime ? " and 开始时间 between @dateFrom and @dateTo " : "")} 
                    UNION all 
                    select [方案ID], [配置ID], [Code], [SensorID], [开始时间], [结束时间], [报警值], [报警内容], [反馈ID], [备注], [报警限值], [报警等级], [报警规则]  ,'' [故障原因] 
                    FROM [报警_记录表_实时表] where 是否删除=0   {(isFilterStartTime ? " and 开始时间 between @dateFrom and @dateTo " : "")}   )his
                        --left join SCADA_Station sta on his.Code = sta.Code
                        --left join SCADA_Sensor sen on his.SensorID = sen.ID
                        left join 报警_方案配置表 info on his.方案ID = info.ID and 报警类型 = '报警' 
                        where 1=1 {staWhere}";
        }
    }
}
