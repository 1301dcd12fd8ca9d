/*
 * Builds the patrol record statistics query. Optional filters from Q_PatrolRecord become " and"
 * clauses. Records are grouped per scheme and record time, counting devices and summing results.
 * The outer query derives the failing count and the pass ratio, and the export variant uses
 * Chinese aliases without the scheme id.
 */
using Panda.Common;
using System.Text;

namespace Panda.Monitor.ApplicationCore
{
    public class PatrolSql
    {
        #region 巡检记录表sql
        public static string GetPatrolRecordSql(Q_PatrolRecord q, bool isExport=false)
        {
            var whereBuilder = new StringBuilder();
            if (q.dateFrom.HasValue)
            {
                whereBuilder.Append(" and 记录时间 >= '" + DBTool.ToDateString(q.dateFrom, "yyyy-MM-dd HH:mm:ss") + "'");
            }
            if (q.dateTo.HasValue)
            {
                whereBuilder.Append(" and 记录时间 <= '" + DBTool.ToDateString(q.dateTo, "yyyy-MM-dd HH:mm:ss") + "'");
            }
            if (!string.IsNullOrWhiteSpace(q.schemeName))
            {
                // @schemeName is bound by the caller as a collection.
                whereBuilder.Append(" and 方案名称 in @schemeName");
            }
            if (q.result.HasValue)
            {
                // true is inlined as 1 and false as 0, matching how 结果 is summed as a pass count.
                whereBuilder.Append($" and 结果 = {(q.result.Value ? 1 : 0)}");
            }
            if (isExport)
            {
                // Rate example: total 8 and normal 6 gives 0.75. A zero total gives null instead
                // of dividing.
                return $@"select  k.*, (k.总数 - k.正常数) 异常数 ,
                        case 总数 when 0 then null else  convert(decimal(18,2), 正常数*1.00 /总数) end as 合格率 from 
                        (				
								    select s.方案名称 , CONVERT(varchar(100), r.记录时间, 21) 记录时间, count(r.code) 总数, sum(r.结果) 正常数 from [巡检_记录表] r
								    left join 巡检_方案配置表 s on r.方案ID = s.ID
                            where s.是否删除=0 {whereBuilder.ToString()}
								    GROUP BY s.id, s.方案名称, r.记录时间 
                        ) k";
            }

            return $@"select  k.*, (k.deviceCount - k.passCount) notPassCount ,
                        case deviceCount when 0 then null else  convert(decimal(18,2), passCount*1.00 /deviceCount) end as passRate from 
                        (				
								    select s.id schemeId, s.方案名称 schemeName, CONVERT(varchar(100), r.记录时间, 21) recordTime, count(r.code) deviceCount, sum(r.结果)passCount from [巡检_记录表] r
								    left join 巡检_方案配置表 s on r.方案ID = s.ID
                            where s.是否删除=0 {whereBuilder.ToString()}
								    GROUP BY s.id, s.方案名称, r.记录时间 
                        ) k";
        }
        #endregion
    }
}
