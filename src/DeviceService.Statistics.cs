/*
 * Aggregates device data for reports and dashboards by assembling SQL Server text from
 * per-device-type table names and running it through _dapperService. Most methods first resolve
 * device-type configuration through _businessService, which supplies the ledger, real-time and
 * statistics table names spliced into the query. Some also add a permission subquery that narrows
 * devices to those a user may see. Results come back as DataTables or typed rows and are folded in
 * memory into response models: per-device time buckets with max, min, average and a qualification
 * rate, hourly run values, status counts, online rates or alarm levels. Status counting depends on
 * GetPriority, which decides whether offline or alarm wins when a device is both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using Panda.ConfCenter;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 获取设备传感器数据比较
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="sensorName">传感器名称</param>
        /// <param name="supplyType">统计类型，若无特殊需求默认:Sub</param>
        /// <param name="dateType">时间范围类型 year、month、day</param>
        /// <param name="largeTime">大时间范围，多个逗号隔开。时间示例：日:2020/06/23 月:2020/06 年:2020</param>
        /// <param name="smallTime">小时间范围，多个逗号隔开。示例:8,9,10,11,14,15  表示显示8-9，10-11，14-15时间段的数据</param>
        /// <param name="queryInfo">设备编码+设备名称模糊 选填</param>
        /// <param name="orderField">排序字段：Code  EName EShortName</param>
        /// <param name="direction">排序方式：默认asc desc为降序 asc为升序 选填</param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        public async Task<List<EquipmentDataCompare>> GetSensorDataCompare(string deviceType, string sensorName, string supplyType, string dateType,string largeTime, string smallTime, string queryInfo,string orderField,string direction,int userID, bool userAccess)
        {
            // Returns one EquipmentDataCompare per device, each holding one DNameDataCompare
            // bucket per largeTime entry. Two queries feed the same buckets: a timeline of
            // statistics rows, then a per-range alarm ratio.
            List<EquipmentDataCompare> response = new List<EquipmentDataCompare>();
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            string strTimeSql = "";
            string strQuerySql = "";
            // Keeps the caller's range type, because dateType is overwritten in the switch below
            // with the statistics period label, while the qualification-rate switch still needs
            // year, month or day.
            string dateTypeTime = dateType;
            string strOrderSql = "";
            // largeTime must not be null, or Split throws NullReferenceException; Split always
            // yields at least one entry, so every device gets at least one bucket.
            List<string> largetime =largeTime.Split(',').ToList();
            List<string> largetime2 = new List<string>();//大时间段备用
            foreach (var lt in largetime)
            {
                // Slashes become dashes, so yyyy/MM turns into yyyy-MM, the form that the format
                // checks, the SQL date literals and the bucket matching below all expect.
                largetime2.Add(lt.ToString().Replace('/', '-'));
            }

            List<string> smalltime = new List<string>();
            if (!string.IsNullOrEmpty(smallTime))
            {
                List<string> smalltimes = smallTime.Split(',').ToList();
                foreach (var st in smalltimes)
                {
                    // int.Parse drops leading zeros, so 08 becomes 8, and throws FormatException
                    // on non-numeric parts; values are read as start/end pairs, hence the
                    // even-count check.
                    smalltime.Add(int.Parse(st).ToString());
                }
                if (smalltime.Count % 2 != 0)
                {
                    throw new Exception("时段过滤参数模糊！");
                }
            }

            // Falls back to the Sub statistics type when none is given; it reaches SQL as
            // @supplyType.
            if (string.IsNullOrEmpty(supplyType))
            {
                supplyType = "Sub";
            }
            if (string.IsNullOrEmpty(dateType))
            {
                dateType = "日";
            }
            if (!string.IsNullOrEmpty(queryInfo))
            {
                // Fuzzy match on code, full name or short name; the value is bound at query time
                // as @queryInfo wrapped in percent signs.
                strQuerySql = " and (编码 like @queryInfo OR 设备名称 like @queryInfo OR 设备简称 like @queryInfo)";
            }
;
            if (userID > 0 && userAccess)
            {
                // The permission SQL is spliced in as a subquery of allowed codes; a blank result
                // leaves the device list unrestricted.
                var sql = await _businessService.GetPermissionSql(userID, "", 0);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    strQuerySql += " and 编码 in (" + sql + ")";
                }
            };
            // Allowed sort columns, compared after trimming and lowercasing; orderField itself
            // reaches SQL in its original spelling.
            string[] str = new string[] { "eshortname", "code", "ename" };
            if (string.IsNullOrEmpty(orderField))
            {
                orderField = "EShortName";
            }
            else if (!str.Contains(orderField.Trim().ToLower()))
            {
                throw new Exception("不支持该字段排序");
            }
            if (string.IsNullOrEmpty(direction))
            {
                direction = "asc";
            }
            if (direction.Trim().ToLower() != "desc" && direction.Trim().ToLower() != "asc")
            {
                throw new Exception("排序顺序有误!");
            }
            // Secondary sort key applied after time, e.g. ' EShortName asc '.
            strOrderSql = " " + orderField + " " + direction + " ";
            // Supplies AccountTableName, the device ledger that every time slot is crossed with,
            // and StatisticTableName, the source of the values.
            IotDeviceTypeConfig config = await this._businessService.GetSelfDeviceTypeConfig(deviceType, "");
      
            // Each branch validates largeTime and builds a UNION of timeline SELECTs over the type
            // P numbers of master..spt_values. It then sets dateType to the statistics period one
            // level finer than the range: months for a year, days for a month, hours for a day.
            switch (dateType)
            {
                case "year":
                    dateType = "月";
                    // The pattern is unanchored, so the length test is what rejects extra
                    // characters.
                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\d{4}");
                    //时间过滤
                    foreach (var lt in largetime2)
                    {
                        if (!reg.IsMatch(lt) || lt.Length != 4)
                        {
                            throw new Exception("时间格式有误,LargeTime参数请精确到年");
                        }
                        // Each smallTime pair is a start and end month. For example, year Y with
                        // pair 3,5 yields Y-03, Y-04 and Y-05, from CONVERT style 120 cut to seven
                        // characters.
                        for (int i = 0; i < smalltime.Count; i += 2)
                        {
                            strTimeSql = strTimeSql + " SELECT SUBSTRING(CONVERT(varchar,DATEADD(Month,number,'" + lt + "-" + smalltime[i] + "-01'),120),1,7) AS 日期                                                                               \n                                     FROM master..spt_values WHERE TYPE = 'P' \n\t\t\t\t\t\t\t\t     AND  DATEADD(Month,number,'" + lt + "-" + smalltime[i] + "-01') <= '" + lt + "-" + smalltime[i + 1] + "-01' union";
                        }
                    }
                    break;
                case "month":
                    dateType = "日";
                    reg = new System.Text.RegularExpressions.Regex(@"\d{4}-\d{2}");
                    //时间过滤
                    foreach (var lt in largetime2)
                    {
                        if (!reg.IsMatch(lt) || lt.Length != 7)
                        {
                            throw new Exception("时间格式有误,LargeTime参数请精确到月");
                        }
                        // Lists the whole month day by day, up to the last day found by adding a
                        // month to the first and subtracting a day; month ranges cover the full
                        // month regardless of smallTime.
                        strTimeSql = strTimeSql + @"  SELECT SUBSTRING(CONVERT(varchar,DATEADD(Day,number,'" + lt + @"-01'),120),1,10) AS 日期                                                                               
                                     FROM master..spt_values WHERE TYPE = 'P' 
                                     AND DATEADD(Day, number,'" + lt + @"-01') <= substring(convert(varchar, DATEADD(Day, -1, DATEADD(MONTH, 1,  '" + lt + @"-01')), 120), 1, 10) union";
                    }
                    break;
                case "day":
                    dateType = "小时";
                    reg = new System.Text.RegularExpressions.Regex(@"\d{4}-\d{2}-\d{2}");
                    //时间过滤
                    foreach (var lt in largetime2)
                    {
                        if (!reg.IsMatch(lt) || lt.Length != 10)
                        {
                            throw new Exception("时间格式有误,LargeTime参数请精确到天");
                        }
                        // Pairs are start and end hours, including the whole end hour: day D with
                        // 8,9 gives D 08 and D 09, from style 120 cut to thirteen characters.
                        for (int i = 0; i < smalltime.Count; i += 2)
                        {
                            strTimeSql = strTimeSql + " SELECT SUBSTRING(CONVERT(varchar,DATEADD(Hour,number,'" + lt + " " + smalltime[i] + ":00:00'),120),1,13) AS 日期                                                                               \n                                     FROM master..spt_values WHERE TYPE = 'P' \n\t\t\t\t\t\t\t\t     AND  DATEADD(Hour,number,'" + lt+ " " + smalltime[i] + ":00:00') <= '"+ lt + " " + smalltime[i + 1] + ":59:59' union";
                        }
                    }
                    break;
                default:
                    throw new Exception("DateType参数有误!应为year、month、day");
            }
            // Drops the trailing 'union' of the last fragment. Year and day ranges need at least
            // one smallTime pair; otherwise the string is empty and Substring throws
            // ArgumentOutOfRangeException.
            strTimeSql = strTimeSql.Substring(0, strTimeSql.Length - 5);

            // Every time slot is crossed with every filtered device, so each device gets a row per
            // slot, and the left join leaves Value empty where no statistic exists. The indicator
            // name comes from the configuration table by device type and business indicator. Rows
            // are ordered by time, then by the chosen column.
            strSql.Append(" select t1.日期 Time,t1.编码 Code,t1.设备简称 EShortName,t1.设备名称 EName,t2.统计值 Value from ( select t1.日期,编码,设备名称,设备简称 from (" + strTimeSql + @")t1 cross join " + config.AccountTableName + @" where 1=1 " + strQuerySql + @")t1
                                     left join (select 统计时间,设备编码,统计值,统计值发生时间
                                     from " + config.StatisticTableName + @" where 统计类型 = @supplyType and 统计周期 = '" + dateType + @"' and 指标名称 = (select distinct 指标名称 from 配置_设备指标配置表 where 设备类型 = @deviceType and 业务指标 = @sensorName ) 
                                     ) t2 on t1.日期 = t2.统计时间 and t1.编码 = t2.设备编码  order by t1.日期," + strOrderSql + @" ");

            // Reads through DBType.Read; the anonymous object binds @queryInfo, @supplyType,
            // @deviceType and @sensorName.
            DataTable tableSearchInfoDt = await this._dapperService.QueryAsync(strSql.ToString(),
                new { queryInfo = "%" + queryInfo + "%", supplyType, deviceType, sensorName }, null, null, DBType.Read);

            foreach (DataRow dr in tableSearchInfoDt.Rows)
            {
                // Groups rows by code with a linear search. The first row for a code creates the
                // model and one empty bucket per large time, in the caller's order.
                EquipmentDataCompare model = response.Find(a => a.Code == DBTool.ToString(dr["Code"]));
                if (model == null)
                {
                    model = new EquipmentDataCompare();
                    model.Code = DBTool.ToString(dr["Code"]);
                    model.EName = DBTool.ToString(dr["EName"]);
                    model.EShortName = DBTool.ToString(dr["EShortName"]);
                    model.dNameDataList =new List<DNameDataCompare>();
                    foreach (var rl in largetime2)
                    {
                        DNameDataCompare timeData = new DNameDataCompare();
                        timeData.Time = rl;
                        model.dNameDataList.Add(timeData);
                    }
                    response.Add(model);
                }
                // A row joins the bucket whose large time its slot string contains, e.g. slot D 08
                // contains D. With duplicate large times, the first such bucket takes all rows.
                var pdata = model.dNameDataList.Find(a => DBTool.ToString(dr["Time"]).Contains(a.Time));
                NameData nameData = new NameData();
                nameData.Time = DBTool.ToString(dr["Time"]);
                nameData.Value = DBTool.ToDouble(dr["Value"], 0);
                pdata.NameData.Add(nameData);
            }



            //计算组数据的最大、最小、平均值
            double? max_pv = 0;
            double? min_pv = -9999;
            double? avg_pv = 0;

            foreach (EquipmentDataCompare res in response)
            {
                foreach (DNameDataCompare timedata in res.dNameDataList)
                {
                    // max restarts at 0 for every bucket, so a bucket of only negative values
                    // reports a max of 0; min starts at the bucket's first value.
                    max_pv = 0;
                    min_pv = timedata.NameData[0].Value;
                    avg_pv = 0;
                    foreach (NameData ndata in timedata.NameData)
                    {
                        if (ndata.Value != null)
                        {
                            if (ndata.Value > max_pv && max_pv != null)
                            {
                                max_pv = ndata.Value;
                            }
                            if (ndata.Value < min_pv && min_pv != null)
                            {
                                min_pv = ndata.Value;
                            }
                            // Null values are left out of the sum but still counted in the divisor
                            // below.
                            avg_pv = avg_pv + ndata.Value;
                        }
                    }
                    timedata.Max_PV = max_pv.Value;
                    timedata.Min_PV = min_pv.Value;
                    // Example: values 3, -1, 5 give max 5, min -1 and average 7/3 rounded to
                    // 2.333; values 3, null, 6 give an average of 9/3 = 3.
                    timedata.Avg_PV = Math.Round(avg_pv.Value / timedata.NameData.Count, 3);
                }
            }

            //计算此时间段内数据的合格率
            string strSql2 = "";
            // Switches on the original range type to build one alarm-ratio SELECT per large time,
            // and per smallTime pair for year and day. Each SELECT is tagged with its large time
            // so its rate lands in the matching bucket.
            switch (dateTypeTime)
            {
                case "year":
                    foreach (var lt in largetime2)
                    {
                        for (int i = 0; i < smalltime.Count - 1; i += 2)
                        {
                            // nogood is the number of seconds the sensor spent in alarm divided by
                            // the window length in seconds. Only alarms that start and end inside
                            // the window are summed, and open alarms run to GETDATE(). For year Y
                            // with pair 3,5 the window is Y-03-01 00:00:00 to Y-05-31 23:59:59,
                            // with the end day taken from DateTime.DaysInMonth.
                            strSql2 = strSql2 +
                                      $@" select st.CODE,st.ShortName,se.ID,se.ShortName,bjjl.不合格数 / Convert(float,(DATEDIFF(SECOND,'{lt}-{smalltime[i]}-01 00:00:00.000','{lt}-{smalltime[i + 1]}-{DateTime.DaysInMonth(Int32.Parse(lt), Int32.Parse(smalltime[i + 1]))} 23:59:59.000'))) nogood,'{lt}' time 
                                                    from SCADA_Station st left join scada_sensor se on st.id = se.StationID left join 配置_设备指标配置表 zbpz 
                                                    on se.ShortName = zbpz.指标名称
                                                    left join (SELECT SensorID,SUM(DATEDIFF(SECOND,开始时间,ISNull(结束时间,GetDate()))) AS 不合格数 
                                                    	                  FROM 报警_记录表  altertb   
                                                    					  WHERE	 (开始时间 >= '{lt}-{smalltime[i]}-01 00:00:00.000' 	AND  ISNull(结束时间,GetDate()) <= '{lt}-{smalltime[i + 1]}-{DateTime.DaysInMonth(Int32.Parse(lt), Int32.Parse(smalltime[i + 1]))} 23:59:59.000')
                                                    					  GROUP BY SensorID ) as bjjl
                                                    on bjjl.SensorID = se.ID
                                                    where st.LedgerTable = '{config.AccountTableName}'  and zbpz.业务指标 = @sensorName union";
                        }
                    }
                    break;
                case "month":
                    foreach (var lt in largetime2)
                    {
                        // The window ends on the last second of the month, one month after the
                        // first day minus a second, e.g. yyyy-06 ends at yyyy-06-30 23:59:59.
                        var time = Convert.ToDateTime(lt + "-01 00:00:00");
                        time = time.AddMonths(1);
                        time = time.AddSeconds(-1);
                        var time2 = time.ToString("yyyy-MM-dd HH:mm:ss.000");
                        strSql2 = strSql2 +
                               $@" select st.CODE,st.ShortName,se.ID,se.ShortName,bjjl.不合格数 / Convert(float,(DATEDIFF(SECOND,'{lt}-01 00:00:00.000','{time2}'))) nogood,'{lt}' time 
                                                    from SCADA_Station st left join scada_sensor se on st.id = se.StationID left join 配置_设备指标配置表 zbpz 
                                                    on se.ShortName = zbpz.指标名称
                                                    left join (SELECT SensorID,SUM(DATEDIFF(SECOND,开始时间,ISNull(结束时间,GetDate()))) AS 不合格数 
                                                    	                  FROM 报警_记录表  altertb   
                                                    					  WHERE	 (开始时间 >= '{lt}-01 00:00:00.000' 	AND  ISNull(结束时间,GetDate()) <= '{time2}')
                                                    					  GROUP BY SensorID ) as bjjl
                                                    on bjjl.SensorID = se.ID
                                                    where st.LedgerTable = '{config.AccountTableName}'  and zbpz.业务指标 = @sensorName union";
                    }
                    break;
                case "day":
                    foreach (var lt in largetime2)
                    {
                        for (int i = 0; i < smalltime.Count - 1; i += 2)
                        {
                            // Hour pairs cover whole hours, from start:00:00 to end:59:59,
                            // matching the hourly slots of the first query.
                            strSql2 = strSql2 +
                                      $@" select st.CODE,st.ShortName,se.ID,se.ShortName,bjjl.不合格数 / Convert(float,(DATEDIFF(SECOND,'{lt} {smalltime[i]}:00:00.000','{lt} {smalltime[i + 1]}:59:59.000'))) nogood,'{lt}' time 
                                                    from SCADA_Station st left join scada_sensor se on st.id = se.StationID left join 配置_设备指标配置表 zbpz 
                                                    on se.ShortName = zbpz.指标名称
                                                    left join (SELECT SensorID,SUM(DATEDIFF(SECOND,开始时间,ISNull(结束时间,GetDate()))) AS 不合格数 
                                                    	                  FROM 报警_记录表  altertb   
                                                    					  WHERE	 (开始时间 >= '{lt} {smalltime[i]}:00:00.000' 	AND  ISNull(结束时间,GetDate()) <= '{lt} {smalltime[i + 1]}:59:59.000')
                                                    					  GROUP BY SensorID ) as bjjl
                                                    on bjjl.SensorID = se.ID
                                                    where st.LedgerTable = '{config.AccountTableName}'  and zbpz.业务指标 = @sensorName union";
                        }
                    }
                    break;
            }
            if (strSql2 != "")
            {
                // Removes the trailing 'union' of the last fragment.
                strSql2 = strSql2.Remove(strSql2.Length - 5, 5);
            }

            // Only @sensorName is bound here, and the call omits the DBType.Read argument passed
            // to the first query.
            DataTable recData = await this._dapperService.QueryAsync(strSql2,
                new { sensorName });
       
            foreach (DataRow dr in recData.Rows)
            {
                // Rows for stations outside the first result are ignored. Several rows can share a
                // code and time, from several pairs for one large time or several matching
                // sensors; each overwrites Good_Rate, so the last row read wins.
                EquipmentDataCompare model = response.Find(a => a.Code == DBTool.ToString(dr["CODE"]));
                if (model != null)
                {
                    var alm = model.dNameDataList.Find(a => a.Time == DBTool.ToString(dr["time"]));
                    // Good_Rate is the alarm-free share as a percentage: nogood 0.0125 gives (1 -
                    // 0.0125) * 100 = 98.75.
                    alm.Good_Rate = Math.Round((1 - DBTool.ToDouble(dr["nogood"], 0))*100, 2);
                }
            }
            return response;
        }

        /// <summary>
        /// 报表服务 获取设备运行时长
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="code"></param>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<List<NameData>> GetRunHourDataReport(string accountName, string code, string name, string type)
        {
            // Returns one NameData per distinct hourly statistics time for the listed devices,
            // over today and the two previous days.
            List<NameData> response = new List<NameData>();
            if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(name) ||  string.IsNullOrWhiteSpace(type) )
            {
                throw new Exception("参数缺失");
            }
            // accountName is looked up as a device type, and its ledger and statistics table names
            // are spliced into the query.
            IotDeviceTypeConfig config = await this._businessService.GetSelfDeviceTypeConfig(accountName, "");

            // @codes receives the comma-split code array below, so the IN clause takes a parameter
            // list.
            string codeSql = " and 设备编码 in @codes";
            // Only non-deleted stations, ledger rows, address schemes and address entries
            // contribute, and the statistics table is read with nolock.
            string sql = @" select ISNULL(T.设备简称,T.设备名称) 设备名称,名称,DecimalPoint,设备编码,指标名称,统计时间,统计值 from 配置_物联设备类型配置表 A join
                      SCADA_Station B on A.台账表名 = B.LedgerTable
                      join " + config.AccountTableName + @" T on B.Code = T.编码
                      join PointAddress C on B.AddrSchemeID = C.ID
                      join PointAddressEntry D on C.ID = D.版本ID
                      left join SCADA_SensorType ST on ST.ID = D.传感器类型ID
					  join "+ config.StatisticTableName + @" E with(nolock) on B.CODE = E.设备编码 and D.名称 = E.指标名称 
                      where 1=1 " + codeSql + @" and ISNULL(B.是否删除,0)=0 and ISNULL(T.是否删除,0)=0 and ISNULL(C.FIsDelete,0)=0 and ISNULL(D.是否删除,0)=0 
                      and 指标名称 = @name and 统计类型 = @type and 统计周期='小时'";
            // In these format strings 00 and 23 are copied as literal text, giving bounds
            // 'yyyy-MM-dd 00' two days back and 'yyyy-MM-dd 23' today, compared with the hourly
            // 统计时间 values.
            sql=sql+ $" and (统计时间>= '{DateTime.Now.AddDays(-2) :yyyy-MM-dd 00}' and 统计时间 <= '{DateTime.Now :yyyy-MM-dd 23}' )";
            DataTable tableSearchInfoDt = await this._dapperService.QueryAsync(sql,
              new { codes = code.Split(','), name, type }, null, null, DBType.Read);
            // The query has no ORDER BY, so entries follow the order the database returns.
            foreach (DataRow dr in tableSearchInfoDt.Rows)
            {
                string _time =DBTool.ToString(dr["统计时间"]);
                int point = (DBTool.ToInt(dr["DecimalPoint"]));
                // Rows from different devices with the same hour collapse into one entry, and rows
                // with an empty time are skipped. The second branch overwrites the value, so the
                // last row read for an hour supplies it, rounded to that row's DecimalPoint
                // digits.
                var alm = response.Find(a => a.Time == _time);
                if (alm == null && _time != "")
                {
                    alm = new NameData();
                    alm.Time = DBTool.ToString(dr["统计时间"]);
                    alm.Value = Math.Round(DBTool.ToDouble(dr["统计值"], 0), point);
                    response.Add(alm);
                }
                if (alm != null && _time != "")
                {
                    alm.Time = DBTool.ToString(dr["统计时间"]);
                    alm.Value = Math.Round(DBTool.ToDouble(dr["统计值"], 0),point);
                }
            }
            return response;
        }



        /// <summary>
        /// 动力设备/照明箱/插座箱/指示灯
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<DeviceTotal> DevicesStatisAnalysis(DeviceStatisSearch search)
        {
            // search.param lists the device types to count, each with its own filter parameters.
            if (!search.param.Any()) throw new Exception("请选择需要查询的设备类型");
            
            var deviceTypes = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(string.Join(",", search.param.Select(w => w.deviceType)), "");
         
            if (!deviceTypes.Any()) throw new Exception("设备类型不存在");
            var status = new DeviceTotal();
            var authSql = "";
            if (search.userAccess && search.userID > 0)
            {
                var sql = await _businessService.GetPermissionSql(search.userID, "", 0);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    // Keeps only stations whose code appears in the 设备编码 column of the permission
                    // subquery.
                    authSql = " INNER JOIN (" + sql + ")u ON sta.Code = u.设备编码";
                }
            }
            var queryDeviceSql = await GetQuerySql(search.queryFields, search.queryInfo);
         
            var sqlStrArry = new List<string>();
            // One SELECT per configured type, using that type's ledger and real-time tables and
            // the where clause from its matching search.param entry. Missing online or alarm flags
            // read as 0. Focus is the attention row id for search.userID, or 0 when there is none.
            foreach (var item in deviceTypes)
            {
                var deviceWerSql = DeviceSql.GetDeviceQueryWhere(search.param.FirstOrDefault(w => w.deviceType == item.DeviceType).queryWhereParams);
                sqlStrArry.Add($@"SELECT ISNULL(是否在线,0) AS IsOnline,ISNULL(是否报警,0) AS Alarm,ISNULL(saa.Id,0) AS Focus
                                   FROM {item.AccountTableName} t1
                                   LEFT JOIN {item.RealTimeTableName} rdata ON rdata.设备编码=t1.编码
                                   INNER JOIN SCADA_Station sta ON sta.Code = t1.编码
                                    {authSql}
                                   LEFT JOIN SCADA_StationAttention saa ON sta.Id = saa.StationID AND UserId={search.userID}
                                   WHERE ISNULL(t1.是否删除,0)=0 " + queryDeviceSql + deviceWerSql);
            }
            // UNION ALL keeps every row, so Sum below counts all rows returned.
            var queryStatusSql = string.Join(" UNION ALL ", sqlStrArry);
           
            DataTable data = await _dapperService.QueryAsync(queryStatusSql, new { fuzzywSearch = $"%{search.queryInfo}%" });
         
            // When GetPriority returns 离线, offline outranks alarm; otherwise alarm outranks
            // offline. A device that is offline and alarming therefore counts as Offline in the
            // first case and as Alarm in the second. Each row falls in exactly one of Offline,
            // Alarm and Normal, so those three add up to Sum.
            var imPriority = await GetPriority() == "离线";
            status.Sum = data.Rows.Count;
            foreach (DataRow r in data.Rows)
            {
                if (imPriority)
                {
                    if (DBTool.ToInt(r["IsOnline"]) == 0)
                    {
                        status.Offline++;
                    }
                    else if (DBTool.ToInt(r["Alarm"]) == 1)
                    {
                        status.Alarm++;
                    }
                    else
                    {
                        status.Normal++;
                    }
                }
                else
                {
                    if (DBTool.ToInt(r["Alarm"]) == 1)
                    {
                        status.Alarm++;
                    }
                    else if (DBTool.ToInt(r["IsOnline"]) == 0)
                    {
                        status.Offline++;
                    }
                    else
                    {
                        status.Normal++;
                    }
                }
                // Focus is counted independently of the three status classes.
                if (DBTool.ToInt(r["Focus"]) > 0)
                {
                    status.Focus++;
                }
            }
            return status;
        }
        /// <summary>
        /// Counts devices and online devices per type in one UNION ALL query and derives the
        /// overall online rate; deviceTypes is a comma-separated list resolved to configurations.
        /// </summary>
        public async Task<DeviceOnLineStat> GetDeviceOnLineStat(string deviceTypes, int userID, bool userAccess)
        {
            if (string.IsNullOrWhiteSpace(deviceTypes))
            {
                throw new Exception("请输入设备类型!");
            }
            List<IotDeviceTypeConfig> configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(deviceTypes, "");
            if (configs == null || configs.Count <= 0)
            {
                throw new Exception("设备类型不存在!");
            }
            string whereSql = "";

            if (userID > 0 && userAccess)
            {
                var sql = await _businessService.GetPermissionSql(userID, "", 0);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    // Applied to every per-type query, limiting ledger codes to the permission
                    // subquery.
                    whereSql = "  where a.编码 in (" + sql + ")";
                }
            }


            List<string> dataSql = new List<string>();
            // Each type yields one row: the ledger row count, the sum of real-time online flags
            // and the type name. Devices without a real-time row are counted, but SUM skips their
            // null flag.
            configs.ForEach(a => dataSql.Add(@" select count(a.编码) as 'Count',sum(b.是否在线) as 'OnLine','" + a.DeviceType + @"' as 'DeviceType' from " + a.AccountTableName + @" a
                                left join " + a.RealTimeTableName + @" b
                                on a.编码 = b.设备编码 " + whereSql));
            DeviceOnLineStat result = new DeviceOnLineStat();
            result.data = (List<DonlineData>) await _dapperService.QueryAsync<DonlineData>(String.Join("\nUNION ALL\n", dataSql));
            result.count = result.data.Sum(a => DBTool.ToInt(a.Count));
            // Example: 7 of 10 online in one type and 3 of 5 in another give count 15 and rate
            // 10/15 ≈ 0.667. With no devices the rate is set to 0, avoiding division by zero.
            if (result.count > 0)
            {
                result.onlineRate = result.data.Sum(a => DBTool.ToInt(a.OnLine)) / (double)result.count;
            }
            else
            {
                result.onlineRate = 0;
            }
            return result;
        }

        /// <summary>
        /// 设备管理-设备台账-动力设备/照明箱/指示灯/
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<PagedList<DeviceInfo>> GetDeviceRealInfo(DeviceRealInfoSearch search)
        {
            if (!search.param.Any()) throw new Exception("请选择需要查询的设备类型");
            // Each search entry becomes a DeviceNorm carrying the device type, its code, whether
            // children are wanted and which indicators to fetch.
            var deviceTypeList = search.param.Select(w =>
                new DeviceNorm
                {
                    deviceType = w.deviceType,
                    deviceCode = w.deviceCode,
                    getChild = w.getChild,
                    normName = w.normName,
                    otherNorm = w.otherNorms
                });
            var Indicators = await GetDeviceConf(deviceTypeList);
            if (!Indicators.Any()) throw new Exception("设备指标不存在");
            // Configurations are loaded only for the distinct device types that have indicators,
            // not for every requested type.
            var conf = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(string.Join(",", Indicators.Select(w => w.deviceType).Distinct()), "");
            List<IotDeviceTypeConfig> deviceTypes = conf;
            List<DeviceRelationship> Device = new List<DeviceRelationship>();
            // With isTileDeviceType the types come back as a flat list that merely records each
            // parent type; otherwise relationships are built from root types.
            if (search.isTileDeviceType)
            {
                Device = deviceTypes.Select(x =>
                    new DeviceRelationship()
                    { 
                        DeviceType = x.DeviceType,
                        AccountTableName = x.AccountTableName,
                        GroupName = x.GroupName,
                        PDeviceType = x.ParentDeviceType }).ToList();
            }
            else
            {
                // A type counts as a root when it has no parent or its parent is not among the
                // loaded configurations, so a partial selection of types still has starting
                // points.
                foreach (var item in deviceTypes.Where(w => string.IsNullOrWhiteSpace(w.ParentDeviceType) || !deviceTypes.Any(x=>x.DeviceType == w.ParentDeviceType)))
                {
                    GetDeviceRelationship(item.DeviceType, null, Device, deviceTypes);
                }
            }

            var authSql = "";
            if (search.userAccess && search.userID > 0)
            {
                var sql = await _businessService.GetPermissionSql(search.userID, "", 0);
                if (!string.IsNullOrWhiteSpace(sql))
                {
                    // The fragment joins on alias t1, so it only fits queries that name the ledger
                    // table t1.
                    authSql = "inner join (" + sql + ")u on t1.编码 = u.设备编码";
                }
            }
            // The same priority value feeds both the status SQL and GetDeviceData.
            var priority = await GetPriority();
            var statusSql = await GetStatusSql(search, priority);
            return await GetDeviceData(Device, deviceTypes, Indicators, search, authSql, statusSql,priority);
        }

        /// <summary>
        /// Reports, for each given code, the highest live alarm level among the station itself and
        /// its direct children.
        /// </summary>
        public async Task<List<ValueName>> GetAlarmRealLevelInfo(List<string> deviceCodes)
        {
            // The derived table pairs each parent code with each direct child's code and with its
            // own code, so exactly one level of children rolls up. Codes with no live alarm on
            // themselves or those children are absent from the result.
            var sql = @"select sta.pcode as code,max(报警等级) as level from(
                           select psta.code as pcode,csta.code 
                           from SCADA_Station psta
                           inner join SCADA_Station csta on psta.Id = csta.pid
                           union all
                           select sta.code as pcode,sta.code 
                           from  SCADA_Station sta)sta
                           inner join 报警_记录表_实时表 alarm  with(nolock) on sta.code = alarm.code
                           where sta.pcode in @codes
                           group by sta.pcode";
            // Level 2 maps to 紧急 and any other maximum to 普通; e.g. a child at level 2 and the
            // parent at level 1 give max 2, so the parent reads 紧急.
            return (await _dapperService.QueryAsync(sql, new { codes = deviceCodes.ToArray() })).AsEnumerable()
                .Select(w => new ValueName()
                {
                    Name = w["code"].ToString(),
                    Value = w["level"].ToString() == "2" ? "紧急" : "普通"
                }).ToList();
        }
    }
}
