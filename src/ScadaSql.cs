/*
 * Returns SQL text for SCADA station and sensor-history queries, and each method only builds a
 * string. The caller must bind the named parameters each query uses, such as @deviceCode,
 * @sensorIds, @startTime, @endTime, @position1, @position2, @DeviceType and @DeviceCode. The "in
 * @sensorIds" form needs a client that expands a collection into a list. Get_IotSetting and
 * Get_DeviceControl splice caller-supplied SQL fragments into the text unchanged, so those
 * fragments must already be valid SQL in the position they land.
 */
using System.Linq;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public class ScadaSql
    {
        /// <summary>
        /// 获取指定设备的父节点编号
        /// @deviceCode 指定的节点编号
        /// </summary>
        /// <returns></returns>
        public static string Get_ParentCode()
        {
            // The subquery returns the pid of every station with the given code, and the outer
            // query maps those ids back to codes. Duplicate codes can therefore yield several
            // parent codes, and a station with no matching parent yields no row.
            return "select Code from scada_station where id in (select pid from scada_station where CODE= @deviceCode)";
        }

        /// <summary>
        /// 查询 SCADA_SensorHistory 大数据 按条件查询
        /// </summary>
        /// <returns></returns>
        public static string Get_SensorHistory()
        {
            // The start bound is inclusive and the end bound exclusive. DISTINCT drops exact
            // duplicate rows, and arrivalTime is always an empty-string column.
            return @"select distinct SensorID,PV,PT , '' as arrivalTime 
                        from SCADA_SensorHistory  where SensorID in @sensorIds and pt>=@startTime and PT < @endTime";
        }

        /// <summary>
        /// 查询 中位数 sql
        /// </summary>
        /// <returns></returns>
        public static string Get_midSQL()
        {
            // Rows are numbered 1..n in ascending PV order across all matching sensors, and the
            // caller passes the middle position or positions. For example, n=5 gives 3 and 3,
            // returning one row, while n=6 gives 3 and 4, returning two rows in row order.
            return @"SELECT PV FROM (				
                    select distinct PV, ROW_NUMBER() OVER(ORDER BY PV) AS Row_Index from SCADA_SensorHistory  where SensorID in @sensorIds and pt>=@startTime and PT < @endTime
                    ) t WHERE Row_Index in (@position1, @position2) order by Row_Index";
        }

        /// <summary>
        /// 查询 指定分钟内的NHour采样值记录或者统计记录
        /// </summary>
        /// <returns></returns>
        public static string Get_timeSQL(int delta)
        {
            // Rows are bucketed per sensor by the day, hour and minute format of PT, plus the
            // helper's DATE_DIFF expression divided by delta. Each bucket yields max, min and
            // average PV. The reported PT is the bucket's earliest PT moved forward by delta/2
            // seconds, using C# integer division, so delta 61 adds 30. delta must not be zero
            // because it becomes a SQL divisor.
            return $@"select SensorID,MAX(PV) MaxPV,MIN(PV) MinPV, AVG(PV) PV,  '' as arrivalTime ,
                             {SqlFunctionHelper.DATE_ADD("MIN(PT)", delta / 2, TimeType.Second) }  PT  from SCADA_SensorHistory  
                        where SensorID in @sensorIds and pt>=@startTime and PT < @endTime 
                        group by {SqlFunctionHelper.DATE_DIFF(SqlFunctionHelper.DATE_FORMAT("PT", TimeFormatType.Second), "PT", TimeType.Second) }/{delta}, 
                            {SqlFunctionHelper.DATE_FORMAT("PT", TimeFormatType.Minute) }, {SqlFunctionHelper.DATE_FORMAT("PT", TimeFormatType.Hour) }, {SqlFunctionHelper.DATE_FORMAT("PT", TimeFormatType.Day) } , SensorID
                        order by PT";
        }

        /// <summary>
        /// 根据设备名称/设备类型查询设备的监测点
        /// </summary>
        /// <returns></returns>
        public static string Get_SensorHistoryList()
        {
            // Matches stations by device type in the ledger-type config table and by station code,
            // then returns each sensor's type name and decimal places. Several sensors of one type
            // give repeated rows.
            return @"SELECT t.Name,t.DecimalPoint FROM 配置_物联设备类型配置表 pz
                     INNER JOIN SCADA_Station s ON pz.ID = s.LedgerID
                     INNER JOIN SCADA_Sensor sensor ON sensor.StationID = s.ID
                     INNER JOIN SCADA_SensorType t ON t.ID = sensor.SensorTypeID
                     WHERE pz.设备类型 = @DeviceType AND s.CODE = @DeviceCode  ";
        }

        /// <summary>
        /// 物联驱动配置项查询 考虑父设备采集和独立设备采集 左边A左边的是确定的传入参数 B是待查询的父类表 这里涉及的字段和以前基本上一样
        /// </summary>
        /// <param name="aSqlWhere"></param>
        /// <param name="bSqlWhere"></param>
        /// <returns></returns>
        public static string Get_IotSetting(string aSqlWhere, string bSqlWhere)
        {
            // The first branch selects stations matching aSqlWhere with their own PID. The second
            // joins each station to its parent b so that bSqlWhere can filter on parent columns,
            // and it reports b.ID as PID. UNION ALL keeps a station twice when both branches match
            // it. Both fragments follow "where 1 = 1", so they must start with AND or be empty.
            string querySql = "select a.CODE,a.Name,c.设备类型,d.FName,d.FVersion,a.PID,a.ID from SCADA_Station a\n" +
                "left join 配置_物联设备类型配置表 c on a.LedgerID = c.ID\n" +
                "left join PointAddress d on d.ID = a.AddrSchemeID\n" +
                "where 1 = 1 " + aSqlWhere + " \n" +
                @"union all
                select a.CODE,a.Name,c.设备类型,d.FName,d.FVersion,b.ID PID,a.ID from SCADA_Station a
                left join SCADA_Station b on a.PID = b.ID
                left join 配置_物联设备类型配置表 c on a.LedgerID = c.ID
                left join PointAddress d on d.ID = a.AddrSchemeID
                where 1 = 1 " + bSqlWhere + " \n";
            return querySql;
        }

        /// <summary>
        /// 查询设备下发控制
        /// </summary>
        /// <param name="mainSql"></param>
        /// <param name="childSql"></param>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        public static string Get_DeviceControl(string mainSql, string childSql, string whereSql)
        {
            // mainSql becomes a derived table filtered by childSql, which directly follows WHERE
            // and so must be a complete condition. whereSql follows "res.设备名称 is not null" and
            // must start with a connector. Stations, sensors and point entries join only when not
            // flagged deleted, and point entries only when writable. Accounts without writable
            // points therefore still appear, with null point columns.
            var realSql = @"select * from (
                        select 
	                        sta.Name, sta.ShortName, sta.坐标位置, sta.CODE, 
	                        account.设备名称, account.编码, account.父设备编码,
	                        sen.PointAddressID, sen.Name SenName,
	                        point.数据源地址, point.是否写入 
	                        from 
	                        (
	                          select * from ( " + mainSql + @") k where  " + childSql + @" 
	                        ) account 
	                        left join  (select * from SCADA_Station where 是否删除 is null or 是否删除 != 1 ) sta on sta.CODE = account.编码
                            left join (select * from SCADA_Sensor where 是否删除 is null or 是否删除 != 1) sen on sen.StationID = sta.ID 
	                        left join (select * from PointAddressEntry where (是否删除 is null or 是否删除 != 1) and 是否写入 = 1 ) point on point.ID = sen.PointAddressID
	                    ) res where (res.设备名称 is not null " + whereSql + @")  ORDER BY 编码 asc";
            return realSql;
        }
    }
}
