/*
 * Computes a minimum-value summary for one sensor of a device type from the hourly statistics
 * table. It compares the requested window with an equally long window just before it. One UNION
 * query returns averaged Min and Avg statistic values, tagged 0 for the current window and 1 for
 * the earlier one. From these the method derives the current minimum, its relative change, the
 * minimum-to-average ratio and that ratio's relative change. Each result is left unset when its
 * row is absent or a divisor is zero.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public class BIService : IBIService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IDapperService _dapperService;
        private readonly IBusinessService _business;

        public BIService(IDapperService dapperService,IBusinessService business)
        {
            _dapperService = dapperService;
            _business = business;
        }

        /// <summary>
        /// 获取NIGIT小程序最小效率统计
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="sensorName"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<MinDatas> GetNigitMinDatas(string deviceType, string sensorName, DateTime dateFrom, DateTime dateTo,int userID,bool userAccess)
        {
            #region 条件设置

            var dtypeConfig = await _business.GetSelfDeviceTypeConfig(deviceType);
            if (dtypeConfig == null)
            {
                throw new Exception($"获取设备台账配置失败！");
            }

            // Whole days only, so a 36-hour range counts as 1 day. A 7-day range starting on day 8
            // makes the earlier window start on day 1.
            int day = (dateTo - dateFrom).Days;           
            var lastOneMonthDate = dateFrom.AddDays(-day);
            
            string whereSql = "";

            // Restricts the statistics to device codes the user may see, when access checking is
            // on.
            if (userAccess && userID > 0)
            {
                var sql1 = await _business.GetPermissionSql(userID);
                if (!string.IsNullOrWhiteSpace(sql1))
                {
                    whereSql = whereSql +
                               $" and 设备编码 in ({sql1})";
                }
            }

            #endregion

            // Both windows are bounded at hour precision and both include the dateFrom hour.
            // Grouping by type gives at most one Min row and one Avg row per window.
            string sql = $@"select 0 num, 统计类型 type, avg(统计值) value from {dtypeConfig.StatisticTableName} 
                                where 指标名称 = @sensorName and 统计周期='小时' and 统计类型 in ('Avg', 'Min') 
                                and 统计时间 >= '{dateFrom.ToDateString("yyyy-MM-dd HH")}' and 统计时间 <= '{dateTo.ToDateString("yyyy-MM-dd HH")}' 
                               {whereSql}
                                group by 统计类型
                            union all
                            select 1 num, 统计类型 type, avg(统计值) value from {dtypeConfig.StatisticTableName} 
                                where 指标名称 = @sensorName and 统计周期='小时' and 统计类型 in ('Avg', 'Min') 
                                and 统计时间 >= '{lastOneMonthDate.ToDateString("yyyy-MM-dd HH")}' and 统计时间 <= '{dateFrom.ToDateString("yyyy-MM-dd HH")}'
                                {whereSql}
                                group by 统计类型";

            var OneMonthMinAvg = await _dapperService.QueryAsync<StaticModel>(sql, new { sensorName });
           
            MinDatas response = new MinDatas();

            if (OneMonthMinAvg == null) return response;

            // Rounded to two decimals; null when the current window has no Min row.
            response.minValue = OneMonthMinAvg.FirstOrDefault(x => x.num == 0 && x.type == "Min")?.value.ToDoubleNull(2);
            double lastWeekMin = 0;
            // The earlier minimum is read only when the current minimum is non-zero. A current 0.6
            // against an earlier 0.5 gives a minRate of 0.2.
            if (response.minValue != null && response.minValue != 0)
            {
                lastWeekMin = OneMonthMinAvg.FirstOrDefault(x => x.num == 1 && x.type == "Min")?.value ?? 0;
                if (lastWeekMin != 0)
                {
                    response.minRate = ((response.minValue.Value - lastWeekMin) / lastWeekMin).ToDouble(2);
                }
            }

            // kl is the current minimum over the current average: 0.6 over 1.2 gives 0.5.
            var AvgValue = OneMonthMinAvg.FirstOrDefault(x => x.num == 0 && x.type == "Avg")?.value ?? 0;

            if (AvgValue != 0)
            {
                if (response.minValue != null && response.minValue != 0)
                {
                    response.kl = (response.minValue.Value / AvgValue).ToDouble(2);
                }
            }

            // The earlier ratio is only attempted when an earlier minimum was found.
            if (lastWeekMin != 0)
            {
                var klWeek = OneMonthMinAvg.FirstOrDefault(x => x.num == 1 && x.type == "Avg")?.value ?? 0;
                if (klWeek != 0)
                {
                    // Uses the unrounded earlier minimum, whereas kl is built from the rounded
                    // current minimum.
                    var klthisWeek = lastWeekMin / klWeek;
                    if (response.kl != 0)
                    {
                        // The change of kl against the earlier period's ratio: 0.7 against 0.5
                        // gives 0.4.
                        response.klRate = ((response.kl - klthisWeek)/klthisWeek).ToDoubleNull(2);
                    }
                }
            }

            return response;
        }




    }
}
