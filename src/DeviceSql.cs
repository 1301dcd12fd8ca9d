/*
 * Builds SQL text for device monitoring as plain strings: queries for the monitoring screen,
 * device trees, details, real-time and history values, monitor-model configuration, and
 * error-correction records. No method runs SQL or keeps state. The only outside state read is
 * ConfigHelper.WorkflowDbType, which switches MySql quoting and row limits. Table names and
 * caller-built fragments are inserted as given; free-text values go through EscapeSql, and named
 * parameters such as @UserID, @stations or @deviceTypeArray are left for the caller to bind.
 * GetDeviceStatus and GetDeviceQueryWhere return " and ..." fragments that callers append after
 * the WHERE clauses these builders end with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Panda.Common;
using Panda.ConfCenter;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceSql
    {
        #region 监控查询
        /// <summary>
        /// 设备状态综合处理函数
        /// 注意：只在"单一设备状态"传参，且参数为：正常、报警、离线、关注、我的关注是，前端调用这个函数，否则后端调用
        /// </summary>
        /// <param name="status"></param>
        /// <param name="priority">优先级:离线优先，报警优先；正常：还是走正常逻辑</param>
        /// <returns></returns>
        public static string GetDeviceStatus(string status, string priority)
        {
            // A blank status yields an empty fragment, so the caller's WHERE clause is left
            // unchanged.
            if (string.IsNullOrWhiteSpace(status))
            {
                return "";
            }
            switch (status)
            {
                // A null online flag counts as online. A device also needs at least one collection
                // time and must not be alarming.
                case "正常":
                    return " and (是否在线=1 or 是否在线 is null) and ISNULL(是否报警,0) != 1 and 采集时间 is not null";
                case "报警":
                    // With offline priority, alarming devices that are offline or never collected
                    // are kept out of the alarm bucket and fall to the offline one. Otherwise any
                    // alarm flag qualifies, whatever the online state.
                    if (priority == "离线")
                    {
                        return " and 是否报警=1 and ISNULL(是否在线,0)=1 and 采集时间 is not null";
                    }
                    else
                    {
                        return " and 是否报警=1";
                    }
                case "离线":
                    // With offline priority, every offline or never-collected device counts,
                    // including alarming ones. Otherwise offline devices that are alarming are
                    // left to the alarm bucket, but never-collected devices still count here.
                    if (priority == "离线")
                    {
                        return " and (是否在线=0 or 采集时间 is null)";
                    }
                    else
                    {
                        return " and ((是否在线=0 and ISNULL(是否报警,0) != 1) or 采集时间 is null)";
                    }
                // Both values test the Staatt alias, so the surrounding query must join
                // SCADA_StationAttention as Staatt, as Get_DeviceDetail does with its per-user
                // join.
                case "我的关注":
                case "关注":
                    return " and Staatt.ID is not null";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 获取监控大屏统计分析的sql
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static string Get_StatisAnalysis(IotDeviceTypeConfig config, string joinTable)
        {
            // The account table t1 is left-joined to real-time data, so devices with no live row
            // still appear, with IsOnline defaulting to 1 and IsAlert to 0. The inner join to
            // scada_station drops devices without a station. The query ends in a WHERE so callers
            // can append status and search fragments.
            return $@" select 设备名称 as DeviceName,设备简称 as DeviceCode,编码 as Code, 父设备编码 as ParentCode,
                        {SqlFunctionHelper.ISNULL("stationID","0")} as attention,t1.坐标位置 as Point,
                       {SqlFunctionHelper.ISNULL("是否在线", "1")} as IsOnline ,  {SqlFunctionHelper.ISNULL("是否报警","0")} as IsAlert,采集时间 as Time from {config.AccountTableName} t1
                      left join {config.RealTimeTableName} t2 on t1.编码=t2.设备编码 
                      join scada_station t3 on t1.编码 = t3.CODE
                     {joinTable}
                      where {SqlFunctionHelper.ISNULL("t1.是否删除", "0")}=0 ";
        }

        /// <summary>
        /// 获取监控大屏统计分析的sql  ：不关联 我的关注表
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static string Get_StationAnaNoAttention(IotDeviceTypeConfig config, string joinTable)
        {
            // Same shape as Get_StatisAnalysis, but attention is the constant 0. This lets callers
            // skip the attention join in joinTable.
            return $@" select 设备名称 as DeviceName,设备简称 as DeviceCode,编码 as Code, 父设备编码 as ParentCode,
                        0 as attention,t1.坐标位置 as Point,
                       {SqlFunctionHelper.ISNULL("是否在线", "1")} as IsOnline ,  {SqlFunctionHelper.ISNULL("是否报警", "0")} as IsAlert,采集时间 as Time from {config.AccountTableName} t1
                      left join {config.RealTimeTableName} t2 on t1.编码=t2.设备编码 
                      join scada_station t3 on t1.编码 = t3.CODE
                     {joinTable}
                      where {SqlFunctionHelper.ISNULL("t1.是否删除", "0")}=0 ";
        }

        /// <summary>
        /// 导出实时信息
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static string Export_RealInfo(string field, IotDeviceTypeConfig config, string joinSql)
        {
            // data.* returns every real-time column, and field is placed right after it, so a
            // non-empty field must start with a comma. Devices without a real-time row export with
            // null data columns.
            return $@"select B.ID staID,B.GUID,B.AddrSchemeID,Device.编码,Device.父设备编码,Device.设备名称,Device.设备简称,data.*
                                    {field}  from SCADA_Station B 
                                    join {config.AccountTableName} Device on B.Code = Device.编码  
                                    left join {config.RealTimeTableName} data on Device.编码 = data.设备编码
                                    {joinSql}
                                     where  {SqlFunctionHelper.ISNULL("Device.是否删除", "0")}=0  ";
        }

        /// <summary>
        /// 获取设备指标配置
        /// </summary>
        /// <returns></returns>
        public static string Get_IndicatorConfig()
        {
            return $"select Id,设备类型 DeviceType, 业务指标 BusinessIndicator,指标名称 IndicatorName from 配置_设备指标配置表";
        }

        /// <summary>
        /// 获取监控模型配置
        /// </summary>
        /// <param name="cols"></param>
        /// <returns></returns>
        public static string Get_MonitorConfig(string cols)
        {
            // Condition is a reserved word in MySQL, so the alias is backtick-quoted there; other
            // databases get it bare.
            var condition = ConfigHelper.WorkflowDbType == DBType.MySql ? "`Condition`" : "Condition";

            // cols follows SortField directly and so must begin with a comma when used.
            // @deviceTypeArray is bound by the caller as a collection for the IN list.
            return $@"SELECT Id, 生效条件 {condition},设备类型简称 ShortName, 表格指标 TablePoints, 卡片指标 CardPoints,卡片重点指标 CardMainPoints, 列表指标 ListPoints, 单指标tip指标 STipPoints,
                         大tip指标 LTipPoints,设备类型 DeviceType, 设备图例 DeviceImage,配置规则 Type,画板名称 CName,画板设备类型 CPoints, 画板参数 CParam, 详情指标 DPoints, 历史曲线指标 HistoryPoints,
                         卡片模板 T_Card, 排序字段 SortField {cols} FROM 配置_设备监控模型配置表 WHERE 设备类型 in @deviceTypeArray";
        }

        public static string Get_MonitorConfigAll()
        {
            var condition = ConfigHelper.WorkflowDbType == DBType.MySql ? "`Condition`" : "Condition";

            // Unlike Get_MonitorConfig, this takes every row with a device type and no extra
            // columns. It reads 详情模板 instead of 历史曲线指标.
            return $@"SELECT Id, 生效条件 {condition},设备类型简称 ShortName, 表格指标 TablePoints, 卡片指标 CardPoints,卡片重点指标 CardMainPoints, 列表指标 ListPoints, 单指标tip指标 STipPoints,
                         大tip指标 LTipPoints,设备类型 DeviceType, 设备图例 DeviceImage,配置规则 Type,画板名称 CName,画板设备类型 CPoints, 画板参数 CParam, 详情指标 DPoints,
                         卡片模板 T_Card, 详情模板  T_Detail, 排序字段 SortField FROM 配置_设备监控模型配置表 WHERE 设备类型 is not null";
        }

        /// <summary>
        /// 新增或更新监控模型配置
        /// </summary>
        /// <returns></returns>
        public static string Insert_Update_MonitorConf(string matchSql, string matchEqual, string updateSql, string existCols)
        {
            // Upserts one configuration row. matchSql builds the one-row source B, matchEqual
            // pairs A with B, and updateSql is the SET list. existCols is tested by substring: if
            // it contains 详情模板2, @T_Detail goes into 详情模板2 instead of 详情模板; if it contains 数据展示方式,
            // that column and @DataShowType are added. The trailing semicolon is required by SQL
            // Server for MERGE.
            return $@"MERGE INTO 配置_设备监控模型配置表 A 
                        USING (SELECT {matchSql}) B
                        ON ({matchEqual}) 
                        WHEN MATCHED THEN 
                            UPDATE SET {updateSql}
                        WHEN NOT MATCHED THEN 
                            INSERT (设备类型,设备类型简称,设备图例,配置规则,生效条件,卡片指标,卡片重点指标,列表指标, 
                                         表格指标,单指标Tip指标,大Tip指标,详情指标,画板名称,画板设备类型,画板参数,卡片模板 {(existCols.Contains("详情模板2") ? ",详情模板2" : ",详情模板")}
                            ,排序字段 {(existCols.Contains("数据展示方式")?",数据展示方式":"")})
                            VALUES (@DeviceType,@ShortName,@DeviceImage,@Type,@Condition,@CardPoints,@CardMainPoints,
                                          @ListPoints,@TablePoints,@STipPoints,@LTipPoints,@DPoints,@CName,@CPoints,@CParam,@T_Card,@T_Detail,@SortField
                                    {(existCols.Contains("数据展示方式")?",@DataShowType":"")});";
        }

        /// <summary>
        /// 删除监控模型配置
        /// </summary>
        /// <param name="sqlWhere"></param>
        /// <returns></returns>
        public static string Delete_MonitorConf(string sqlWhere)
        {
            // sqlWhere is the whole condition, inserted as given.
            return "delete FROM 配置_设备监控模型配置表 where " + sqlWhere;
        }
        #endregion
        /// <summary>
        /// 设备详情sql
        /// </summary>
        /// <param name="sqlwhere"></param>
        /// <returns></returns>
        public static string Get_MonitorDetail(string sqlwhere)
        {
            // Walks from the type configuration row matching @accountName to stations sharing its
            // ledger table, then to the point entries of each station's address scheme, their
            // sensor type and group. DISTINCT collapses the repeats that arise when many stations
            // share one scheme. Because the PAE filters sit in WHERE, stations without an active,
            // undeleted entry are dropped. sqlwhere must start with " and".
            return $@"SELECT DISTINCT pae.ID,
                                        pae.名称           AS NAME,
                                        sst.Unit,
                                        sst.DecimalPoint AS DecimalBit,
                                        sst.Name         Type,
                                        sst.Format,
                                        sst.Style,
                                        pae.表格显示         IsShow,
                                        pae.偏差           Deviation,
                                        pd.分组名称         GroupName
                        FROM   配置_物联设备类型配置表 A
                               INNER JOIN SCADA_Station B
                                       ON A.台账表名 = b.LedgerTable
                               LEFT JOIN PointAddressEntry pae
                                      ON b.AddrSchemeID = pae.版本ID
                               LEFT JOIN SCADA_SensorType sst
                                      ON pae.传感器类型ID = sst.ID
                               LEFT JOIN 配置_点表分组配置表 pd
                                      ON pd.Id = pae.点位分组ID
                        WHERE  {SqlFunctionHelper.ISNULL("B.是否删除","0")} = 0
                               AND {SqlFunctionHelper.ISNULL("PAE.是否删除","0")} = 0
                               AND PAE.是否激活 = 1
                               AND A.设备类型 = @accountName {sqlwhere} 
                        ORDER  BY PAE.ID; ";
        }

        #region 设备树相关

        /// <summary>
        /// 获取设备树-自定义视角获取子设备信息
        /// </summary>
        /// <param name="psql">自定视角sql语句</param>
        /// <param name="queryWhere">查询条件</param>
        /// <returns></returns>
        public static string Get_DeviceTree(string psql, string queryWhere)
        {
            // psql is wrapped as derived table T, and queryWhere must be a complete condition over
            // T's columns.
            return "select * from (" + psql + ") T where " + queryWhere;
        }

        /// <summary>
        /// 获取子设备信息
        /// </summary>
        /// <param name="tableSql"></param>
        /// <param name="orderstr"></param>
        /// <returns></returns>
        public static string Get_ChildInfo(string tableSql, string orderstr)
        {
            // ShortName and PShortName fall back to the full names when the abbreviations are
            // null. Rows without a 编码 are dropped. tableSql must expose every T column listed.
            return $@"select T.设备类型 DeviceType,T.父设备类型 PDeviceType,T.分组名称 GroupName,T.台账表名 TableName,T.mlevel,T.设备名称 DeviceName,
                   {SqlFunctionHelper.ISNULL("T.设备简称","T.设备名称")} ShortName,T.父设备名称 PDeviceName,{SqlFunctionHelper.ISNULL("T.父设备简称","T.父设备名称")} PShortName,T.编码 as Code,T.父设备编码 FatherCode,T.录入时间 EntryTime,T.设备分类 DeviceGroup,T.StationID,T.PointAddressID 
                    from ( {tableSql}) T 
                    WHERE T.编码 IS NOT NULL 
                    order by {orderstr}";
        }

        /// <summary>
        /// 获取设备详情
        /// </summary>
        /// <param name="selectStr"></param>
        /// <param name="accoutTable"></param>
        /// <param name="realtimeTable"></param>
        /// <param name="joinSql"></param>
        /// <param name="sqlwhere"></param>
        /// <param name="orderStr"></param>
        /// <returns></returns>
        public static string Get_DeviceDetail(string selectStr,string accoutTable,string realtimeTable,string joinSql,string sqlwhere,string orderStr)
        {
            // Staatt is joined only for @UserID, so StaAttID is non-null just for devices this
            // user follows; that is what the attention status fragment tests. 离线时长 is added only
            // when selectStr lacks it, which keeps the column from appearing twice. selectStr must
            // start with a comma.
            return $@"select B.ID staID,B.GUID,B.AddrSchemeID {selectStr},Staatt.ID StaAttID,data.设备编码,data.是否在线,
                                    data.是否报警,MenJin.ID MenJinID,Video.ID VideoID,
                                    采集时间,上线时间,在线时长,离线时间{(selectStr.Contains("离线时长") ? "" : ",离线时长")},报警时长  from  SCADA_Station B 	
                                    left join SCADA_StationAttention Staatt on Staatt.StationID = B.ID and UserID = @UserID
                                    join {accoutTable} Device on B.Code = Device.编码  
                                    left join {realtimeTable} data on Device.编码 = data.设备编码
                                    {joinSql}
                                     left join 设备门禁信息表 MenJin on Device.编码 = MenJin.设备编码 and {SqlFunctionHelper.ISNULL("MenJin.是否删除", "0")} =0
                                     left join 配置_视频信息表 Video on Device.编码 = Video.设备编码 and {SqlFunctionHelper.ISNULL("Video.是否删除", "0")} =0
                                     where  {SqlFunctionHelper.ISNULL("Device.是否删除","0")} =0 {sqlwhere}  order by {orderStr}";
        }

        /// <summary>
        /// 获取设备实时数据
        /// </summary>
        /// <param name="alarmSql"></param>
        /// <param name="whereSql">指标配表查询条件</param>
        /// <param name="whereSql2">指标表查询条件</param>
        /// <returns></returns>
        public static string Get_DeviceRealValue(string alarmSql,string whereSql,string whereSql2)
        {
            // The inner set holds undeleted sensors bound to a point address, with their type,
            // last value and, through alarmSql, an AHis alarm id. whereSql filters sensors and
            // whereSql2 filters point entries. The outer left join keeps sensors whose entry is
            // inactive or deleted, with null PAE columns.
            return $@"select PAE.版本ID,PAE.ID paeID,PAE.名称,t.StationID, t.TypeID,t.DecimalPoint,LastValue,t.Name senName,AlarmID
                                        from (
		                                    select PointAddressID,SensorTypeID,StationID,sen.ID,sen.Name,SenType.ID TypeID,DecimalPoint,LastValue,AHis.ID AlarmID
		                                    from SCADA_Sensor Sen
		                                    left join SCADA_SensorType SenType on Sen.SensorTypeID = SenType.ID
		                                    left join SCADA_SensorRealTime realTime on sen.ID = realTime.SensorID
                                           {alarmSql}
		                                    where PointAddressID != 0 and {SqlFunctionHelper.ISNULL("Sen.是否删除","0")} = 0   {whereSql}				
	                                    )t
                                            left join (						 
		                                    select 版本ID,ID,名称 from PointAddressEntry PAE
		                                    where PAE.是否激活=1 and {SqlFunctionHelper.ISNULL("PAE.是否删除","0")}=0 {whereSql2}
		                                    ) PAE on PAE.ID =t.PointAddressID                                                                              
                                        order by paeID asc ";
        }

        /// <summary>
        /// 获取设备历史数据
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="historyTable"></param>
        /// <param name="wherestr"></param>
        /// <returns></returns>
        public static string Get_DeviceHistory(string columns,string historyTable,string wherestr)
        {
            // Columns, table and condition are all inserted as given.
            return $@"SELECT {columns} FROM {historyTable} WHERE {wherestr}";
        }

        /// <summary>
        /// 获取采集设备树及子设备关注子设备信息
        /// </summary>
        /// <param name="orderStr"></param>
        /// <param name="accoutTable"></param>
        /// <returns></returns>
        public static string Get_ParentChildFocus(string orderStr,string accoutTable)
        {
            // The inner attention join restricts rows to devices @userID follows. orderStr sits in
            // the select list after 编码, so it must begin with a comma.
            return $@"select 编码  {orderStr} , 父设备编码  from {accoutTable} Device 
                                left join SCADA_Station B on Device.编码 = B.CODE
                                join SCADA_StationAttention t4 on B.ID = t4.StationID and t4.userID =@userID
                                where {SqlFunctionHelper.ISNULL("Device.是否删除","0")}=0 and {SqlFunctionHelper.ISNULL("B.是否删除","0")}=0 ";
        }

        /// <summary>
        /// 获取采集设备树及子设备含检索条件的子设备信息
        /// </summary>
        /// <param name="orderStr"></param>
        /// <param name="accoutTable"></param>
        /// <param name="realtimeTable"></param>
        /// <returns></returns>
        public static string Get_ParentChildKeySearch( string orderStr,string accoutTable,string realtimeTable)
        {
            // No attention restriction here. RealTime and B are joined so that conditions the
            // caller appends can refer to them.
            return $@"select 编码  {orderStr}, 父设备编码  from {accoutTable} Device 
                             left join {realtimeTable} RealTime on Device.编码 = RealTime.设备编码 
                             left join SCADA_Station B on Device.编码 = B.CODE
                             where {SqlFunctionHelper.ISNULL("Device.是否删除","0")}=0 ";
        }

        /// <summary>
        /// 获取设备及其父设备信息
        /// </summary>
        /// <param name="pfield"></param>
        /// <returns></returns>
        public static string Get_ParentInfo(string pfield,string accoutTable,string psql)
        {
            // SQL Server takes the first row with top(1). MySql has no TOP, so it is replaced by a
            // trailing limit 1.
            var topn = "top(1)";
            var limit = "";
            if (ConfigHelper.WorkflowDbType == DBType.MySql)
            {
                topn = "";
                limit = "limit 1";
            }
            // When @Code matches several rows, the order by 父设备编码, 编码 decides which one is kept.
            // pfield and psql are inserted as given.
            return $@"select {topn} Device.编码,Device.父设备编码,Device.设备名称,Device.设备简称 {pfield}  
                     from  {accoutTable} Device left join SCADA_Station B  on B.Code = Device.编码  
                     {psql}
                     where {SqlFunctionHelper.ISNULL("Device.是否删除","0")}=0 and B.Code = @Code
                     order by 父设备编码,编码  {limit}";
        }

        #endregion

        /// <summary>
        /// 获取传感器ID
        /// </summary>
        /// <returns></returns>
        public static string Get_ScadaSensorId()
        {
            // @stations and @sensorStr are bound as collections. Only undeleted sensors of the
            // listed station codes match.
            return $@"select ID from SCADA_Sensor where stationID in (select ID from SCADA_Station where Code in @stations) 
                                           and Name in @sensorStr and {SqlFunctionHelper.ISNULL("是否删除","0")}=0";
        }

        public static string Get_DeviceIndicator(string pointVersions)
        {
            // The device type is inlined after quote escaping, while stations and point names are
            // bound parameters. Deleted stations, schemes and entries are excluded.
            return $@"SELECT ST.DecimalPoint,PAE.名称 PointAddressName,ST.Unit,B.CODE,B.Name FROM 配置_物联设备类型配置表 A 
                                 join SCADA_Station B on A.台账表名 = B.LedgerTable 
                                 left join PointAddress PA on B.AddrSchemeID = PA.ID 
                                 left join PointAddressEntry PAE on PA.ID = PAE.版本ID
                                 left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                                 where {SqlFunctionHelper.ISNULL("B.是否删除","0")}=0 and {SqlFunctionHelper.ISNULL("PA.FIsDelete","0")}=0 
                                    and {SqlFunctionHelper.ISNULL("PAE.是否删除","0")}=0 
                                 and A.设备类型 = '{EscapeSql(pointVersions)}' and B.CODE in @stations and PAE.名称 in @sensorStr";
        }

        public static string Get_DeviceGroup()
        {
            // The inner station join drops groups without relation rows and relations whose
            // station is missing or deleted. where 1=1 lets callers append " and" filters.
            return $@"select g.机构ID GroupId, g.编码 Code,g.级别 Level,g.类型 Type,g.描述 Description,g.备注 Remark,g.名称 Name,
                                    rate.设备编码 DeviceCode, sta.LedgerTable, c.设备类型 DeviceType from FLOW_GROUPS g
                                    left join  配置_设备分组关系表 rate on rate.机构ID = g.机构ID
                                    join SCADA_Station sta on sta.CODE = rate.设备编码 and {SqlFunctionHelper.ISNULL("sta.是否删除", "0")}=0  
                                    left join 配置_物联设备类型配置表 c on c.ID = sta.LedgerID
                                    where 1=1  ";
        }

        /// <summary>
        /// 设备监控查询where拼接
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceQueryWhere( List<QueryWhereParam> queryWhereParams)
        {
            //组装查询条件
            var builder = new StringBuilder();
            // A null or empty list yields an empty string.
            if (queryWhereParams == null || !queryWhereParams.Any())
            {
                return builder.ToString();
            }

            foreach (var param in queryWhereParams)
            {
                //检索，id校验
                if (string.IsNullOrWhiteSpace(param.Column)||string.IsNullOrWhiteSpace(param.MatchingRule)||string.IsNullOrWhiteSpace(param.ColumnValue))
                {
                    continue;
                }
                // The column is inserted unquoted, so only letters, digits, underscore, dot,
                // brackets and backticks are accepted; anything else skips the entry.
                if (!IsColumnName(param.Column.Trim()))
                {
                    continue;
                }

                //匹配规则：模糊匹配,等于,包括
                var matchingRule = param.MatchingRule.Trim();
                // Example: column "t1.名称", value "A'B" gives " and t1.名称 = 'A''B'".
                if (matchingRule == "等于")
                {
                    builder.Append(" and " + param.Column.Trim() + " = " + "'" + EscapeSql(param.ColumnValue.Trim()) + "'");
                    continue;
                }
                else if (matchingRule == "包括")
                {
                    var andStrBuilder = new StringBuilder();

                    // Splits on commas. Items are trimmed unless IsString is set, so "a, b" gives
                    // in ('a','b'), or in ('a',' b') with IsString.
                    if (param.ColumnValue.Contains(","))
                    {
                        andStrBuilder.Append(string.Join(",", param.ColumnValue.Split(',').Select(a => string.Format("'{0}'", param.IsString ? EscapeSql(a) : EscapeSql(a.Trim())))));
                    }
                    else
                    {
                        andStrBuilder.Append("'" + EscapeSql(param.ColumnValue.Trim()) + "'");
                    }

                    builder.Append(" and " + param.Column.Trim() + " in (" + andStrBuilder.ToString() + ")");
                    continue;
                }
                else if (matchingRule == "模糊匹配")
                {
                    var orStrBuilder = new StringBuilder();

                    if (param.ColumnValue.Contains(","))
                    {
                        // Each comma piece becomes its own LIKE joined with and, so every piece
                        // must occur. Example: "泵,站" gives " and col like '%泵%' and col like
                        // '%站%'". Only the whole value is trimmed, not the pieces.
                        var columnValues = param.ColumnValue.Trim().Split(',');
                        for (var i = 0; i < columnValues.Length; i++)
                        {
                            var columnValue = columnValues[i];
                            orStrBuilder.Append(" and " + param.Column.Trim() + " like '%" + EscapeSql(columnValue) + "%'");
                        }
                    }
                    else
                    {
                        orStrBuilder.Append(" and " + param.Column.Trim() + " like " + "'%" + EscapeSql(param.ColumnValue.Trim()) + "%'");
                    }
                    builder.Append(orStrBuilder.ToString());
                }
            }
            // Rules other than the three above append nothing.
            return builder.ToString();
        }

        public static string GetErrorCorrectionSql(string code, string operaType, string indicatorName, string startTime, string endTime)
        {
            //拼接查询条件
            var sql = new StringBuilder();
            // where 1=1 lets each optional filter start with " and".
            sql.Append(@" select 操作类型  OperationType,设备编码 Code,指标名称 IndicatorName,操作人 Operator,录入时间 Date,修改前值 BeforeValue,修改后值 AfterValue,采集时间 HappenTime,操作说明 OperationRemark from 数据_纠错操作记录表 where 1=1  ");
            if (!string.IsNullOrEmpty(code))
            {
                sql.Append(" and 设备编码 = '" + EscapeSql(code) + "'");
            }
            if (!string.IsNullOrEmpty(indicatorName))
            {
                sql.Append(" and 指标名称 = '" + EscapeSql(indicatorName) + "'");
            }
            if (!string.IsNullOrEmpty(operaType))
            {
                sql.Append(" and 操作类型 = '" + EscapeSql(operaType) + "'");
            }
            //时间区间查询，采集时间介于开始时间和结束时间之间或者录入时间介于开始时间和结束时间之间
            if (!string.IsNullOrEmpty(endTime))
            {
                // The range is added only when endTime is set. A row matches when its collection
                // time or its entry time falls inclusively between the two bounds.
                sql.Append(" and (采集时间 between '" + EscapeSql(startTime) + "' and '" + EscapeSql(endTime) + "'  or 录入时间 between '" + EscapeSql(startTime) + "' and '" + EscapeSql(endTime) + "' )");
            }
            return sql.ToString();
        }

        /// <summary>
        /// Makes one update or insert per row, keyed by collection time and device code; SensorName
        /// is used as the column name unescaped. The type comparison is case-sensitive, and any
        /// other type adds no SQL but still records the change. Each record takes LastPV as before
        /// and PV as after, with OperationRemark and Date left unset. Item1 can therefore hold
        /// fewer statements than Item2 holds records.
        /// </summary>
        public static Tuple<List<string>, List<ErrorCorrectionRecord>> EditHisData(List<DeviceAttribute> Data, string type, string HistoryTableName, string deviceCode, string Operator)
        {
            var sql = new List<string>();
            var errorCorrectRecords = new List<ErrorCorrectionRecord>(); 
            foreach (var row in Data)
            {
                //入库的sql数据
                if (type.Equals("update"))
                {
                    sql.Add($@"update {HistoryTableName} set {row.SensorName} = '{EscapeSql(row.PV)}'
                        where 采集时间 = '{EscapeSql(row.PT)}' and 设备编码 = '{EscapeSql(deviceCode)}'");
                }
                else if (type.Equals("insert"))
                {
                    sql.Add($@"insert into {HistoryTableName}(设备编码,采集时间,{row.SensorName}) 
                        values('{EscapeSql(deviceCode)}','{EscapeSql(row.PT)}','{EscapeSql(row.PV)}')");
                }
                errorCorrectRecords.Add(new ErrorCorrectionRecord
                {
                    Code = deviceCode,
                    IndicatorName = row.SensorName,
                    OperationType = OperationType.修改历史数据.ToString(),
                    Operator = Operator,
                    BeforeValue = row.LastPV,
                    AfterValue = row.PV,
                    HappenTime = row.PT,
                });
            }

            return new Tuple<List<string>, List<ErrorCorrectionRecord>>(sql, errorCorrectRecords);

        }

        public static string GetUserName(string userID)
        {
            return "select 名称 from FLOW_USERS where 用户ID = '" + EscapeSql(userID) + "'";
        }

        public static List<string> InsertErrorCorrectSql( List<ErrorCorrectionRecord> records)
        {
            var sql = new List<string>();
            foreach(var model in records)
            {
                // The insert has no column list, so the values must follow the table's column
                // order. A null field becomes '' here, not NULL, because EscapeSql returns null
                // and interpolation prints nothing.
                sql.Add($@" insert 数据_纠错操作记录表 values('{EscapeSql(model.Code)}','{EscapeSql(model.IndicatorName)}','{EscapeSql(model.OperationType)}','{EscapeSql(model.OperationRemark)}',
                        '{EscapeSql(model.Operator)}','{EscapeSql(model.BeforeValue)}','{EscapeSql(model.AfterValue)}','{EscapeSql(model.HappenTime)}','{EscapeSql(model.Date)}')");
            }
            return sql;
        }
        /// <summary>
        /// 获取统计时间前后最近的统计时间和统计值
        /// </summary>
        /// <param name="cycle"></param>
        /// <param name="statisticTableName"></param>
        /// <param name="indicatorName"></param>
        /// <param name="deviceCode"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        public static Tuple<string, string, string> GetDateSectionSql(string cycle, string statisticTableName, string indicatorName, string deviceCode, string dateFrom, string dateTo, string statType)
        {
            var befDateSql = "";
            var middleDateSql = "";
            var afterDateSql = "";
            // Every value is escaped before concatenation except statisticTableName, which is used
            // as given.
            indicatorName = EscapeSql(indicatorName);
            deviceCode = EscapeSql(deviceCode);
            dateFrom = EscapeSql(dateFrom);
            dateTo = EscapeSql(dateTo);
            statType = EscapeSql(statType);
            // Returns three queries: the latest row at or before dateFrom, all rows strictly
            // between the bounds, and the earliest row at or after dateTo. Ties are broken by
            // 统计值发生时间. TOP and with(nolock) are SQL Server syntax.
            switch (cycle)
            {
                case "日":
                    befDateSql = "select Top(1) ID,统计时间,统计类型,统计值 from " + statisticTableName + " with(nolock) where 设备编码='" + deviceCode + "' and 统计类型 = '" + statType + "'  and 指标名称='" + indicatorName + "' and 统计周期='日' and CONVERT(datetime,统计时间,120)<=CONVERT(datetime,'" + dateFrom + "',120) order by 统计时间 desc,统计值发生时间 desc";
                    middleDateSql = "select ID,统计时间,统计类型,统计值 from " + statisticTableName + " with(nolock) where 设备编码='" + deviceCode + "' and 统计类型 = '" + statType + "'  and 指标名称='" + indicatorName + "' and 统计周期='日' and CONVERT(datetime,统计时间,120)>'" + dateFrom + "' and  CONVERT(datetime,统计时间,120)<'" + dateTo + "' order by 统计时间,统计值发生时间";
                    afterDateSql = "select Top(1) ID,统计时间,统计类型,统计值 from " + statisticTableName + " with(nolock) where 设备编码='" + deviceCode + "'  and 统计类型 = '" + statType + "'  and 指标名称='" + indicatorName + "' and 统计周期='日' and CONVERT(datetime,统计时间,120)>=CONVERT(datetime,'" + dateTo + "',120) order by 统计时间,统计值发生时间";
                break;
                case "小时":
                    // Hourly 统计时间 holds no minutes, so ":00:00" is appended to form a full
                    // style-120 datetime; "yyyy-MM-dd HH" becomes "yyyy-MM-dd HH:00:00".
                    befDateSql = "select Top(1) ID,统计时间,统计类型,统计值 from " + statisticTableName + " with(nolock) where 设备编码='" + deviceCode + "'  and 统计类型 = '" + statType + "'  and 指标名称='" + indicatorName + "' and 统计周期='小时' and CONVERT(datetime,统计时间+':00:00',120)<=CONVERT(datetime,'" + dateFrom + "',120) order by 统计时间 desc,统计值发生时间 desc";
                    middleDateSql = "select ID,统计时间,统计类型,统计值 from " + statisticTableName + " with(nolock) where 设备编码='" + deviceCode + "'  and 统计类型 = '" + statType + "'  and 指标名称='" + indicatorName + "' and 统计周期='小时' and CONVERT(datetime,统计时间+':00:00',120)>'" + dateFrom + "' and  CONVERT(datetime,统计时间+':00:00',120)<'" + dateTo + "' order by 统计时间,统计值发生时间";
                    afterDateSql = "select Top(1) ID,统计时间,统计类型,统计值 from " + statisticTableName + " with(nolock) where 设备编码='" + deviceCode + "'  and 统计类型 = '" + statType + "'  and 指标名称='" + indicatorName + "' and 统计周期='小时' and CONVERT(datetime,统计时间+':00:00',120)>=CONVERT(datetime,'" + dateTo + "',120) order by 统计时间,统计值发生时间";
                break;
                default:
                    // Any cycle other than 日 or 小时 throws.
                    throw new Exception("仅支持统计周期为'小时'或'日'!");
            }
            return new Tuple<string, string, string>(befDateSql, middleDateSql, afterDateSql);
        }

        /// <summary>
        /// 转义sql字符串中的单引号
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Null stays null; otherwise each quote is doubled, so "a'b" becomes "a''b".
            return value?.ToString()?.Replace("'", "''");
        }

        /// <summary>
        /// 判断是否为列名（可带表别名及括号）
        /// </summary>
        private static bool IsColumnName(string column)
        {
            // char.IsLetterOrDigit accepts Unicode letters, so Chinese column names pass. Spaces,
            // quotes and parentheses fail.
            return column.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '[' || c == ']' || c == '`');
        }
        
    }
}
