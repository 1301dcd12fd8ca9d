/*
 * Builds reports for source-water pump and well devices by running SQL Server queries through an
 * injected Dapper wrapper. The two scheme reports follow one pattern. They build optional filter
 * clauses and splice the device type into a per-type trigger table name through QuoteName. Then
 * they count the unpaged query, page it, map each row's comma-separated device codes to display
 * names from GetDeviceName, and derive run hours, average flow and electricity per unit of water.
 * Well levels are written, then read: SaveFlowRealTimeData computes daily static, dynamic and
 * drawdown levels with GetFlowRealTimeData and stores them through SaveFlowRealTimeJob, and
 * GetFlowRealTimeResult reads those rows back to compute averages, changes, daily rates and
 * dictionary-based advice. GetSourceDeviceInfo and GetPermit are standalone ledger lookups.
 */
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;


namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 水源地泵站
    /// </summary>
    public class SourceWaterService : ISourceWaterService, IScopedAutoDIable
    {
        /// <summary>
        /// Runs every query in this class; table and column names are spliced into the SQL text,
        /// while values go in as parameters.
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// Supplies the per-user permission SQL fragment and the advice dictionary entries.
        /// </summary>
        private readonly IBusinessService _businessService;
        public SourceWaterService( IDapperService dapperService, IBusinessService businessService)
        {
            _dapperService = dapperService;
            _businessService = businessService;
        }

        /// <summary>
        /// Wraps a name as a bracketed SQL Server identifier and doubles any closing bracket, so
        /// "a]b" becomes "[a]]b]"; null gives "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        #region 原水-供水 多设备
        /// <summary>
        /// Groups trigger records per device-code group and sums field1 (electricity) and field2
        /// (water) plus duration. The result carries the count of groups before paging as its
        /// total.
        /// </summary>
        public async Task<PagedList<DeviceRegulationSchemeSum>> GetDeviceRegulationSchemeReport(string deviceType,string status,string field,string field1,string field2, string deviceCode,int deviceNum ,string dateFrom,string dateTo,int pageIndex,int pageSize,int userID,bool userAccess)
        {
            var result = new List<DeviceRegulationSchemeSum>();

            string sql = "";
            string whereStr = "";
            if (!string.IsNullOrWhiteSpace(deviceCode))
            {
                // The code is wrapped in % below, so this matches any group whose code list
                // contains the given text.
                whereStr = whereStr + " and 设备编码 like @deviceCode";
            }
            if (!string.IsNullOrWhiteSpace(dateFrom) && !string.IsNullOrWhiteSpace(dateTo))
            {
                whereStr = whereStr + " and 开始时间 >= @dateFrom and 开始时间 <= @dateTo";
            }
            if (deviceNum>0)
            {
                // Counts the codes in a comma list: "A,B,C" has length 5, becomes "A--B--C" with
                // length 7, so 7 - 5 + 1 = 3 devices.
                whereStr = whereStr + " and len(replace(设备编码,',','--'))-len(设备编码)+1 = @deviceNum";
            }
            if (userID > 0 && userAccess)
            {
                // A non-empty result is pasted inside in (...) as a list or subquery; an empty
                // string adds no restriction.
                var authSql = await _businessService.GetPermissionSql(userID, "");
                if (authSql!="")
                {
                    whereStr = whereStr + " and 设备编码 in (" + authSql + ") ";
                }              
            }

            // The inner query keeps rows whose trigger config matches the device type, source
            // field and trigger type 1, and whose start state equals status. The outer query
            // filters them and groups by 设备编码. Each sum is aliased with the raw field name, which
            // is why rows are read back with dr[field1] and dr[field2].
            sql = @" select 设备编码,count(*) 次数,SUM(" + QuoteName(field1) + @") " + QuoteName(field1) + @",SUM(" + QuoteName(field2) + @") " + QuoteName(field2) + @",SUM(持续时长) 持续时长 from ("+
                    "select b.* from 数据_触发_配置表 a join " + QuoteName("数据_触发_" + deviceType + "数据表") + @" b on a.ID = b.触发器配置ID
                        where a.设备类型名 = @deviceType and a.触发数据源 = @field and a.触发类型 = 1 and b.指标名称 = @field  and b.起始状态 = @status
                        )T where 1=1 " + whereStr + " group by 设备编码 ";
            // Throws when deviceType is empty or has no ledger table, before any report query
            // runs.
            var nameDic = await GetDeviceName(deviceType);
            var obj = new
            {
                deviceCode = "%"+ deviceCode+ "%",
                dateFrom = dateFrom,
                dateTo = dateTo,
                deviceNum = deviceNum,
                deviceType = deviceType,
                field = field,
                status = status,
            };
            // Counted on the unpaged SQL, so the total covers all groups, not just the requested
            // page.
            int totalRcdNum = await _dapperService.QueryCountAsync(sql, obj);

            // With pageIndex or pageSize at 0 or below, every group is returned in one list.
            if (pageIndex > 0 && pageSize > 0)
            {
                sql = _dapperService.GetPageSql(sql, "次数 desc", pageIndex, pageSize, DBType.MsSql);
            }

            var dt = await _dapperService.QueryAsync(sql, obj);

            foreach (DataRow dr in dt.Rows)
            {
                var m = new DeviceRegulationSchemeSum();

                // A code missing from the ledger leaves key null and adds only a comma. For "A,B"
                // with only A known, the loop gives "泵A,," and TrimEnd below leaves "泵A".
                foreach (var item in DBTool.ToString(dr["设备编码"]).Split(','))
                {
                    string key;
                    nameDic.TryGetValue(item, out key);

                    m.DeviceGroup += key + ",";
                }
                m.DeviceGroup = m.DeviceGroup.TrimEnd(',');
                
                // Sums over only NULL values come back as DBNull, which leaves the property null
                // rather than 0.
                if (dr[field2] != DBNull.Value)
                {
                    m.WaterUsed = Math.Round(DBTool.ToDouble(dr[field2], 0), 3);        //用水量              
                }

                if (dr[field1] != DBNull.Value)
                {
                    m.ElectUsed = Math.Round(DBTool.ToDouble(dr[field1], 0), 3);        //用电量
                }          

                if (dr["持续时长"] != DBNull.Value)
                {
                    // Duration is in seconds: 7200 becomes 2.00 hours.
                    m.TimeRun = Math.Round(DBTool.ToDouble(dr["持续时长"], 0) / 3600.0, 2);     //运行时长
                    //平均流量
                    if (dr[field2] != DBNull.Value)
                    {
                        if (m.TimeRun != 0)
                        {
                            // Uses the already rounded values: 100 water over 2.00 hours gives
                            // 50.000 per hour. No flow is set when run time rounds to 0.
                            m.AvgFlow = Math.Round(m.WaterUsed.Value * 1.0 / m.TimeRun.Value, 3);
                        }
                    }
                }

                //吨水单耗
                if (m.WaterUsed != null && m.WaterUsed != 0)
                {
                    // Electricity per unit of water: 30 kWh over 100 gives 0.300. It is skipped
                    // when water is null or 0, so there is no division by zero.
                    if (m.ElectUsed != null)
                    {
                        m.DSDH = Math.Round(m.ElectUsed.Value * 1.0 / m.WaterUsed.Value, 3);
                    }               
                }


                m.UsedNum = DBTool.ToInt(dr["次数"]);                      //使用次数
                result.Add(m);
            }

            // Rows are already in count-descending order when paging is applied; unpaged SQL
            // carries no ORDER BY.
            return new PagedList<DeviceRegulationSchemeSum>(result, pageIndex, pageSize, totalRcdNum);
        }

        /// <summary>
        /// Maps every ledger code of the device type to its short name, falling back to the full
        /// name when the short name is empty. The ledger table name itself is read from the
        /// device-type config.
        /// </summary>
        private async Task<Dictionary<string,string>> GetDeviceName(string deviceType)
        {
            var result = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(deviceType))
            {
                throw new Exception("设备类型不能为空");
            }
            
            string sql = @"select 台账表名 from 配置_物联设备类型配置表 where 设备类型= @deviceType";
            var tableName = await _dapperService.ExecuteScalarAsync<string>(sql, new { deviceType = deviceType });
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new Exception("获取台账表名失败。");
            }

            // The table name read above is used as written, with no bracket quoting.
            sql = @"select 编码,设备名称,设备简称 from " + tableName + @" where 1=1";
            var dt = await _dapperService.QueryAsync(sql);
            foreach (DataRow dr in dt.Rows)
            {
                string name = DBTool.ToString(dr["设备简称"]) == "" ? DBTool.ToString(dr["设备名称"]) : DBTool.ToString(dr["设备简称"]);
                // Dictionary.Add throws if the ledger holds the same 编码 twice.
                result.Add(DBTool.ToString(dr["编码"]), name);
            }

            return result;
        }

        #endregion

        #region 原水-供水 单设备
        /// <summary>
        /// 获取设备用水用电记录
        /// </summary>
        /// <param name="field">指标名称</param>
        /// <param name="targetNames">名字map(0:累计用电;1:累计用水;2:总用电;3:总用水)</param>
        public async Task<PagedList<DeviceRuglationSchemeList>> GetDeviceRegulationSchemeList(string deviceType, string status,string field, string[] targetNames, string deviceCode, string dateFrom, string dateTo, string minFlow, string maxFlow, int pageIndex, int pageSize,int userID,bool userAccess)
        {
            // Lists single trigger records for one device type. targetNames must have at least
            // four entries, with the order given in the parameter doc above.
            var response = new List<DeviceRuglationSchemeList>();

            string sql = "";
            string whereStr = "";
            string whereStr2 = "";

            if (!string.IsNullOrWhiteSpace(deviceCode))
            {
                // Unlike the grouped report, this is an exact match on the whole code string.
                whereStr =  whereStr + " and 设备编码 = @deviceCode";
            }
            if (!string.IsNullOrWhiteSpace(dateFrom) && !string.IsNullOrWhiteSpace(dateTo))
            {
                whereStr = whereStr + " and 开始时间 >= @dateFrom and 开始时间 <= @dateTo";
            }
            if (userID > 0 && userAccess)
            {
                var authSql = await _businessService.GetPermissionSql(userID, "");
                if (authSql != "")
                {
                    whereStr = whereStr + " and 设备编码 in (" + authSql + ") ";
                }
            }

            if (!string.IsNullOrWhiteSpace(minFlow) && !string.IsNullOrWhiteSpace(maxFlow))
            {
                whereStr2 = whereStr2 + " and 平均流量 >= @minFlow and 平均流量 <= @maxFlow";
            }

            // Average flow is computed in SQL as cumulative water per hour (value * 3600 /
            // seconds), with 0 when the duration is null or 0. For example, 50 over 1800 s gives
            // 100.
            sql = "select b.*,case when 持续时长 is null or 持续时长=0 then 0 else "+ QuoteName(targetNames[1]) + @"*3600.0/持续时长 end 平均流量 from 数据_触发_配置表 a join "+ QuoteName("数据_触发_" + deviceType + "数据表") + @" b on a.ID = b.触发器配置ID
                        where a.设备类型名 = @deviceType and a.触发数据源 = @field and a.触发类型 = 1 and b.指标名称 = @field and b.起始状态 = @status " + whereStr+ "";

            // The flow range goes in an outer query because a column alias such as 平均流量 cannot be
            // used in the WHERE of the same SELECT.
            sql = "select * from (" + sql + ")T where 1=1 " + whereStr2;

            var nameDic = await GetDeviceName(deviceType);
            var obj = new
            {
                deviceCode = deviceCode,
                dateFrom = dateFrom,
                dateTo = dateTo,
                minFlow = minFlow,
                maxFlow = maxFlow,
                field = field,
                deviceType = deviceType,
                status = status
            };
            // Counted after both filter levels, so the flow range affects the total too.
            int totalRcdNum = await _dapperService.QueryCountAsync(sql, obj);

            if (pageIndex > 0 && pageSize > 0)
            {
                // Newest records first when paging.
                sql = _dapperService.GetPageSql(sql, "开始时间 desc", pageIndex, pageSize, DBType.MsSql);
            }

            var dt = await _dapperService.QueryAsync(sql, obj);

            foreach (DataRow dr in dt.Rows)
            {
                var m = new DeviceRuglationSchemeList();

                foreach (var item in  DBTool.ToString(dr["设备编码"]).Split(','))
                {
                    string key;
                    nameDic.TryGetValue(item, out key);

                    m.DeviceGroup += key + ",";
                }

                m.DeviceGroup = m.DeviceGroup.TrimEnd(',');
                m.DateFrom = DBTool.ToString(dr["开始时间"]);
                m.DateTo = DBTool.ToString(dr["结束时间"]);

                // Reads columns by their raw names from b.*, so each targetNames entry must name a
                // column of the trigger data table.
                if (dr[targetNames[3]] != DBNull.Value)
                {
                    m.TotalWater = Math.Round(DBTool.ToDouble(dr[targetNames[3]], 0), 3);  //总用水量
                }

                if (dr[targetNames[2]] != DBNull.Value)
                {
                    m.TotalElect = Math.Round(DBTool.ToDouble(dr[targetNames[2]], 0), 3);   //总用电量
                }
               
   

                // Cumulative water and electricity, not the totals, feed the unit-consumption
                // ratio below.
                if (dr[targetNames[1]] != DBNull.Value)
                {
                    m.WaterUsed = Math.Round(DBTool.ToDouble(dr[targetNames[1]], 0), 3);  //累计用水量
                }

                if (dr[targetNames[0]] != DBNull.Value)
                {
                    m.ElectUsed = Math.Round(DBTool.ToDouble(dr[targetNames[0]], 0), 3);  //累计用电量
                }
                
                if (dr["持续时长"] != DBNull.Value)
                {
                    // Seconds to hours with two decimals; unlike the grouped report, flow here
                    // comes from SQL rather than from this rounded value.
                    m.TimeRun = Math.Round(DBTool.ToDouble(dr["持续时长"], 0) / 3600.0, 2);        //运行时长
                }

                //平均流量
                if (dr["平均流量"] != DBNull.Value)
                {
                    m.AvgFlow = Math.Round(DBTool.ToDouble(dr["平均流量"], 0), 3);        //平均流量
                }
                

                //吨水单耗
                if (m.WaterUsed != null && m.WaterUsed != 0)
                {
                    if (m.ElectUsed != null)
                    {
                        // Same ratio as in the grouped report: electricity over water, skipped on
                        // null or zero water.
                        m.DSDH = Math.Round(m.ElectUsed.Value * 1.0 / m.WaterUsed.Value, 3);
                    }
                }

                response.Add(m);
            }

            return new PagedList<DeviceRuglationSchemeList>(response, pageIndex, pageSize, totalRcdNum);
        }


        /// <summary>
        /// 获取水源井信息
        /// </summary>
        /// <param name="deviceCode">设备编码</param>
        public async Task<SourceDeviceInfoModel> GetSourceDeviceInfo(string deviceCode)
        {
            // Each column named in the result is replaced below by a constant, empty text or 0, so
            // the select still works on a ledger missing that column.
            var missingColumns = await _dapperService.ExistColumns("设备_台账_水源井", "功率,扬程,下泵深度,井深,液位低限", true);

            var column = missingColumns.Contains("功率") ? ",'' Power" : ",功率 Power";
            column += missingColumns.Contains("扬程") ? ",'' Lift" : ",扬程 Lift";
            column += missingColumns.Contains("下泵深度") ? ",0 PumpDepth" : ",下泵深度 PumpDepth";
            column += missingColumns.Contains("井深") ? ",0 Depth" : ",井深 Depth";
            column += missingColumns.Contains("液位低限") ? ",0 LowerLimit" : ",液位低限 LowerLimit";

            var sql = $@"select 设备名称 as DeviceName,编码 as DeviceCode,坐标位置 Position,厂家 as Factory, 设备分类 as DeviceType,
                           水泵价格 Price {column},录入时间 InputTime,使用年限 UseYear
                           from 设备_台账_水源井 where 编码=@deviceCode and isnull(是否删除,0)=0 ";
            // Returns null when no live (not deleted) well has this code.
            return await _dapperService.QueryFirstOrDefaultAsync<SourceDeviceInfoModel>(sql, (new { deviceCode = deviceCode }));
        }

        /// <summary>
        /// 水位趋势图
        /// name：液位、液位1、液位2
        /// </summary>
        public async Task<FlowRealTimeResult> GetFlowRealTimeResult(FlowRealTimeParam param)
        {
            FlowRealTimeResult result = new FlowRealTimeResult();
            // Picks which level column of the history table feeds today's current values.
            string field = string.IsNullOrEmpty(param.Name) ? "液位" : param.Name;

            var existTable = await _dapperService.ExistTable("数据_统计_水源井水位");
            if (!existTable)
            {
                // The trend reads only stored daily rows, so without the table there is nothing to
                // show.
                throw new Exception("数据_统计_水源井水位 缓存表不存在");
            }
            // Rows come back in date order, which the first-to-last differences below rely on.
            var strSqlDatas = "select 统计时间 Date,静水位 StaticWater,动水位 DynamicWater,水位降深 SubWater from 数据_统计_水源井水位 where 设备编码=@deviceCode and 统计时间 >= @dateFrom and 统计时间 <= @dateTo order by 统计时间";
            var responseDatas = await _dapperService.QueryAsync<FlowData>(strSqlDatas, new
            {
                deviceCode = param.DeviceCode,
                dateFrom = param.DateFrom.Substring(0, 10),
                dateTo = param.DateTo.Substring(0, 10),
            });
            result.datas = responseDatas.ToList();
            #region 成分分析
            //动水位
            if (responseDatas.Where(w => w.DynamicWater.HasValue).Count() > 0)
            {
                // Change is the last non-null value minus the first: 10.0 at the start and 12.5 at
                // the end gives 2.5.
                result.Avg_DynamicWater = Math.Round(responseDatas.Where(w => w.DynamicWater.HasValue).Select(x => x.DynamicWater.Value).Average(), 2);
                result.Sub_DynamicWater = Math.Round(responseDatas.Where(w => w.DynamicWater.HasValue).Select(x => x.DynamicWater.Value).Last() - responseDatas.Where(w => w.DynamicWater.HasValue).Select(x => x.DynamicWater.Value).First(), 2);
            }
            //静水位
            if (responseDatas.Where(w => w.StaticWater.HasValue).Count() > 0)
            {
                result.Avg_StaticWater = Math.Round(responseDatas.Where(w => w.StaticWater.HasValue).Select(x => x.StaticWater.Value).Average(), 2);
                result.Sub_StaticWater = Math.Round(responseDatas.Where(w => w.StaticWater.HasValue).Select(x => x.StaticWater.Value).Last() - responseDatas.Where(w => w.StaticWater.HasValue).Select(x => x.StaticWater.Value).First(), 2);
            }
            //降深
            if (responseDatas.Where(w => w.SubWater.HasValue).Count() > 0)
            {
                result.Avg_SubWater = Math.Round(responseDatas.Where(w => w.SubWater.HasValue).Select(x => x.SubWater.Value).Average(), 2);
                result.Sub_SubWater = Math.Round(responseDatas.Where(w => w.SubWater.HasValue).Select(x => x.SubWater.Value).Last() - responseDatas.Where(w => w.SubWater.HasValue).Select(x => x.SubWater.Value).First(), 2);
            }
            #endregion

            //当前数据
            List<string> codes = new List<string>();
            // GetFlowRealTimeData returns one entry per code, so this list has exactly one entry;
            // its levels may still be null when today has no usable data.
            codes.Add(param.DeviceCode);
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            var responseDevice = await GetFlowRealTimeData(codes, date, field);
            if (responseDevice.Count() > 0)
            {
                result.Curr_DynamicWater = responseDevice[0].DynamicWater;
                result.Curr_StaticWater = responseDevice[0].StaticWater;
                result.Curr_SubWater = responseDevice[0].SubWater;
            }

            #region 计算每日变化率
            // Whole days between the full DateFrom and DateTo strings, while the query above uses
            // only their first 10 characters. If both fall on the same day, day is 0 and no daily
            // rate is computed.
            int day = (DateTime.Parse(param.DateTo) - DateTime.Parse(param.DateFrom)).Days;
            // With a change of 2.5 over 5 days, the daily rate is 0.50.
            if (result.Sub_DynamicWater.HasValue && day != 0)
                result.Rate_DynamicWater = Math.Round(result.Sub_DynamicWater.Value / day, 2);
            //静水位每日变化率
            if (result.Sub_StaticWater.HasValue && day != 0)
                result.Rate_StaticWater = Math.Round(result.Sub_StaticWater.Value / day, 2);
            //水位降深每日变化率
            if (result.Sub_SubWater.HasValue && day != 0)
                result.Rate_SubWater = Math.Round(result.Sub_SubWater.Value / day, 2);
            #endregion 

            #region 智能诊断
            // Stored entries win; each of the nine names missing from the dictionary gets a
            // built-in default, so every FirstOrDefault lookup below finds an entry.
            var dics = await _businessService.GetDictionaryInfoAll("水源井动静水位健康建议");
            var accounts = dics.ToList();
            if (dics.Where(w => w.FieldName == "静水位上升").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "静水位上升", FieldValue = "静水位上升，暂无优化建议" });
            }
            if (dics.Where(w => w.FieldName == "静水位下降").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "静水位下降", FieldValue = "静水位下降，需警惕供水不足风险， 建议适当降低该井供水压力。" });
            }
            if (dics.Where(w => w.FieldName == "静水位稳定").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "静水位稳定", FieldValue = "静水位稳定，暂无优化建议" });
            }
            if (dics.Where(w => w.FieldName == "动水位上升").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "动水位上升", FieldValue = "动水位上升，暂无优化建议" });
            }
            if (dics.Where(w => w.FieldName == "动水位下降").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "动水位下降", FieldValue = "动水位下降，需警惕供水不足风险， 建议适当降低该井供水压力。" });
            }
            if (dics.Where(w => w.FieldName == "动水位稳定").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "动水位稳定", FieldValue = "动水位稳定，暂无优化建议" });
            }
            if (dics.Where(w => w.FieldName == "水位降深增加").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "水位降深增加", FieldValue = "水位降深增加，建议洗井或优化泵选型 以保障水源井健康运行" });
            }
            if (dics.Where(w => w.FieldName == "水位降深减少").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "水位降深减少", FieldValue = "水位降深减少，暂无优化建议" });
            }
            if (dics.Where(w => w.FieldName == "水位降深稳定").Count() == 0)
            {
                accounts.Add(new AccountModel() { FieldName = "水位降深稳定", FieldValue = "水位降深稳定，暂无优化建议" });
            }
            //静水位
            if (result.Sub_StaticWater.HasValue)
            {
                // The sign of the rounded change picks the advice: above 0 means rising, exactly 0
                // stable, below 0 falling.
                if (result.Sub_StaticWater.Value > 0)
                {
                    result.Result_StaticWater = accounts.Where(w => w.FieldName == "静水位上升").FirstOrDefault().FieldValue;
                }
                else if (result.Sub_StaticWater.Value == 0)
                {
                    result.Result_StaticWater = accounts.Where(w => w.FieldName == "静水位稳定").FirstOrDefault().FieldValue;
                }
                else if (result.Sub_StaticWater.Value < 0)
                {
                    result.Result_StaticWater = accounts.Where(w => w.FieldName == "静水位下降").FirstOrDefault().FieldValue;
                }
            }
            //动水位
            if (result.Sub_DynamicWater.HasValue)
            {
                if (result.Sub_DynamicWater.Value > 0)
                {
                    result.Result_DynamicWater = accounts.Where(w => w.FieldName == "动水位上升").FirstOrDefault().FieldValue;
                }
                else if (result.Sub_DynamicWater.Value == 0)
                {
                    result.Result_DynamicWater = accounts.Where(w => w.FieldName == "动水位稳定").FirstOrDefault().FieldValue;
                }
                else if (result.Sub_DynamicWater.Value < 0)
                {
                    result.Result_DynamicWater = accounts.Where(w => w.FieldName == "动水位下降").FirstOrDefault().FieldValue;
                }
            }
            //降深
            if (result.Sub_SubWater.HasValue)
            {
                if (result.Sub_SubWater.Value > 0)
                {
                    result.Result_SubWater = accounts.Where(w => w.FieldName == "水位降深增加").FirstOrDefault().FieldValue;
                }
                else if (result.Sub_SubWater.Value == 0)
                {
                    result.Result_SubWater = accounts.Where(w => w.FieldName == "水位降深稳定").FirstOrDefault().FieldValue;
                }
                else if (result.Sub_SubWater.Value < 0)
                {
                    result.Result_SubWater = accounts.Where(w => w.FieldName == "水位降深减少").FirstOrDefault().FieldValue;
                }
            }

            #endregion
            // Fields stay null where a level had no data or the range was under one day.
            return result;
        }

        /// <summary>
        /// 保存水源井动静 水位数据
        /// </summary>
        /// <param name="param">时间、字段(液位、液位1、液位2)、设备编码</param>
        public async Task SaveFlowRealTimeData(SaveFlowRealTimeParam param)
        {
            // Fills the stored daily table; it is meant to run once per day per well.
            List<string> codes = new List<string>();
            string date = "";
            string field = "";

            //查询当前设备编码
            if (string.IsNullOrEmpty(param.Code))
            {
                // With no code given, every well not marked deleted is processed.
                var strSqlCode = "select 编码 as DeviceCode from 设备_台账_水源井 where isnull(是否删除,0)=0";
                var responseCode = await _dapperService.QueryAsync<string>(strSqlCode);
                codes = responseCode.ToList();
            }
            else
            {
                codes.Add(param.Code);
            }
            //日期
            if (string.IsNullOrEmpty(param.Date))
            {
                // Defaults to yesterday, so a full day of history is available.
                date = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            }
            else
            {
                date = param.Date;
            }
            //字段
            if (string.IsNullOrEmpty(param.Name))
            {
                field = "液位";
            }
            else
            {
                field = param.Name;
            }
            // Computes the values for all codes first, then writes them in a single insert.
            var datas = await GetFlowRealTimeData(codes, date, field);

            await SaveFlowRealTimeJob(datas);
        }
        /// <summary>
        /// For each code, splits one day's history of the chosen level column by run state. The
        /// average while running becomes the dynamic level, the average while stopped becomes the
        /// static level, and static minus dynamic becomes the drawdown.
        /// </summary>
        private async Task<List<FlowCodeData>> GetFlowRealTimeData(List<string> codes, string date = "", string name = "")
        {
            List<FlowCodeData> datas = new List<FlowCodeData>();
            foreach (var code in codes)
            {
                //当天设备数据 
                var sqlDatas = "select 是否运行,"+QuoteName(name)+" from 数据_历史_水源井 where 设备编码 = @code and  Convert(varchar(10),采集时间,120)=@date order by 采集时间";
                // Rows where the level column is NULL are dropped, and levels are rounded to two
                // decimals.
                var responseDatas = (await _dapperService.QueryAsync(sqlDatas, new { code = code, date = date })).AsEnumerable().Where(w => DBNull.Value != w[name]).Select(x =>
                 new StatusLevelData
                 {
                     Status = Convert.ToInt32(x["是否运行"]),
                     Level = Math.Round(Convert.ToDouble(x[name]), 2)
                 }).ToList();
                StatusLevelData status = null;
                List<StatusLevelData> datas1 = new List<StatusLevelData>();
                List<StatusLevelData> datas2 = new List<StatusLevelData>();

                //区分停止时与启动的数据
                if (responseDatas.Select(x => x.Status).ToList().Contains(0) && responseDatas.Select(x => x.Status).ToList().Contains(1))
                {
                    foreach (var item in responseDatas)
                    {
                        if (status != null)
                        {
                            if (item.Status == status.Status)
                            {
                                // A row is kept only when the next row has the same state and a
                                // level within 5% of it. Running levels 20.0, 20.5, 30 keep only
                                // 20.0: 20.5 fails against 30, and the last row of a run is never
                                // kept. A previous level of 0 gives an infinite or NaN ratio and
                                // the row is not kept.
                                if (Math.Abs((item.Level - status.Level) / status.Level) <= 0.05)
                                {
                                    if (item.Status == 0)
                                    {
                                        datas1.Add(status);
                                    }
                                    else
                                    {
                                        datas2.Add(status);
                                    }
                                }
                            }
                            else
                            {
                                // On a state change the earlier row is dropped and the new row
                                // becomes the reference.
                                status = item;
                                continue;
                            }
                        }
                        status = item;
                    }
                }
                else if (responseDatas.Select(x => x.Status).ToList().Contains(0) && !responseDatas.Select(x => x.Status).ToList().Contains(1))
                {
                    // With a single state all day, every row is used unfiltered.
                    datas1 = responseDatas;
                }
                else if (responseDatas.Select(x => x.Status).ToList().Contains(1) && !responseDatas.Select(x => x.Status).ToList().Contains(0))
                {
                    datas2 = responseDatas;
                }
                //计算值
                double? average1 = null;
                double? average2 = null;
                double? jiangshen = null;

                if (datas2.Count() > 0)
                {
                    // The running average is the dynamic level and the stopped average the static
                    // level.
                    average1 = Math.Round(datas2.Select(x => x.Level).Average(), 2);
                }
                if (datas1.Count() > 0)
                {
                    average2 = Math.Round(datas1.Select(x => x.Level).Average(), 2);
                }
                if (average2 != null && average1 != null)
                {
                    // Static 12.0 and dynamic 15.5 give a drawdown of -3.5; the drawdown stays
                    // null unless both states had kept rows.
                    jiangshen = Math.Round(average2.Value - average1.Value, 2);
                }

                datas.Add(new FlowCodeData()
                {
                    Code = code,
                    Date = date,
                    DynamicWater = average1,
                    StaticWater = average2,
                    SubWater = jiangshen
                });
            }
            return datas;
        }
        /// <summary>
        /// Builds one values tuple per item in the column order code, date, static, dynamic,
        /// drawdown, with NULL for missing levels.
        /// </summary>
        private async Task SaveFlowRealTimeJob(List<FlowCodeData> datas)
        {
            //写入数据库
            List<string> insertSqls = new List<string>();
            foreach (var item in datas)
            {
                // Code and date are quoted as text, with single quotes doubled.
                var sql = "('" + (item.Code ?? "").Replace("'", "''") + "','" + (item.Date ?? "").Replace("'", "''") + "'";
                if (item.StaticWater.HasValue)
                {
                    sql += string.Format(",{0}", item.StaticWater.Value);
                }
                else
                {
                    sql += ",NULL";
                }
                if (item.DynamicWater.HasValue)
                {
                    sql += string.Format(" ,{0}", item.DynamicWater.Value);
                }
                else
                {
                    sql += ",NULL";
                }
                if (item.SubWater.HasValue)
                {
                    sql += string.Format(" ,{0})", item.SubWater.Value);
                }
                else
                {
                    sql += ",NULL)";
                }
                insertSqls.Add(sql);
            }
            var existTable = await _dapperService.ExistTable("数据_统计_水源井水位");
            // When the table is missing nothing is written and no error is raised.
            if (existTable)
            {
                var insertSql = "insert into 数据_统计_水源井水位 (设备编码,统计时间,静水位,动水位,水位降深) values " + string.Join(",", insertSqls);
                await _dapperService.ExecuteAsync(insertSql);
            }
        }

        /// <summary>
        /// 报表-取水许可量报表
        /// </summary>
        public async Task<IEnumerable<SourcePermit>> GetPermit(string name, string waterWorksCode, string waterSourceCode, int year)
        {
            // Lists permit ledger rows that are not deleted; each filter below is added only when
            // its argument is given.
            var sql = @"select ID, 终止时间 EndTime , 起始时间 StartTime , 水源井编码 waterSourceCode, 
                取水点名称 WaterIntakingName,水厂编码 waterWorksCode ,许可证 SourcePermit,许可吨数 TotalTonnage,
                备注 Remark,录入时间 RecordTime from 监控_原水_取水许可台账表 where 是否删除 = 0 ";

            if (!string.IsNullOrWhiteSpace(name))
            {
                // Each text filter is a contains match, since its parameter is wrapped in % below.
                sql = sql + " and 取水点名称 like @name";
            }
            if (!string.IsNullOrWhiteSpace(waterSourceCode))
            {
                sql = sql + " and 水源井编码 like @waterSourceCode";
            }
            if (!string.IsNullOrWhiteSpace(waterWorksCode))
            {
                sql = sql + " and 水厂编码 like @waterWorksCode";
            }
            if (year > 0)
            {
                // Keeps permits whose start year is the given year or later, not just that year.
                sql = sql + string.Format(" and datepart(yy,起始时间) >= {0}", year);
            }

            return await _dapperService.QueryAsync<SourcePermit>(sql, new { name = "%" + name + "%", waterSourceCode = "%" + waterSourceCode + "%", waterWorksCode = "%" + waterWorksCode + "%" });
        }
        #endregion
    }
}
