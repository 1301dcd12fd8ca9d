/*
 * Builds sensor and device history reports from SQL run through _dapperService. GetScadaHistoryNew
 * gathers per-sensor metadata and alarm spans. It can optionally compute mean, standard deviation
 * and percentile fences to split readings into normal and abnormal, and it thins the series by a
 * zoom-dependent step. EquipmentDataReport validates a request, pages the device codes, unions one
 * statistics query per indicator and folds the rows into device, indicator and date levels with
 * min, max, average and good rate. The other three methods either rewrite the indicator list or
 * loop over sub-queries, reusing that path or a last-reading-per-period query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
	public partial class DeviceService : IDeviceService, IScopedAutoDIable
	{
		/// <summary>
		/// Returns one HisSensorValue per sensor found by the alarm query. Both the alarm query and
		/// the final history query must return rows, or an exception is thrown. sensorIds is a
		/// delimited list converted with ToStringArray for every query.
		/// </summary>
		public async Task<List<HisSensorValue>> GetScadaHistoryNew(string sensorIds, string startTime, string endTime, string zoom, bool ignoreOutliers)
		{
			List<HisSensorValue> infos = new List<HisSensorValue>();
			sensorIds = sensorIds.Trim();
			// Missing bounds default to a far-past start and to the current local time, so an
			// empty range means everything up to now.
			if (string.IsNullOrEmpty(startTime))
			{
				startTime = "1900-01-01 00:00:00";
			}
			if (string.IsNullOrEmpty(endTime))
			{
				endTime = DateTime.Now.ToString().ToDateString("yyyy-MM-dd HH:mm:ss");
			}

			string sql = "";

			#region 获取报警历史

			string sqlAlart = AlarmSql.Get_HistoryAlart();
			// Each row pairs a sensor's metadata with at most one alarm span, so a sensor with
			// several alarms appears in several rows, which the lookup below merges.
			var dataStationSensor = await _dapperService.QueryAsync(sqlAlart, new { startTime, endTime, sensorIds = sensorIds.ToStringArray() });
			if (dataStationSensor == null || dataStationSensor.Rows.Count == 0) { throw new Exception("未查询到Sensor相关数据！"); }
			foreach (DataRow dr in dataStationSensor.Rows)
			{
				string sid = DBTool.ToString(dr["ID"]);
				string alertName = DBTool.ToString(dr["AlertName"]);
				bool hasAlarm = false;
				AlarmHisList alarmHisList = new AlarmHisList();
				if (!string.IsNullOrWhiteSpace(alertName))
				{
					hasAlarm = true;
					alarmHisList.AlarmInfo = alertName;
					alarmHisList.AlarmInfo = DBTool.ToString(dr["ValueType"]);
					alarmHisList.StartTime = DBTool.ToString(dr["StartTime"]);
					alarmHisList.EndTime = DBTool.ToString(dr["EndTime"]);
				}

				// The first row for a sensor creates its entry with metadata, and later rows only
				// append to its alarm list, so infos keeps the order of first appearance.
				HisSensorValue hisSensor = infos.Find(e => e.sensorID == sid);
				if (hisSensor == null)
				{
					HisSensorValue hs = new HisSensorValue();
					hs.sensorID = sid;
					hs.decimalPoint = dr["DecimalPoint"].ToInt();
					hs.unit = DBTool.ToString(dr["Unit"]);
					// The sensor name prefers ShortName and falls back to Name, while the station
					// name prefers stationName and falls back to stationShortName.
					hs.sensorName = string.IsNullOrWhiteSpace(DBTool.ToString(dr["ShortName"])) ? DBTool.ToString(dr["Name"]) : DBTool.ToString(dr["ShortName"]);
					hs.stationName = string.IsNullOrWhiteSpace(DBTool.ToString(dr["stationName"])) ? DBTool.ToString(dr["stationShortName"]) : DBTool.ToString(dr["stationName"]);
					hs.stationCode = DBTool.ToString(dr["staCode"]);
					hs.upFrequency = dr["采集频度"].ToInt();
					hs.sensorValue = new List<HisSensorItem>();
					hs.alarmHisLists = new List<AlarmHisList>();
					if (hasAlarm) { hs.alarmHisLists.Add(alarmHisList); }
					infos.Add(hs);
				}
				else
				{
					hisSensor.alarmHisLists.Add(alarmHisList);
				}
			}
			#endregion

			sql = ScadaSql.Get_SensorHistory();
			if (ignoreOutliers)
			{
				// Wraps the history query as a subquery so the database returns mean, standard
				// deviation and row count per sensor over the same range and sensors; both outlier
				// tests below use these.
				var countSql = "SELECT SensorID, AVG(PV) avgPV, STDEV(PV) jfcPV, COUNT(SensorID) num FROM (" + sql + ") t GROUP BY SensorID";
				var allDataSensor = await _dapperService.QueryAsync<HisSensorLineM>(countSql, new { startTime, endTime, sensorIds = sensorIds.ToStringArray() });
				if (!allDataSensor.Any()) { throw new Exception("未查询到历史数据！"); }
				foreach (var dr in allDataSensor)
				{
					// Statistics for sensors not returned by the alarm query are ignored.
					var curHisSensor = infos.Find(e => e.sensorID == DBTool.ToString(dr.SensorID));
					if (curHisSensor != null)
					{
						curHisSensor.AVGData = Math.Round(dr.avgPV, curHisSensor.decimalPoint);
						curHisSensor.StandardDeviationData = Math.Round(dr.jfcPV, curHisSensor.decimalPoint);

						//排序后，取中间position1和position2对应的值
						var position1 = (int)Math.Ceiling(dr.num.ToInt() * 3 / 100.0);
						// position1 and position2 are the 3rd and 97th percentile ranks, rounded
						// up. With 200 rows they are ceil(6)=6 and ceil(194)=194. Get_midSQL runs
						// once per sensor with these ranks.
						var position2 = (int)Math.Ceiling(dr.num.ToInt() * 97 / 100.0);
						var midSql = ScadaSql.Get_midSQL();
						var midDataSensor = await _dapperService.QueryAsync<HisSensorLine2M>(midSql, new { startTime, endTime, sensorIds = new[] { dr.SensorID }, position1, position2 });
						if (midDataSensor.Any() && midDataSensor.Count() >= 2)
						{
							// The first returned row is taken as the low percentile value and the
							// second as the high one, so the query's row order matters.
							double position1Val = Math.Round(midDataSensor.ElementAt(0).PV, curHisSensor.decimalPoint);
							double position2Val = Math.Round(midDataSensor.ElementAt(1).PV, curHisSensor.decimalPoint);
							// With values 10 and 30, subVal is 20, giving fences 10 - 30 = -20 and
							// 30 + 30 = 60. A zero spread sets both fences to 0.
							double subVal = Math.Round(position2Val - position1Val, curHisSensor.decimalPoint);
							//中间值（1.5的四分之一原则的实现）
							curHisSensor.QuarterData = subVal == 0 ? 0 : (position1Val - 1.5 * subVal);
							curHisSensor.HQuarterData = subVal == 0 ? 0 : (position2Val + 1.5 * subVal);
						}
						else
						{
							// With fewer than two percentile rows, both fences equal the average.
							curHisSensor.QuarterData = curHisSensor.AVGData;
							curHisSensor.HQuarterData = curHisSensor.AVGData;
						}
					}
				}
			}

			//数据抽稀
			sql += " order by pt";
			if (!string.IsNullOrEmpty(zoom))
			{
				int step = 0;
				// day counts whole days between the bounds, so a 23-hour range gives 0. Wider
				// zooms and longer ranges give larger steps: zoom 12h over 3 days gives 10, and an
				// unknown zoom gives 10.
				int day = (Convert.ToDateTime(endTime) - Convert.ToDateTime(startTime)).Days;
				switch (zoom)
				{
					case "1h":
						step = day <= 1 ? 1 : 5;
						break;
					case "4h":
						step = day <= 7 ? 5 : 15;
						break;
					case "12h":
						step = day <= 1 ? 5 : day <= 7 ? 10 : 30;
						break;
					case "1d":
						step = day <= 1 ? 5 : day <= 7 ? 20 : 60;
						break;
					case "1w":
						step = day <= 1 ? 5 : day <= 7 ? 120 : 240;
						break;
					case "1m":
					case "all":
						step = day <= 1 ? 5 : day <= 7 ? 120 : 480;
						break;
					default:
						step = 10;
						break;
				}
				// When zoom is set, the query from Get_timeSQL with this step replaces the ordered
				// history query.
				sql = ScadaSql.Get_timeSQL(step);
			}
			// Rows for sensors not found by the alarm query are skipped.
			var dataSensor = await _dapperService.QueryAsync<HisSensorLine3M>(sql, new { startTime, endTime, sensorIds = sensorIds.ToStringArray() });
			if (!dataSensor.Any()) { throw new Exception("未查询到历史数据！"); }
			foreach (var dr in dataSensor)
			{
				HisSensorValue hisSensor = infos.Find(e => e.sensorID == DBTool.ToString(dr.SensorID));
				if (hisSensor != null)
				{
					string pt = dr.PT.ToDateString("yyyy-MM-dd HH:mm:ss");
					// A row whose formatted time equals the last stored time for the sensor is
					// skipped, so consecutive duplicate timestamps keep only their first row.
					if (hisSensor.sensorValue.Count == 0 || hisSensor.sensorValue[hisSensor.sensorValue.Count - 1].PT != pt)
					{
						HisSensorItem hsi = new HisSensorItem();
						hsi.PT = pt;
						hsi.UploadPT = dr.arrivalTime.ToDateString("yyyy-MM-dd HH:mm:ss");
						// Only positive readings get a value; zero or negative readings leave PV
						// null.
						if (dr.PV > 0)
						{
							hsi.PV = Math.Round(dr.PV, hisSensor.decimalPoint);
						}
						if (ignoreOutliers)
						{
							// When filtering, readings without a value go into neither list.
							if (hsi.PV.HasValue)
							{
								#region 筛异常值-方式1(标准差法)
								// A reading passes when its magnitude is within two standard
								// deviations of the average's magnitude. With average 50 and
								// deviation 5, a reading of 58 passes and 61 does not.
								bool upStd = Math.Abs(Math.Abs(hsi.PV.Value) - Math.Abs(hisSensor.AVGData)) <= (Math.Abs(hisSensor.StandardDeviationData) * 2);
								#endregion

								#region 筛异常值-方式2(1.5的四分之一原则法)
								// Equal fences (fewer than two percentile rows, or no spread) set no quartile limit.
								bool upQuarter = hisSensor.HQuarterData == hisSensor.QuarterData || (hsi.PV.Value <= hisSensor.HQuarterData && hsi.PV.Value >= hisSensor.QuarterData);
								#endregion

								// A reading must pass both tests to count as normal; any other
								// reading goes to sensorAbnormal.
								if (upStd & upQuarter)
								{
									hisSensor.sensorValue.Add(hsi);
								}
								else
								{
									hisSensor.sensorAbnormal.Add(hsi);
								}

							}
						}
						else
						{
							hisSensor.sensorValue.Add(hsi);
						}
					}
				}
			}
			return infos;
		}


		/// <summary>
		/// Returns, for one page of devices of one device type, each requested indicator's
		/// statistic per date. Throws on missing required fields, non-positive page values,
		/// unsupported sort fields or types, or unknown indicator names.
		/// </summary>
		public async Task<PagedList<EquipmentData>> EquipmentDataReport(Q_DeviceReport query)
		{	
			List<EquipmentData> response = new List<EquipmentData>();
			if (string.IsNullOrWhiteSpace(query.AccountName) || query.NameTypeList == null || query.NameTypeList.Count == 0 || string.IsNullOrWhiteSpace(query.DateType) || string.IsNullOrWhiteSpace(query.DateFrom) || string.IsNullOrWhiteSpace(query.DateTo))
			{
				throw new Exception("台账名、指标名称集、日期类型、开始时间和结束时间为必填参数!");
			}
			if (query.pageIndex <= 0 || query.pageSize <= 0)
			{
				throw new Exception("当前页码和每页显示条数不能为空");
			}

			//检查排序字段合法性
			string[] supportSortFields = new[] { "日期", "类型", "设备名称", "设备简称", "编码", "名称", "指标名称", "统计时间", "统计值发生时间", "统计值" };
			// SortFields is later placed directly in the final ORDER BY. Each comma-separated
			// part, after asc and desc are removed in any case, must be one of the listed result
			// columns; for example '日期 desc' is checked as '日期'.
			if (!string.IsNullOrWhiteSpace(query.SortFields))
			{
				foreach (var i in query.SortFields.Split(','))
				{
					var field = i.Replace("asc", "", StringComparison.OrdinalIgnoreCase).Replace("desc", "", StringComparison.OrdinalIgnoreCase).Trim();
					if (!supportSortFields.Contains(field))
					{
						throw new Exception("不支持的排序字段" + field);
					}
				}
			}

			//处理权限
			string codeWhereClause = "";
			string[] deviceCodeArr = new string[0];
			if (!string.IsNullOrWhiteSpace(query.DeviceCode))
			{
				// Device codes arrive comma-separated and become an array parameter for the IN
				// clause.
				deviceCodeArr = query.DeviceCode.Split(',');
				codeWhereClause += " and 编码 in @deviceCodes";
			}
			// Permission filtering applies only with a positive UserID and UserAccess set. The
			// returned SQL fragment limits rows to permitted codes or their children; an empty
			// fragment adds no limit.
			if (query.UserID > 0 && query.UserAccess)
			{
				var devicePer = await _businessService.GetPermissionSql(query.UserID);
				if (!string.IsNullOrWhiteSpace(devicePer)) { codeWhereClause += " and (编码 in (" + devicePer + ") or 父设备编码 in (" + devicePer + "))"; }
			}
			//处理其他查询条件
			string nameWhereClause = "";
			if (!string.IsNullOrWhiteSpace(query.QueryInfo))
			{
				nameWhereClause = " and 设备名称 like @queryInfo";
			}
			string levelWhereClause = "";
			string[] levelArr = new string[0];
			if (!string.IsNullOrWhiteSpace(query.Level))
			{
				levelArr = query.Level.Split(',');
				levelWhereClause = " and 设备等级 in @levels";
			}
			// A single parameter object serves the count, the page and the union query, whose date
			// series and conditions (DateSql.Get_DateTypeSql) read the dates and hour part too.
			var whereParam = new { deviceCodes = deviceCodeArr, queryInfo = "%" + query.QueryInfo + "%", levels = levelArr, query.DateFrom, query.DateTo, query.PartFrom, query.PartTo };

			//获取指定设备类型名的类型定义
			var config = await _businessService.GetSelfDeviceTypeConfig(query.AccountName);

			//确定分页的排序方式 (高优先级:query.sortFieldsAndDirection > 低优先级: 顺序,设备名称)
			string sort = "";
			// Without an explicit order, paging sorts by 顺序 when the account table has that
			// column. User-given fields are checked against the account table's columns rather
			// than a fixed list.
			if (string.IsNullOrWhiteSpace(query.sortFieldsAndDirection))
			{
				if (await _dapperService.ExistColumn(config.AccountTableName, "顺序"))
				{
					sort = "顺序,设备名称";
				}
				else
				{
					sort = "设备名称";
				}
			}
			else
			{
				foreach (var i in query.sortFieldsAndDirection.Split(','))
				{
					var field = i.Replace("asc", "", StringComparison.OrdinalIgnoreCase).Replace("desc", "", StringComparison.OrdinalIgnoreCase).Trim();
					if (!await _dapperService.ExistColumn(config.AccountTableName, field))
					{
						throw new Exception("不支持的排序字段" + field);
					}
				}
				sort = query.sortFieldsAndDirection;
			}

			//确定总记录数
			string codeSql = DeviceSql.Get_DeviceHistory("编码", config.AccountTableName, $" 编码 is not null and (是否删除 is null or 是否删除=0) {codeWhereClause}{nameWhereClause}{levelWhereClause}");
			// totalCount counts every matching device code, regardless of page.
			int totalCount = await _dapperService.QueryCountAsync(codeSql, whereParam);

			//确定设备当前页
			string codePageSql = $"select 编码 from ({_dapperService.GetPageSql(codeSql, sort, query.pageIndex, query.pageSize)}) S";

			//处理日期参数
			var dateTypeSql = DateSql.Get_DateTypeSql(query);
			// Get_DateTypeSql returns the date series SQL first and the statistic condition
			// second.
			string dateSql = dateTypeSql[0];
			string statWhere = dateTypeSql[1];


			List<string> sqlList = new List<string>();
			// Each indicator entry must name a supported statistic type, matched
			// case-insensitively, and, if it names a column, that column must exist in the
			// real-time table. Each entry yields one statement limited to the current page's
			// codes.
			for (int i = 0; i < query.NameTypeList.Count; i++)
			{
				switch (query.NameTypeList[i].Type.ToLower())
				{
					case "first": //求首值
					case "last": //求末值
					case "avg":  //求平均值
					case "sub":  //求差值
					case "sum":  //求总和
					case "max":  //求最大值
					case "min":  //求最小值
					case "stdev": //近似标准偏差
					case "stdevp":  //总体标准偏差
					case "var":		//近似方差
					case "varp":    //总体方差
					case "subh":		//每小时计量变化值
						break;
					default:
						throw new Exception("统计Type仅支持first、last、avg、sum、max、min、stdev、stdevp、var、varp、subh类型!");
				}
				if (!string.IsNullOrEmpty(query.NameTypeList[i].Name))
				{
					if (!await _dapperService.ExistColumn(config.RealTimeTableName, query.NameTypeList[i].Name))
					{
						throw new Exception("指标名称不存在");
					}
				}
				var sql = SensorSql.Get_SensorList(config, query, statWhere, dateSql, codePageSql, query.NameTypeList[i].Type, query.NameTypeList[i].Name);
				sqlList.Add(sql);
			}

			//确定结果排序
			string orderClause = "";
			if (!string.IsNullOrWhiteSpace(query.SortFields))
			{
				orderClause = query.SortFields;
			}
			else
			{
				orderClause = "设备名称,类型,日期";
			}
			// The statements are joined with UNION, which also drops duplicate rows, and sorted by
			// SortFields or else by device name, type and date.
			string allQuerySql = "select * from (" + String.Join(" union ", sqlList) + ") T order by " + orderClause;
			

			DataTable dataTable = await _dapperService.QueryAsync(allQuerySql, whereParam);
			List<string> queryNameList = new List<string>();
			// queryNameList holds each distinct indicator name once, in request order.
			foreach (var item in query.NameTypeList)
			{
				if (!queryNameList.Contains(item.Name))
				{
					queryNameList.Add(item.Name);
				}
			}
			// Alarm counts are kept per indicator entry across rows, since each row adds at most
			// one date.
			Dictionary<DNameData, int> alarmNums = new Dictionary<DNameData, int>();
			foreach (DataRow dr in dataTable.Rows)
			{
				//设备主表信息
				string code = DBTool.ToString(dr["编码"]);
				// Rows fold into device by code, then indicator by display name and type, then
				// date. The first row at each level supplies its descriptive fields.
				EquipmentData equip = response.Find(a => a.Code == code);
				if (equip == null)
				{
					equip = new EquipmentData();
					equip.Code = code;
					equip.EName = DBTool.ToString(dr["设备名称"]);
					equip.EShortName = DBTool.ToString(dr["设备简称"]) == "" ? DBTool.ToString(dr["设备名称"]) : DBTool.ToString(dr["设备简称"]);
					response.Add(equip);
				}

				//指标名称
				string filed = DBTool.ToString(dr["名称"]) == "" ? DBTool.ToString(dr["指标名称"]) : DBTool.ToString(dr["名称"]);
				string type = DBTool.ToString(dr["类型"]);
				DNameData nameData = equip.dNameDataList.Find(a => a.DName == filed && a.DType == type);
				if (nameData == null)
				{
					nameData = new DNameData();
					nameData.DName = filed;
					nameData.DType = type;
					nameData.Unit = dr["Unit"].ToString();
					nameData.DecimalPoint = dr["DecimalPoint"].ToInt();
					equip.dNameDataList.Add(nameData);
				}

				//时间对应的统计值
				int alarmNum = alarmNums.TryGetValue(nameData, out int prevNum) ? prevNum : 0;
				string time = DBTool.ToString(dr["日期"]);
				NameData data = nameData.NameDate.Find(a => a.Time == time);
				if (data == null && time != "")
				{
					data = new NameData();
					data.Time = time;
					data.OccurrenceTime = DBTool.ToString(dr["统计值发生时间"]);
					// Value and thresholds are read only when the display name matches a requested
					// indicator name; otherwise the date is added with no value.
					foreach (var t in queryNameList)
					{
						if (t == filed)
						{
							//数值四舍五入
							if (dr["统计值"] != DBNull.Value)
							{
								data.Value = Math.Round(dr["统计值"].ToDouble(0), nameData.DecimalPoint);
							}
							// The upper limit is checked first, then the lower limit.
							if (!string.IsNullOrWhiteSpace(dr["阀值上限"].ToString()))
							{
								// A value above the upper threshold, or below the lower one,
								// counts one alarm; a blank threshold is not checked.
								if (dr["统计值"].ToDouble() > dr["阀值上限"].ToDouble()){alarmNum += 1; }
							}
							if (!string.IsNullOrWhiteSpace(dr["阀值下限"].ToString()))
							{
								if (dr["统计值"].ToDouble() < dr["阀值下限"].ToDouble()) {alarmNum += 1; }
								break;
							}
							break;
						}
					}
					nameData.NameDate.Add(data);
				}

				

				//compute avgnow min max
				int num = 0;
				double sum = 0;
				double maxNow = 0;
				double? minNow = null;
				double? now = null;
				// Min, max and average are recomputed over all dates of the indicator after each
				// row, and dates without a value are not counted. Values 2, 5 and 8 give min 2,
				// max 8 and average 5.
				for (int j = 0; j < nameData.NameDate.Count; j++)
				{
					now = null;
					if (nameData.NameDate[j].Value != null)
					{
						num++;
						now = Convert.ToDouble(nameData.NameDate[j].Value);
						sum += now.Value;
						maxNow = maxNow < now.Value ? now.Value : maxNow;
						minNow = minNow == null ? now : (minNow.Value > now.Value ? now.Value : minNow.Value);
					}
				}
				nameData.Max_PV = maxNow;
				// Min_PV becomes 0 when no date has a value.
				nameData.Min_PV = minNow == null ? 0 : minNow;
				if (num != 0)
				{
					nameData.Avg_PV = nameData.NameDate.Count > 0 ? Math.Round(sum / num, nameData.DecimalPoint) : 0;
				}
				// Example: one alarm over 4 dates gives 100 - round(25.0) = 75.
				alarmNums[nameData] = alarmNum;
				nameData.Good_Rate = nameData.NameDate.Count > 0 ? 100 - Math.Round(alarmNum * 100 / (nameData.NameDate.Count * 1.0)) : 100;
			}

			// Dates end up in ascending order of their time text.
			response.ForEach(equip =>
			{
				equip.dNameDataList.ForEach(x =>
				{
					if (x.NameDate != null && x.NameDate.Count > 0)
					{
						x.NameDate = x.NameDate.OrderBy(a => a.Time).ToList();
					}
				});
			});

			return new PagedList<EquipmentData>() { list = response, PageIndex = query.pageIndex, PageSize = query.pageSize, TotalCount = totalCount };
		}

		/// <summary>
		/// Maps each requested name through 数据_统计_配置表. For each config row of the device type whose
		/// source list contains the name, a name found in 数据源集 takes the column and type at the
		/// same position in 字段集, written as column.type. The rewritten list then goes through
		/// EquipmentDataReport.
		/// </summary>
		public async Task<PagedList<EquipmentData>> EquipmentDataReportByBack(Q_DeviceReport query)
		{	
			//统计类型转换
			List<NameType> types = new List<NameType>();
			foreach (var name in query.NameTypeList)
			{
				var sql = "SELECT 数据源集 points,字段集 rules FROM 数据_统计_配置表 where 设备类型名 = @accountName and 数据源集 like @sourceName";
				var ddata = await _dapperService.QueryAsync(sql, new { accountName = query.AccountName, sourceName = "%" + name.Name + "%" });
				foreach (DataRow ri in ddata.Rows)
				{
					string[] points = DBTool.ToString(ri["points"]).Split(",");
					string[] rules = DBTool.ToString(ri["rules"]).Split(",");
					// With points 'a,b' and rules 'x.avg,y.max', name 'b' becomes column y with
					// type max. The LIKE match can return rows where the exact name is absent;
					// those rows add the entry unchanged.
					int index = Array.IndexOf(points, name.Name);
					if(index >= 0)
					{
						name.Name = rules[index].Split(".")[0];
						name.Type = rules[index].Split(".")[1];
					}
					// The entry is added once per matching row, and a name with no matching row is
					// not added. Entries are changed in place, so the caller's objects change too.
					types.Add(name);
				}
			}
			query.NameTypeList = types;
			return await EquipmentDataReport(query);
		}

		/// <summary>
		/// 多设备设备历史监测报表: EquipmentDataReport for each device, with the date type and user of the whole request
		/// </summary>
		public async Task<PagedList<EquipmentData>> EquipmentDataReports(Q_DeviceReports querys)
		{
			var result = new PagedList<EquipmentData>() { PageIndex = querys.pageIndex, PageSize = querys.pageSize };
			foreach (var query in querys.q_DeviceReports)
			{
				// The date type, user and access of the whole request overwrite those of every
				// sub-query before it runs. Each sub-query is paged on its own, its list is
				// appended and its total is added.
				query.DateType = querys.DateType;
				query.UserID = querys.UserID;
				query.UserAccess = querys.userAccess;
				var page = await EquipmentDataReport(query);
				result.list.AddRange(page.list);
				result.TotalCount += page.TotalCount;
			}
			return result;
		}

		/// <summary>
		/// 历史数据统一接口: per device and indicator, the last reading of each period (SensorSql.Get_SensorHis) beside the one of the period before
		/// </summary>
		public async Task<PagedList<EquipmentHisData>> EquipmentDataHisReport(Q_DeviceHisReport querys)
		{
			var result = new PagedList<EquipmentHisData>() { PageIndex = querys.pageIndex, PageSize = querys.pageSize };
			foreach (var query in querys.q_DeviceReport)
			{
				// Each sub-query uses its own device type's configuration and passes only the date
				// range as parameters.
				var config = await _businessService.GetSelfDeviceTypeConfig(query.AccountName);
				var rows = (await _dapperService.QueryAsync(SensorSql.Get_SensorHis(config, query, querys.DateType), new { query.DateFrom, query.DateTo })).Rows.Cast<DataRow>();
				var equip = new EquipmentHisData() { Code = query.DeviceCode };
				foreach (var name in query.NameTypeList)
				{
					var nameData = new DNameHisData() { DName = name };
					NameData last = null;
					// Rows are grouped by statistic period in order of first appearance. Within a
					// period, the row with the greatest 采集时间 text is taken, and its value in the
					// indicator column becomes the current reading.
					foreach (var period in rows.GroupBy(r => DBTool.ToString(r["统计时间"])))
					{
						var row = period.OrderByDescending(r => DBTool.ToString(r["采集时间"])).First();
						// If the chosen row has no 采集时间, the period gets a null current reading,
						// which also becomes the previous reading of the next period.
						var curr = row["采集时间"] == DBNull.Value ? null : new NameData() { Time = row["采集时间"].ToDateString(), Value = row[name].ToDoubleNull() };
						// Each period pairs its reading with the previous period's reading, so the
						// first period has none.
						nameData.NameDate.Add(new HisData() { StatTime = period.Key, LastData = last, CurrData = curr });
						last = curr;
					}
					equip.dNameDataList.Add(nameData);
				}
				result.list.Add(equip);
			}
			// TotalCount is the number of sub-queries, not a row count.
			result.TotalCount = result.list.Count;
			return result;
		}
	}
}
