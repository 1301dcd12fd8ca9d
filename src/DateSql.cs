/*
 * Builds SQL text for device reports over a date range, using T-SQL when the configured workflow
 * database is SQL Server and MySQL syntax otherwise. Each public method returns a two-item list.
 * The first item is a query yielding one row per time bucket in a column 日期. The second is a
 * fragment starting with " and " that filters rows by 统计周期 and by a 统计时间 range cut to the same
 * text length as the labels. Callers must bind @DateFrom and @DateTo, plus @PartFrom and @PartTo
 * when both are given.
 */
using Panda.ConfCenter;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class DateSql
    {
        /// <summary>
        /// Picks a bucket one step finer than the requested span: "year" reports by month
        /// (统计周期='月'), "day" by hour, and any other value, such as week or month, by day. The match
        /// is exact and case-sensitive, so "Year" falls to the daily default.
        /// </summary>
        public static List<string> Get_DateTypeSql(Q_DeviceReport query)
        {
            var dateCondition = "";
            var dateSql = "";
            // Any value other than SqlServer takes the MySQL branch, not only MySQL itself.
            if (ConfigHelper.WorkflowDbType == DBType.SqlServer)
            {
                switch (query.DateType)
                {
                    case "year":
                        dateCondition += @" and 统计周期='月' and 统计时间 >= SUBSTRING(@DateFrom,1,7) and 统计时间 <= SUBSTRING(@DateTo,1,7)";
                        // master..spt_values rows with TYPE 'P' carry number 0 to 2047, so the
                        // series holds at most 2048 buckets, and style 120 cut to 7 characters
                        // leaves yyyy-mm. Each step is compared as a full datetime with @DateTo,
                        // so starting on day 20 and ending on day 10 of a later month drops that
                        // last month.
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@DateFrom),120),1,7) AS 日期        " +
                              @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@DateFrom) <= @DateTo";
                        break;
                    case "day":
                        // Thirteen characters of a style-120 value is yyyy-mm-dd hh, the same
                        // length as the hourly labels below.
                        dateCondition += @" and 统计周期='小时' and 统计时间 >= SUBSTRING(@DateFrom,1,13) and 统计时间 <= SUBSTRING(@DateTo,1,13)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@DateFrom),120),1,13) AS 日期   " +
                                  @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR,number,@DateFrom) <= @DateTo";
                        // The hour window applies only when both bounds are non-blank; with either
                        // missing, every hour in the range is kept. It is half-open, so PartFrom 8
                        // and PartTo 18 keeps hours 8 through 17.
                        if (!string.IsNullOrWhiteSpace(query.PartFrom) && !string.IsNullOrWhiteSpace(query.PartTo))
                        {
                            // Filters the data rows by the hour of 统计值发生时间, while the wrapper
                            // below filters the bucket labels with the same bounds, so series and
                            // data cover the same hours.
                            dateCondition += @" and DATEPART(HH,统计值发生时间) >= @PartFrom and DATEPART(HH,统计值发生时间) < @PartTo";
                            // Characters 12 and 13 of a yyyy-mm-dd hh label are the hour; the
                            // outer select keeps the column 日期, so the result has the same shape
                            // as the unwrapped series.
                            dateSql = @"select * from ( " + dateSql + " )T " +
                                  @"where subString(日期,12,2)>=@PartFrom and Substring(日期,12,2)<@PartTo";
                        }
                        break;
                    default://week 7  month  
                        dateCondition += @" and 统计周期='日' and 统计时间 >= SUBSTRING(@DateFrom,1,10) and 统计时间 <= SUBSTRING(@DateTo,1,10)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@DateFrom),120),1,10) AS 日期   " +
                              @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@DateFrom) <= @DateTo";
                        break;
                }
            }
            else
            {
                //Mysql的时分秒合并为字符串 会有问题，如果是多个device的值求平均会错误，这里不用case when
                switch (query.DateType)
                {
                    case "year":
                        // DATE_FORMAT cuts the bounds to yyyy-mm, matching the month labels that
                        // getMysqlDateTypeSql("month") emits.
                        dateCondition += @" and 统计周期='月' and 统计时间 >= DATE_FORMAT(@DateFrom,'%Y-%m') and 统计时间 <= DATE_FORMAT(@DateTo,'%Y-%m')";
                        dateSql = getMysqlDateTypeSql("month");
                        break;
                    case "day":
                        dateCondition += @" and 统计周期='小时' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y-%m-%d %H') and 统计时间 <= DATE_FORMAT(@DateTo, '%Y-%m-%d %H')";
                        dateSql = getMysqlDateTypeSql("hour");
                        if (!string.IsNullOrWhiteSpace(query.PartFrom) && !string.IsNullOrWhiteSpace(query.PartTo))
                        {
                            // Same half-open hour window as the SQL Server branch, with the hour
                            // taken as two-digit text through '%H'.
                            dateCondition += @" and DATE_FORMAT(统计值发生时间, '%H') >= @PartFrom and DATE_FORMAT(统计值发生时间, '%H') < @PartTo";
                            dateSql = @"select * from ( " + dateSql + " )T " +
                                  @"where DATE_FORMAT(日期, '%H')>=@PartFrom and DATE_FORMAT(日期, '%H')<@PartTo";
                        }
                        break;
                    default:
                        dateCondition += @" and 统计周期='日' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y-%m-%d') and 统计时间 <= DATE_FORMAT(@DateTo, '%Y-%m-%d')";
                        dateSql = getMysqlDateTypeSql("day");
                        break;
                }
            }
            // The list carries no names, so its order is the contract: index 0 is the series
            // query, index 1 the condition fragment.
            return new List<string>() { dateSql, dateCondition };
        }
        /// <summary>
        /// 按统计类型生成mysql日期序列，用递归表达式
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string getMysqlDateTypeSql(string type)
        {
            // Each case adds d units to @DateFrom, with d running from 0 to 999, formats the
            // result to the bucket's prefix, and keeps labels that compare <= @DateTo. When
            // @DateTo is text, a yyyy-mm label sorts before a full value of the same month, so the
            // end bucket is included. At most 1000 buckets are produced.
            switch (type)
            {
                case "year":
                    return @"	SELECT DATE_FORMAT(DATE_ADD(@DateFrom, INTERVAL d YEAR), '%Y') as 日期
                                                FROM (" + getMysqlDateStr() + @") dtc 
                                                WHERE DATE_FORMAT(DATE_ADD(@DateFrom, INTERVAL d YEAR), '%Y') <= @DateTo";
                case "month":
                    return @"	SELECT DATE_FORMAT(DATE_ADD(@DateFrom, INTERVAL d MONTH), '%Y-%m') as 日期
                                                FROM (" + getMysqlDateStr() + @") dtc 
                                                WHERE DATE_FORMAT(DATE_ADD(@DateFrom, INTERVAL d MONTH), '%Y-%m') <= @DateTo";
                case "day":
                    return @"	SELECT DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d DAY), '%Y-%m-%d') as 日期
                                                FROM (" + getMysqlDateStr() + @") dtc 
                                                WHERE DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d DAY), '%Y-%m-%d') <= @DateTo";
                case "hour":
                    return @"	SELECT DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d HOUR), '%Y-%m-%d %H') as 日期
                                                FROM (" + getMysqlDateStr() + @") dtc 
                                                WHERE DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d HOUR), '%Y-%m-%d %H') <= @DateTo";
                case "minute":
                    return @"	SELECT DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d MINUTE), '%Y-%m-%d %H:%i') as 日期
                                                FROM (" + getMysqlDateStr() + @") dtc 
                                                WHERE DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d MINUTE), '%Y-%m-%d %H:%i') <= @DateTo";
                // An unrecognised type gives the hourly series, the same as "hour".
                default:
                    return @"	SELECT DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d HOUR), '%Y-%m-%d %H') as 日期
                                                FROM (" + getMysqlDateStr() + @") dtc 
                                                WHERE DATE_FORMAT(DATE_ADD(@DateFrom,  INTERVAL d HOUR), '%Y-%m-%d %H') <= @DateTo";
            }
        }

        /// <summary>
        /// 递归表达式，生成0到999的序号
        /// </summary>
        /// <returns></returns>
        private static string getMysqlDateStr()
        {
            // Recursion stops once d reaches 999, so the rows are 0 through 999, 1000 in all; the
            // server must support WITH RECURSIVE.
            return @"with recursive c(d) AS
                             (
                                     select 0 
                                     union ALL
                                     select d + 1
                                     from c
                                     where d < 999
                             )
                             select * from c";
        }

        /// <summary>
        /// Unlike Get_DateTypeSql, DateType names the bucket itself: "year", "month", "day", "hour"
        /// and "minute" map to 统计周期 values '年', '月', '日', '小时' and '分', and anything else falls
        /// back to daily. Only "hour" and "minute" honour the PartFrom/PartTo window.
        /// </summary>
        public static List<string> Get_DateTypeSqlV2(Q_DeviceReport query)
        {
            var dateCondition = "";
            if (ConfigHelper.WorkflowDbType == DBType.SqlServer)
            {
                // Left unassigned here; every case, default included, assigns it before the return
                // below.
                string dateSql;
                switch (query.DateType)
                {
                    case "year":
                        dateCondition += @" and 统计周期='年' and 统计时间 >= SUBSTRING(@DateFrom,1,4) and 统计时间 <= SUBSTRING(@DateTo,1,4)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(YEAR,number,@DateFrom),120),1,4) AS 日期        " +
                              @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(YEAR,number,@DateFrom) <= @DateTo";
                        break;
                    case "month":
                        dateCondition += @" and 统计周期='月' and 统计时间 >= SUBSTRING(@DateFrom,1,7) and 统计时间 <= SUBSTRING(@DateTo,1,7)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MONTH,number,@DateFrom),120),1,7) AS 日期        " +
                              @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MONTH,number,@DateFrom) <= @DateTo";
                        break;
                    case "day":
                        dateCondition += @" and 统计周期='日' and 统计时间 >= SUBSTRING(@DateFrom,1,10) and 统计时间 <= SUBSTRING(@DateTo,1,10)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@DateFrom),120),1,10) AS 日期   " +
                              @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@DateFrom) <= @DateTo";
                        break;
                    case "hour":
                        dateCondition += @" and 统计周期='小时' and 统计时间 >= SUBSTRING(@DateFrom,1,13) and 统计时间 <= SUBSTRING(@DateTo,1,13)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(HOUR,number,@DateFrom),120),1,13) AS 日期   " +
                                  @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(HOUR,number,@DateFrom) <= @DateTo";
                        if (!string.IsNullOrWhiteSpace(query.PartFrom) && !string.IsNullOrWhiteSpace(query.PartTo))
                        {
                            dateCondition += @" and DATEPART(HH,统计值发生时间) >= @PartFrom and DATEPART(HH,统计值发生时间) < @PartTo";
                            dateSql = @"select * from ( " + dateSql + " )T " +
                                  @"where subString(日期,12,2)>=@PartFrom and Substring(日期,12,2)<@PartTo";
                        }
                        break;
                    case "minute":
                        // Minute labels use 16 characters, yyyy-mm-dd hh:mi. The 2048-row
                        // spt_values series covers at most 2048 minutes, a little over 34 hours.
                        dateCondition += @" and 统计周期='分' and 统计时间 >= SUBSTRING(@DateFrom,1,16) and 统计时间 <= SUBSTRING(@DateTo,1,16)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(MINUTE,number,@DateFrom),120),1,16) AS 日期   " +
                                  @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(MINUTE,number,@DateFrom) <= @DateTo";
                        // The window filters by hour only, so PartFrom 9 and PartTo 10 keeps the
                        // 60 minutes from 09:00 to 09:59 of each day in range.
                        if (!string.IsNullOrWhiteSpace(query.PartFrom) && !string.IsNullOrWhiteSpace(query.PartTo))
                        {
                            dateCondition += @" and DATEPART(HH,统计值发生时间) >= @PartFrom and DATEPART(HH,统计值发生时间) < @PartTo";
                            // Characters 12 and 13 of 'yyyy-mm-dd hh:mi' are the hour.
                            dateSql = @"select * from ( " + dateSql + " )T " +
                                  @"where subString(日期,12,2)>=@PartFrom and Substring(日期,12,2)<@PartTo";
                        }
                        break;
                    default://week 7  month  
                        dateCondition += @" and 统计周期='日' and 统计时间 >= SUBSTRING(@DateFrom,1,10) and 统计时间 <= SUBSTRING(@DateTo,1,10)";
                        dateSql = @"SELECT SUBSTRING(CONVERT(varchar,DATEADD(DAY,number,@DateFrom),120),1,10) AS 日期   " +
                              @"FROM master..spt_values WHERE TYPE = 'P' AND DATEADD(DAY,number,@DateFrom) <= @DateTo";
                        break;
                }
                return new List<string>() { dateSql, dateCondition };
            }
            else
            {
                //Mysql的时分秒合并为字符串 会有问题，如果是多个device的值求平均会错误，这里不用case when
                switch (query.DateType)
                {
                    // This is the only call that requests the "year" case of getMysqlDateTypeSql.
                    case "year":
                        dateCondition += @" and 统计周期='年' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y')  and 统计时间 <= DATE_FORMAT(@DateTo, '%Y')";
                        return new List<string>() { getMysqlDateTypeSql("year"), dateCondition };
                    case "month":
                        dateCondition += @" and 统计周期='月' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y-%m') and 统计时间 <= DATE_FORMAT(@DateTo, '%Y-%m') ";
                        return new List<string>() { getMysqlDateTypeSql("month"), dateCondition };
                    case "day":
                        dateCondition += @" and 统计周期='日' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y-%m-%d')  and 统计时间 <= DATE_FORMAT(@DateTo, '%Y-%m-%d') ";
                        return new List<string>() { getMysqlDateTypeSql("day"), dateCondition };
                    case "hour":
                        dateCondition += @" and 统计周期='小时' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y-%m-%d %H')  and 统计时间 <= DATE_FORMAT(@DateTo, '%Y-%m-%d %H') ";
                        var dateSql = getMysqlDateTypeSql("hour");
                        if (!string.IsNullOrWhiteSpace(query.PartFrom) && !string.IsNullOrWhiteSpace(query.PartTo))
                        {
                            dateCondition += @" and DATE_FORMAT(统计值发生时间, '%H') >= @PartFrom and DATE_FORMAT(统计值发生时间, '%H') < @PartTo";
                            dateSql = @"select * from ( " + dateSql + " )T " +
                                  @"where DATE_FORMAT(日期, '%H')>=@PartFrom and DATE_FORMAT(日期, '%H')<@PartTo";
                        }
                        return new List<string>() { dateSql, dateCondition };

                    case "minute":
                        dateCondition += @" and 统计周期='分' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y-%m-%d %H:%i') and 统计时间 <= DATE_FORMAT(@DateTo, '%Y-%m-%d %H:%i') ";
                        // A separate name from dateSql is needed because all switch sections share
                        // one scope in C#. The 1000 counter rows cover at most 1000 minutes, that
                        // is 16 hours and 40 minutes of range.
                        var dateSql2 = getMysqlDateTypeSql("minute");
                        if (!string.IsNullOrWhiteSpace(query.PartFrom) && !string.IsNullOrWhiteSpace(query.PartTo))
                        {
                            dateCondition += @" and DATE_FORMAT(统计值发生时间, '%H') >= @PartFrom and DATE_FORMAT(统计值发生时间, '%H') < @PartTo";
                            dateSql2 = @"select * from ( " + dateSql2 + " )T " +
                                  @"where DATE_FORMAT(日期, '%H')>=@PartFrom and DATE_FORMAT(日期, '%H')<@PartTo";
                        }
                        return new List<string>() { dateSql2, dateCondition };
                    default://暂定默认为日统计
                        // Uses the same clause and series as the "day" case, so an unknown
                        // DateType still returns a matching pair.
                        dateCondition += @" and 统计周期='日' and 统计时间 >= DATE_FORMAT(@DateFrom, '%Y-%m-%d')  and 统计时间 <= DATE_FORMAT(@DateTo, '%Y-%m-%d') ";
                        return new List<string>() { getMysqlDateTypeSql("day"), dateCondition };
                }
            }
        }
    }
}
