/*
 * Builds SQL for sensor statistics, trigger-period reports, point lists and history sampling,
 * mostly in SQL Server syntax such as ISNULL, DATEDIFF, bracketed names and master..spt_values.
 * Table names come from the device-type config, and caller-supplied WHERE fragments are inserted
 * unchanged. Values embedded as literals are escaped by doubling single quotes, and column names
 * taken from input go through QuoteName. Other values stay as named parameters for the caller to
 * bind. Only Get_PointAddress switches dialect, using group_concat when the workflow database is
 * MySQL.
 */
using System;
using System.Linq;
using Panda.ConfCenter;
using System.Text;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public class SensorSql
    {
        /// <summary>
        /// 查询统计分析结果
        /// </summary>
        /// <returns></returns>
        public static string Get_SensorStatiscs(string accoutnTable, string hisDataTable, string sensorName,
            string strWhere, string dateWhere, string str, string codeStr)
        {
            // With a sensor name, trigger periods are combined with synthetic per-device rows read
            // from the history table. Without one, only trigger-table periods are returned.
            if (!string.IsNullOrEmpty(sensorName))
            {
                // The sensor name is used both as a bracket-quoted column and as a quoted text
                // label, so it is escaped separately for each use.
                string sensorColumn = QuoteName(sensorName);
                string sensorLabel = sensorName.Replace("'", "''");
                // hisData holds one row per distinct device, code and value among history rows
                // matching dateWhere, and each row spans the whole @dateFrom..@dateTo range. The
                // second branch keeps only devices with exactly one such row, meaning their value
                // never changed. For example, a device reading 3 throughout gets one full-range
                // row, while one reading 3 and then 5 gets none from this branch.
                return $@"with hisData as
                    (
                    SELECT distinct ISNULL(d.设备简称,d.设备名称) 设备名称,d.编码,0 触发器配置ID,'{sensorLabel}' 指标名称,b.{sensorColumn} as 实时值,@dateFrom as 开始时间,@dateTo as 结束时间,DATEDIFF(SECOND,@dateFrom,@dateTo) 持续时长,b.{sensorColumn} 起始状态 
					    FROM {accoutnTable} d JOIN {hisDataTable} b ON d.编码 = b.设备编码 {dateWhere} AND b.{sensorColumn} IS NOT NULL
                    )
                
                SELECT 设备名称 as DeviceName,编码 as DeviceCode,
				开始时间 as DateFrom,结束时间 as DateTo,指标名称 as SensorName,
				实时值 as Value,持续时长 as Time,起始状态 as Status  FROM (
                SELECT ISNULL(d.设备简称,d.设备名称) 设备名称,d.编码,b.触发器配置ID,b.指标名称,b.实时值,b.开始时间,b.结束时间,b.持续时长,b.起始状态 
                FROM {accoutnTable} d
                JOIN 数据_触发_数据表 b ON d.编码 = b.设备编码 AND b.持续时长 <> 0 {strWhere}
                WHERE 1 = 1 {str} AND 结束时间 > 开始时间
                UNION ALL
				SELECT 设备名称,T1.编码,触发器配置ID,指标名称,实时值,开始时间, 结束时间,持续时长,起始状态 FROM hisData T1
				JOIN
				(SELECT 编码,COUNT(0) 次数 FROM hisData GROUP BY 编码 )T2 ON T1.编码 = T2.编码 WHERE 次数=1) t WHERE 1 = 1 {codeStr} 
                ORDER BY t.编码,t.触发器配置ID,t.开始时间 asc";
            }

            // Trigger records are kept only when their duration is non-zero and their end is after
            // their start. strWhere and str must begin with a connector, and codeStr filters the
            // outer result.
            return $@"
                SELECT 设备名称 as DeviceName,编码 as DeviceCode,
				开始时间 as DateFrom,结束时间 as DateTo,指标名称 as SensorName,
				实时值 as Value,持续时长 as Time,起始状态 as Status  FROM (
                SELECT ISNULL(d.设备简称,d.设备名称) 设备名称,d.编码,b.触发器配置ID,b.指标名称,b.实时值,b.开始时间,b.结束时间,b.持续时长,b.起始状态 
                FROM {accoutnTable} d
                JOIN 数据_触发_数据表 b ON d.编码 = b.设备编码 AND b.持续时长 <> 0 {strWhere}
                WHERE 1 = 1 {str} AND 结束时间 > 开始时间
                ) t WHERE 1 = 1 {codeStr} 
                ORDER BY t.编码,t.触发器配置ID,t.开始时间 asc";
        }

        /// <summary>
        /// 查询统计聚合计算
        /// </summary>
        /// <returns></returns>
        public static string GetIndexStatComputer(IotDeviceTypeConfig config, string deviceCodes, string whereSql, string computeType)
        {
            // computeType is spliced in as an aggregate function name such as MAX or SUM. A NULL
            // aggregate over no rows becomes 0, and both date bounds are inclusive.
            string querySql = $@"SELECT CASE WHEN {computeType}(统计值) IS NULL THEN 0 ELSE {computeType}(统计值) END AS 统计值 
                            FROM {config.StatisticTableName} 
                            WHERE 统计周期 = @dateType AND 统计时间 >= @startTime AND 统计时间 <= @endTime AND 统计类型 = @staticType AND 指标名称 = @indexName {whereSql}";

            // A blank deviceCodes drops the device filter, so the aggregate spans every device in
            // the table. Otherwise the caller must bind @deviceCodes as a collection, because the
            // string is only tested here.
            if (!string.IsNullOrWhiteSpace(deviceCodes))
            {
                querySql += " AND 设备编码 IN @deviceCodes ";
            }
            return querySql;
        }

        /// <summary>
        /// 统计聚合 出现时间和值 
        /// </summary>
        /// <returns></returns>
        public static string GetIndexStatComputeTime(IotDeviceTypeConfig config, string deviceCodes, string whereSql)
        {
            // Uses the same filter as GetIndexStatComputer but returns every matching value with
            // its occurrence time instead of one aggregate.
            string querySql = $@"SELECT 统计值 AS value,统计值发生时间 AS HappenTime
                            FROM {config.StatisticTableName} 
                            WHERE 统计周期 = @dateType AND 统计时间 >= @startTime AND 统计时间 <= @endTime AND 统计类型 = @staticType AND 指标名称 = @indexName {whereSql}";
            if (!string.IsNullOrWhiteSpace(deviceCodes))
            {
                querySql += " AND 设备编码 IN @deviceCodes";
            }
            return querySql;
        }

        /// <summary>
        /// 查询监测点统计数据
        /// </summary>
        /// <returns></returns>
        public static string Get_SensorList(IotDeviceTypeConfig config, Q_DeviceReport query, string statWhere, string dateSql, string codePageSql, string type, string name)
        {
            // An empty name drops the indicator filter from both the point join and the statistics
            // join, so every point of the device type is listed.
            string keyName = string.IsNullOrEmpty(name) ? "" : $" and  指标名称 = '{name.Replace("'", "''")}' ";
            string nameJoin = string.IsNullOrEmpty(name) ? "" : $" and  名称  = '{name.Replace("'", "''")}' ";
            string safeType = type?.Replace("'", "''");
            string accountName = query.AccountName?.Replace("'", "''");

            // Every date from dateSql is crossed with every account whose code is in codePageSql,
            // so each device gets a row per date even without statistics. Through the left joins,
            // those rows keep null statistic columns. Statistics match on code, date and indicator
            // name, and deleted stations are excluded.
            return $@" select 日期,类型,设备名称,设备简称,编码,名称,阀值上限,阀值下限,Unit,DecimalPoint,指标名称,统计类型,统计时间,统计值发生时间,统计值 from (  
                      select 日期,'{safeType}' 类型,设备名称,设备简称,编码 from ({dateSql})t1,{config.AccountTableName} 
                      where 编码 in ({codePageSql}))T 
                      left join (select Code,名称,阀值上限,阀值下限,Unit,DecimalPoint from 配置_物联设备类型配置表 A join
                      SCADA_Station B on A.台账表名 = B.LedgerTable
                      join PointAddress C on B.AddrSchemeID = C.ID
                      join PointAddressEntry D on C.ID = D.版本ID
                      left join SCADA_SensorType ST on ST.ID = D.传感器类型ID  
                      where {SqlFunctionHelper.ISNULL("B.是否删除","0")} =0  and 设备类型='{accountName}'  {nameJoin}
                      ) F on T.编码=F.Code  
                      left join (select 设备编码,指标名称,统计类型,统计时间,统计值发生时间,统计值 from {config.StatisticTableName} 
                            where 1=1 {statWhere} {keyName} and 统计类型 = '{safeType}'
                      ) E on T.编码 = E.设备编码 and T.日期 = E.统计时间 AND F.名称=E.指标名称";
        }

        /// <summary>
        /// 查询点位地址表
        /// </summary>
        /// <returns></returns>
        public static string Get_PointAddress(string whereStr)
        {
            // Point entry IDs sharing a name are concatenated with FOR XML PATH, and STUFF removes
            // the leading comma, so IDs 4, 7 and 9 become "4,7,9".
            var querySql = "IDs=stuff((select ','+ CONVERT(VARCHAR(20), ID) from PointAddressEntry t where 名称 = PointAddressEntry.名称 for xml path('')), 1, 1, '') ";
            if (ConfigHelper.WorkflowDbType == DBType.MySql)
            {
                querySql = "group_concat(ID) IDs";
            }
            return $@"select 名称 name,{querySql}  from PointAddressEntry
                WHERE 是否写入 = 1 AND 名称 IS NOT NULL  
                GROUP BY 名称";
        }

        /// <summary>
        /// 统计历史分析
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static string Get_SensorHis(IotDeviceTypeConfig config, Q_DeviceHis query, string dateType)
        {
            StringBuilder his = new StringBuilder();
            int cutCount = 0;
            string dataSql = "", sql = "";
            string deviceCode = query.DeviceCode?.Replace("'", "''");
            // Each requested name is bracket-quoted and the names are comma-joined. NameTypeList
            // must not be empty, since columns is spliced between commas in the select lists.
            string columns = string.Join(',', query.NameTypeList.Select(QuoteName));
            // dateType picks both the calendar generator and cutCount. Style 120 renders
            // "yyyy-mm-dd hh:mi:ss", and SUBSTRING from position 0 returns cutCount-1 characters.
            // So 14 keeps "yyyy-mm-dd hh", 11 keeps the date and 8 keeps "yyyy-mm", matching the
            // 日期 labels. Any other dateType leaves cutCount 0 and dataSql empty.
            switch (dateType)
            {
                case "day":
                    cutCount = 14;
                    // spt_values rows of type P supply the step numbers from @DateFrom, so a day
                    // report lists every hour label up to @DateTo, including hours with no data.
                    dataSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@DateFrom),120),1,13) AS 日期    
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR, number, @DateFrom) <= @DateTo";
                    break;
                case "month":
                    cutCount = 11;
                    dataSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@DateFrom),120),1,10) AS 日期           
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@DateFrom) <= @DateTo";
                    break;
                case "year":
                    cutCount = 8;
                    dataSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@DateFrom),120),1,7) AS 日期        
                              FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@DateFrom) <= @DateTo";
                    break;
            }
            // For each period, the first query ranks rows newest first and the second oldest
            // first, and each keeps num=1. Every period therefore yields its last and first
            // sample, and UNION merges them when they are the same row.
            sql = $@"  select 采集时间,设备编码,{columns},统计时间 from
                         ( SELECT ROW_NUMBER() OVER (PARTITION BY substring(Convert(varchar(100),采集时间,120),0,{cutCount}) ORDER BY 采集时间 desc) AS num,采集时间,设备编码
                         ,{columns},substring(Convert(varchar(100),采集时间,120),0,{cutCount}) 统计时间
                        FROM {config.HistoryTableName}
                         where 设备编码 = '{deviceCode}'  and 采集时间 >=@DateFrom and 采集时间 <=@DateTo  
                         union
                         SELECT ROW_NUMBER() OVER (PARTITION BY substring(Convert(varchar(100),采集时间,120),0,{cutCount}) ORDER BY 采集时间 asc) AS num,采集时间,设备编码
                         ,{columns},substring(Convert(varchar(100),采集时间,120),0,{cutCount}) 统计时间
                        FROM {config.HistoryTableName}
                         where 设备编码  = '{deviceCode}'  and 采集时间 >=@DateFrom and 采集时间 <= @DateTo  
                        )a
                        where a.num=1  
                         ";

            // Calendar rows are left-joined to the samples on the period label, so a period
            // without samples still appears, with null values and the requested code filled in.
            his.Append($@"
                    select 采集时间, '{deviceCode}' 设备编码,{columns},日期 统计时间 from ({dataSql})statTime
                    left join 
                         ({sql})b
						on statTime.日期 = b.统计时间
						order by 设备编码,统计时间,{columns}
            ");

            return his.ToString();
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]" and
        /// is read as one identifier.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
