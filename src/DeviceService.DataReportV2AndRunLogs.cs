/*
 * Builds paged device reports from SQL text assembled per device type and run through
 * _dapperService. The reports are: a statistics report grouped per device, indicator and type with
 * max, min, average and in-limit rate; a device-type configuration list; one device's history of
 * selected indicator columns, which the export turns into a spreadsheet; and a paged video channel
 * list. Most query methods first look up the type's table names through
 * _businessService.GetSelfDeviceTypeConfig, then append filter clauses to SQL from the DeviceSql,
 * SensorSql, ScadaSql or VideoSql helpers. GetRunLogHistory and ExportDeviceHistoryInfo both go
 * through the private QueryRunLogHistoryList, so they share its validation, paging and formatting.
 * Invalid input is reported by throwing Exception with a message.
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

	public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
	{
		#region 查询设备数据统计报表
		/// <summary>
		/// 查询设备数据统计报表
		/// </summary>
		/// <returns></returns>
		public async Task<PagedList<EquipmentData>> EquipmentDataReportV2(Q_DeviceReport query)
        {
            #region 参数校验
            // Collects one EquipmentData per distinct 编码 found in the result rows, in the order
            // the rows arrive.
            List<EquipmentData> response = new List<EquipmentData>();
            if (string.IsNullOrWhiteSpace(query.AccountName) || string.IsNullOrWhiteSpace(query.DateType)
                || string.IsNullOrWhiteSpace(query.DateFrom) || string.IsNullOrWhiteSpace(query.DateTo))
            {
                throw new Exception("台账名、指标名称集、日期类型、开始时间和结束时间为必填参数!");
            }
            if (query.pageIndex <= 0 || query.pageSize <= 0)
            {
                throw new Exception("当前页码和每页显示条数不能为空");
            }
            // Whitelist for SortFields; each comma-separated entry must name one of these columns
            // after its direction word is removed.
            string[] orderFields = new string[] { "日期", "类型", "设备名称", "设备简称", "编码", "名称", "指标名称", "统计时间", "统计值发生时间", "统计值"};
            if (!string.IsNullOrWhiteSpace(query.SortFields))
            {
                var sortfields = query.SortFields.Split(',');
                foreach (string fd in sortfields)
                {
                    // Every "asc" and "desc" anywhere in the entry is removed without regard to
                    // case and the rest is trimmed, so "设备名称 DESC" is checked as 设备名称.
                    string sortFields = fd.Replace("asc", "", StringComparison.OrdinalIgnoreCase).Replace("desc", "", StringComparison.OrdinalIgnoreCase).Trim();
                    if (!orderFields.Contains(sortFields))
                    {
                        throw new Exception("不支持的排序字段" + sortFields);
                    }
                }
            }
            #endregion

            #region 确定台账和数据源表
            string codeSql = "";
            string codeWhereClause = "";
            if (!string.IsNullOrWhiteSpace(query.DeviceCode))
            {
                var deviceCodes = query.DeviceCode.Split(',');
                // Each code is wrapped in single quotes with inner quotes doubled, so "A1,B'2"
                // gives " and 编码 in ('A1','B''2')".
                codeWhereClause += " and 编码 in (" + string.Join(",", deviceCodes.Select(a => string.Format("'{0}'", a.Replace("'", "''")))) + ")";
            }

            // The permission filter applies only when UserID is positive and UserAccess is true.
            // The returned text is used as an IN list matched against the device's own code or its
            // parent's code.
            if (query.UserID > 0 && query.UserAccess)
            {
                string strPermission = await _businessService.GetPermissionSql(query.UserID, "", 0);
                if (!String.IsNullOrWhiteSpace(strPermission))
                {
                    codeWhereClause += " and (编码 in (" + strPermission + ") or 父设备编码 in (" + strPermission + "))";
                }
            }

            string nameWhereClause = "";
            if (!string.IsNullOrWhiteSpace(query.QueryInfo))
            {
                // @QueryInfo is bound as "%" + QueryInfo + "%", so this is a contains match on the
                // device name.
                nameWhereClause = " and 设备名称 like @QueryInfo";
            }

            string levelWhereClause = "";
            if (!string.IsNullOrWhiteSpace(query.Level))
            {
                // A comma list "A,B" becomes "A','B", which the next line wraps into ('A','B').
                string levelCodes = query.Level.Replace("'", "''").Replace(",", "','");
                levelWhereClause = " and 设备等级 in ('" + levelCodes + "')";
            }

            var config = await _businessService.GetSelfDeviceTypeConfig(query.AccountName, "");
            // Devices with a null 编码 or a 是否删除 flag other than null or 0 are excluded before any
            // other filter.
            codeSql = DeviceSql.Get_DeviceHistory("设备名称", config.AccountTableName, " 编码 is not null and (是否删除 is null or 是否删除=0) " + codeWhereClause+ nameWhereClause + levelWhereClause);
            // The total counts devices, not report rows, so paging runs over devices and each page
            // can hold several rows per device.
            var totalCount = await this._dapperService.QueryCountAsync(codeSql, new { QueryInfo = "%" + query.QueryInfo + "%" });
            //choose one page device code
            codeSql = "select 编码 from (" + this._dapperService.GetPageSql(codeSql, "编码 asc", query.pageIndex, query.pageSize) + ") S";

            #region 时间条件
            //1. 确定日期
            var result = DateSql.Get_DateTypeSql(query);
            // The first element is used as the date field and the second as the time-range text;
            // both are passed on to every Get_SensorList call.
            string datefield = result[0];
            string start_and_end = result[1];
            #endregion
            #endregion


            #region 执行sql语句
            //2. 根据编号进行查询
            List<string> nameSqlList = new List<string>();
            //2.1 根据列名分开查询
            if (query.NameTypeList != null && query.NameTypeList.Count > 0)
            {
                // One SQL statement is built per requested indicator. Each receives the
                // page-of-codes subquery, so only devices on the current page are read.
                for (int i = 0; i < query.NameTypeList.Count; i++)
                {
                    //2.1.1 校验type参数
                    switch (query.NameTypeList[i].Type.ToLower())
                    {
                        // The lower-cased Type must be one of these values or the method throws;
                        // the original-case value is what goes to Get_SensorList.
                        case "first":
                        case "last":
                        case "avg":
                        case "sub":
                        case "sum":
                        case "max":
                        case "min":
                        case "stdev":
                        case "stdevp":
                        case "var":
                        case "varp":
                        case "subh":
                            break;
                        default:
                            throw new Exception("统计Type仅支持first、last、avg、sum、max、min类型!");
                    }
                    //2.1.2 生成sql语句
                    string nameSql = SensorSql.Get_SensorList(config,query, start_and_end, datefield, codeSql, query.NameTypeList[i].Type, query.NameTypeList[i].Name);
                    nameSqlList.Add(nameSql);
                }
            }
            else
            {
                //2.2 总查询
                string alltype = string.IsNullOrEmpty(query.AllType) ? "Sub" : query.AllType;
                // With no NameTypeList, AllType (default "Sub") is validated the same way and
                // AllName is used as the indicator name.
                switch (alltype.ToLower())
                {
                    case "first":
                    case "last":
                    case "avg":
                    case "sub":
                    case "sum":
                    case "max":
                    case "min":
                    case "stdev":
                    case "stdevp":
                    case "var":
                    case "varp":
                    case "subh":
                        break;
                    default:
                        throw new Exception("统计Type仅支持first、last、avg、sum、max、min类型!");
                }
                string nameSql = SensorSql.Get_SensorList(config,query, start_and_end, datefield, codeSql, alltype, query.AllName);
                nameSqlList.Add(nameSql);
            }
            string orderClause = "";
            if (!string.IsNullOrWhiteSpace(query.SortFields))
            {
                orderClause = query.SortFields;
            }
            else
            {
                // The default order is device name, type, then date. Row order decides the order
                // of devices, indicators and dates in the response.
                orderClause = "设备名称,类型,日期";
            }
            // The per-indicator statements are combined with union, which also drops rows that are
            // identical across them.
            string strSql = "select * from (" + string.Join(" union ", nameSqlList) + ") T order by " + orderClause;
            // DateFrom, DateTo, PartFrom and PartTo are bound here for whatever time clauses the
            // generated SQL contains.
            DataTable dt = await this._dapperService.QueryAsync(strSql,
                new { QueryInfo = "%" + query.QueryInfo + "%", query.DateFrom, query.DateTo, query.PartFrom, query.PartTo });

            #endregion 

            #region 数据包
            //存储报警值范围内name名称
            List<string> NameRangeList = new List<string>();
            // NameRangeList holds the distinct indicator names that were requested. When it is
            // empty, on the AllType path, every row gets a value and a limit check.
            if (query.NameTypeList != null && query.NameTypeList.Count > 0)
            {
                foreach (var item in query.NameTypeList)
                {
                    if (!NameRangeList.Contains(item.Name))
                    {
                        NameRangeList.Add(item.Name);
                    }
                }
            }
            // Keeps the running out-of-limit count per DNameData instance across all rows of the
            // result.
            Dictionary<DNameData, int> outLimitCounts = new Dictionary<DNameData, int>();
            foreach (DataRow row in dt.Rows)
            {
                string code = DBTool.ToString(row["编码"]);
                #region 1. 存储设备数据
                EquipmentData equipment = response.Find(a => a.Code == code);
                if (equipment == null)
                {
                    equipment = new EquipmentData();
                    equipment.Code = code;
                    equipment.EName = DBTool.ToString(row["设备名称"]);
                    // The short name falls back to the full name when it is empty.
                    equipment.EShortName = DBTool.ToString(row["设备简称"]) == "" ? DBTool.ToString(row["设备名称"]) : DBTool.ToString(row["设备简称"]);
                    response.Add(equipment);
                }
                #endregion

                // 名称 is preferred; 指标名称 is used when 名称 is empty.
                string featureName = DBTool.ToString(row["名称"]) == "" ? DBTool.ToString(row["指标名称"]) : DBTool.ToString(row["名称"]);
                if (string.IsNullOrEmpty(featureName))
                {
                    // An empty name skips only this row; rows after it are still processed.
                    continue;
                }
                string type = DBTool.ToString(row["类型"]);
                #region 2. 存储名称数据
                // An indicator is identified by the pair of name and type, so one name queried
                // with both "max" and "min" yields two entries.
                DNameData dName = equipment.dNameDataList.Find(a => a.DName == featureName && a.DType == type);
                if (dName == null)
                {
                    dName = new DNameData();
                    dName.DName = featureName;
                    dName.DType = type;
                    // Unit and DecimalPoint come from the first row seen for the pair; later rows
                    // do not change them.
                    dName.Unit = row["Unit"].ToString();
                    dName.DecimalPoint = DBTool.ToInt(row["DecimalPoint"]);
                    equipment.dNameDataList.Add(dName);
                }
                #endregion
                #region 3. 存储日期数据
                // The count resumes from this indicator's earlier rows and is written back after
                // the date step.
                int num = outLimitCounts.TryGetValue(dName, out int prevNum) ? prevNum : 0;
                string time = DBTool.ToString(row["日期"]);
                // A date already present for this indicator is not added again, so a later row for
                // the same date adds no value and no limit count. Rows with an empty date are also
                // not added.
                NameData temp = dName.NameDate.Find(a => a.Time == time);
                //初始化
                if (null == temp && time != "")
                {
                    temp = new NameData();
                    temp.Time = time;
                    temp.OccurrenceTime = DBTool.ToString(row["统计值发生时间"]);
                    //需要做校验
                    if (NameRangeList.Count > 0)
                    {
                        // Only a requested name gets a value and a limit check. Any other name
                        // still gets the date entry, with Value left null.
                        foreach (string item in NameRangeList)
                        {
                            if (item == featureName)
                            {
                                if (row["统计值"] != DBNull.Value)
                                {
                                    // The value is rounded to the indicator's DecimalPoint;
                                    // 3.14159 with DecimalPoint 2 becomes 3.14.
                                    temp.Value = Math.Round(DBTool.ToDouble(row["统计值"], 0), dName.DecimalPoint);
                                }
                                // The lower limit is checked independently of the upper limit; a
                                // null value compares as 0.
                                if (!string.IsNullOrWhiteSpace(row["阀值上限"].ToString()))
                                {
                                    if (DBTool.ToDouble(row["统计值"], 0) > DBTool.ToDouble(row["阀值上限"], 0))
                                    {
                                        num++;
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(row["阀值下限"].ToString()) && DBTool.ToDouble(row["统计值"], 0) < DBTool.ToDouble(row["阀值下限"], 0))
                                {
                                    num++;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a requested-name list, every row is stored and checked against
                        // its upper and lower limits as above.
                        if (row["统计值"] != DBNull.Value)
                        {
                            temp.Value = Math.Round(DBTool.ToDouble(row["统计值"], 0), dName.DecimalPoint);
                        }
                        if (!string.IsNullOrWhiteSpace(row["阀值上限"].ToString()))
                        {
                            if (DBTool.ToDouble(row["统计值"], 0) > DBTool.ToDouble(row["阀值上限"], 0))
                            {
                                num++;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(row["阀值下限"].ToString()) && DBTool.ToDouble(row["统计值"], 0) < DBTool.ToDouble(row["阀值下限"], 0))
                        {
                            num++;
                        }
                    }

                    dName.NameDate.Add(temp);
                }
                #endregion
                #region 4. 合格率计算
                // num counts the out-of-limit readings of all rows of this indicator so far.
                outLimitCounts[dName] = num;
                // Statistics are recomputed over all dates of this indicator after each row, so
                // the values left after the last row cover the whole result.
                int n = 0;
                //系统总值
                double sum = 0;
                //该时段内最大值
                double max = 0;
                //该时段最小值
                double? min = null;
                double? temp1 = null;
                for (int m = 0; m < dName.NameDate.Count; m++)
                {
                    temp1 = null;
                    if (dName.NameDate[m].Value.HasValue)
                    {
                        n += 1;
                        temp1 = Convert.ToDouble(dName.NameDate[m].Value);

                        sum = sum + (double)temp1;
                        // max starts at 0, so when every value is negative Max_PV stays 0. min
                        // starts as null and takes the first value, so it follows the data.
                        max = (double)((max < temp1) ? temp1 : max);
                        if (min != null)
                        {
                            min = (double)((min > temp1) ? temp1 : min);
                        }
                        else
                        {
                            min = temp1;
                        }
                    }
                }
                dName.Max_PV = max;
                // Min_PV is 0 when no date of the indicator has a value.
                dName.Min_PV = (min == null) ? 0 : min;

                // Avg_PV is set only when some value exists. It divides by the number of dates
                // with values, so 2, 4 and one null give 3.
                if (n != 0)
                {
                    dName.Avg_PV = (dName.NameDate.Count > 0) ? Math.Round((sum / n),dName.DecimalPoint) : 0;
                }
                // The rate is 100 minus the rounded share of out-of-limit readings among dates;
                // for example 1 out of 4 dates gives 100 - Math.Round(25.0) = 75.
                dName.Good_Rate = (dName.NameDate.Count > 0) ? 100 - Math.Round((num * 100 / (dName.NameDate.Count * 1.0))) : 100;
                #endregion 
            }

            #endregion
            // TotalCount is the device count from the unpaged device query, matching the
            // device-based paging.
            return new PagedList<EquipmentData>()
            {
                list = response,
                PageIndex = query.pageIndex,
                PageSize = query.pageSize,
                TotalCount = totalCount
            };
        }

		#endregion


		#region 获取设备类型配置

		/// <summary>
		/// 获取设备类型配置
		/// </summary>
		/// <returns></returns>
		public async Task<IEnumerable<DeviceTypeM>> GetDeviceTypeList(int userId,bool userAccess)
		{
			// Lists every device type configuration row. The left join adds the ledger name only
			// for ledgers that are not deleted and whose 台账类型 is '设备'; types without such a ledger
			// keep a null AccountName.
			string strSQl = @"select s.ID, s.设备类型 DeviceType, s.父类型名称  ParentDeviceType, s.分组名称 GroupName, s.台账表名  AccountTableName, 
                                    s.实时数据表名  RealTimeTableName, s.历史数据表名 HistoryTableName, s.统计数据表名 StatisticTableName, 
                                    s.地址方案名 AddressSchemeName, s.采集频率 CollectFrequency, s.存储频率 StoreFrequency,
                                    s.历史数据存储配置 HistSaveSet, s.SN码前缀 SnPiex, a.台账名称 AccountName 
                                    from [配置_物联设备类型配置表] s 
                                    left join (select 台账表名,台账名称 from 工单台账模型配置表  where ISNULL(是否删除, 0) =0 and 台账类型 = '设备') a on s.台账表名 = a.台账表名  ";
			return await _dapperService.QueryAsync<DeviceTypeM>(strSQl);
		}
		#endregion

		#region 获取设备监控(压力)历史数据

		/// <summary>
		/// 获取设备监控(压力)历史数据
		/// </summary>
		/// <returns></returns>
		public async Task<PagedList<RunLogHistory>> GetRunLogHistory(QueryRunLog query)
		{

			// Delegates to QueryRunLogHistoryList, which validates the input, pages the rows and
			// formats the values.
			return await QueryRunLogHistoryList(query);


		}
		#endregion

		#region 导出设备监控(压力)历史数据
		/// <summary>
		/// 导出设备监控(压力)历史数据
		/// </summary>
		public async Task<string> ExportDeviceHistoryInfo(ExportRunLog exportRunLog)
		{
			// FileName is checked before any query runs; the other required fields are checked
			// inside QueryRunLogHistoryList.
			if (string.IsNullOrWhiteSpace(exportRunLog.FileName))
			{
				throw new Exception("请输入正确的参数FileName");
			}

			// The export uses the request's PageIndex and PageSize; when either is not positive,
			// every row in the time range is exported.
			var historyData = await QueryRunLogHistoryList(exportRunLog);
			List<RunLogHistory> logList = historyData.list;
			// TotalCount covers the whole time range, so a page past the end passes this check and
			// yields a sheet with headers only.
			if (historyData.TotalCount <= 0)
			{
				throw new Exception("未查询到设备监控历史数据！");
			}

			//定义一个dataTable来装数据
			DataTable dtExport = new DataTable();
			dtExport.Columns.Add("序号");
			dtExport.Columns.Add("父设备");
			dtExport.Columns.Add("名称");
			dtExport.Columns.Add("采集时间");
			//由各个指标生成对应的列
			List<string> addColList = new List<string>();
			// Each distinct quota name becomes one column, in first-seen order; a DataTable
			// rejects duplicate column names.
			foreach (string q in exportRunLog.Quotas.Split(','))
			{
				if (!addColList.Contains(q))
				{ 
					addColList.Add(q);
				}
			}
			foreach (string c in addColList)
			{
				dtExport.Columns.Add(c);
			}
			//获取当前设备的台账名
			var config = await _businessService.GetSelfDeviceTypeConfig(exportRunLog.DeviceType, "");
			string Parent_field = "", Parent_join = "", pName = "";
			string eName = "";
			// For a type with a parent type, the parent's ledger is joined on 父设备编码 so the
			// parent's names can fill the 父设备 column.
			if (!string.IsNullOrWhiteSpace(config.ParentDeviceType))
			{
				var parentConfig = await _businessService.GetSelfDeviceTypeConfig(config.ParentDeviceType, "");
				if (parentConfig == null)
				{
					throw new Exception("父设备类型配置不存在");
				}
				Parent_join = "left join " + parentConfig.AccountTableName + " PDevice on PDevice.编码 = Device.父设备编码 ";
				Parent_field = ",PDevice.设备名称 父设备名称,PDevice.设备简称 父设备简称";
			}

			string strsql = DeviceSql.Get_ParentInfo(Parent_field, config.AccountTableName, Parent_join);
			// Looks the device up in its own ledger by DeviceCode; only the first row returned is
			// used.
			var device = await _dapperService.QueryAsync(strsql, new { Code = exportRunLog.DeviceCode });
			if (device.Rows.Count <= 0)
			{
				throw new Exception("设备编码不存在");
			}
			DataRow dr = device.Rows[0];
			string dName = dr.IsNull("设备名称") ? "" : dr["设备名称"].ToString();
			string dshName = dr.IsNull("设备简称") ? "" : dr["设备简称"].ToString();
			// The short name is preferred for the 名称 column; the full name is used when the short
			// name is empty.
			eName = dshName == "" ? dName : dshName;
			if (!string.IsNullOrWhiteSpace(config.ParentDeviceType))
			{
				string pdName = dr.IsNull("父设备名称") ? "" : dr["父设备名称"].ToString();
				string pdeviceName = dr.IsNull("父设备简称") ? "" : dr["父设备简称"].ToString();
				pName = pdeviceName == "" ? pdName : pdeviceName;
			}

			// temp counts the rows already added and also supplies the 序号 value.
			int temp = 0;
			foreach (var sn in logList)
			{
				//超出最大值
				if (temp > 65535)
				{
					// The check runs before each row is added, so the exception stops the whole
					// export and no file is produced for an oversized result.
					throw new Exception("已超出最大容量，只显示65535行");
				}

				DataRow tr = dtExport.NewRow();
				tr["序号"] = ++temp;
				tr["父设备"] = pName;
				tr["名称"] = eName;
				tr["采集时间"] = sn.TempTime;
				//循环给每一个单元格赋值
				foreach (var q in sn.RunLogList)
				{
					// Each cell is found by quota name. The names come from the same Quotas split
					// that created the columns.
					tr[q.FieldName ?? ""] = q.FieldValue;
				}
				dtExport.Rows.Add(tr);
			}

			// Returns whatever Export2Excel returns for the filled table, file name and configured
			// solution path.
			return ExcelHelper.Export2Excel(dtExport, exportRunLog.FileName, ConfigPath.CityTempSolutionPath);
		}



		#endregion

		#region 通用查询方法
		/// <summary>
		/// 查询历史记录
		/// </summary>
		/// <returns></returns>
		private async Task<PagedList<RunLogHistory>> QueryRunLogHistoryList(QueryRunLog query)
		{

			//1. 参数校验
			List<RunLogHistory> responseList = new List<RunLogHistory>();
			// All five fields are required; paging values are optional.
			if (string.IsNullOrWhiteSpace(query.DeviceType) || string.IsNullOrWhiteSpace(query.DeviceCode) ||
				string.IsNullOrWhiteSpace(query.Quotas) || string.IsNullOrWhiteSpace(query.StartTime) || string.IsNullOrWhiteSpace(query.EndTime))
			{
				throw new Exception("传入参数不全");
			}
			//2. 查询设备历史数据
			// 2.1 根据类型查询出台账、和历史数据表名
			var config = await _businessService.GetSelfDeviceTypeConfig(query.DeviceType, "");
			var quotasArr = query.Quotas.Split(',');
			// Quota names become quoted column identifiers. On SQL Server "压力,温度" gives
			// "[压力],[温度]" with any ] doubled; other databases use backticks with ` doubled.
			string Quotas = ConfigHelper.WorkflowDbType == DBType.SQLServer ?
								"[" + query.Quotas.Replace("]", "]]").Replace(",", "],[") + "]" :
								"`" + query.Quotas.Replace("`", "``").Replace(",", "`,`") + "`";
			// Both ends of the time range are inclusive.
			string strsql = DeviceSql.Get_DeviceHistory("采集时间," + Quotas, config.HistoryTableName, "设备编码=@DeviceCode and 采集时间>=@StartTime and 采集时间<=@EndTime");
			//2.2 分页查询
			int totalCount = await this._dapperService.QueryCountAsync(strsql, new { DeviceCode = query.DeviceCode, StartTime = query.StartTime, EndTime = query.EndTime });

			// Paging applies only when both PageIndex and PageSize are positive. Otherwise all
			// rows are returned, newest first.
			if (query.PageIndex > 0 && query.PageSize > 0)
			{
				strsql = this._dapperService.GetPageSql(strsql, "采集时间 desc", query.PageIndex, query.PageSize);
			}

			else
			{
				strsql += " order by 采集时间 desc";
			}

			//2.3 查出数据
			var dt = await this._dapperService.QueryAsync(strsql, new { DeviceCode = query.DeviceCode, StartTime = query.StartTime, EndTime = query.EndTime });

			//3. 查询小数保留位数
			string strField = "'" + query.Quotas.Replace("'", "''").Replace(",", "','") + "'";
			// Reads the configured decimal places for just the requested quota names, scoped by
			// DeviceType and DeviceCode.
			string strdec = ScadaSql.Get_SensorHistoryList() + "AND t.Name IN  ( " + strField + " )";
			var decList = await _dapperService.QueryAsync(strdec, new { DeviceType = query.DeviceType, DeviceCode = query.DeviceCode });

			//4. 循环查询结果
			foreach (DataRow temp in dt.Rows)
			{
				RunLogHistory lh = new RunLogHistory();
				lh.TempTime = Convert.ToString(temp["采集时间"]);
				//循环每一次查的参数列，获取保留的小数位数
				for (int i = 0; i < quotasArr.Length; i++)
				{
					string quota = quotasArr[i];

					// Uses the first configuration row whose Name equals the quota exactly.
					var series = decList.AsEnumerable().Where(w => DBTool.ToString(w["Name"]) == quota).FirstOrDefault();

					RunLogField lo = new RunLogField();
					lo.FieldName = quota;
					if (series == null)
					{
						// With no decimal configuration, the raw column value is returned as text.
						lo.FieldValue = temp[quota].ToString();
					}
					else
					{
						// The value is formatted with a fixed-point format built from
						// DecimalPoint; 3.14159 with DecimalPoint 2 gives "3.14".
						lo.FieldValue = DBTool.ToDouble(temp[quota], 0).ToString(string.Format("f{0}", series["DecimalPoint"]));
					}

					lh.RunLogList.Add(lo);
				}
				responseList.Add(lh);

			}


			// PageIndex and PageSize are echoed unchanged even when they were not positive and no
			// paging was applied.
			return new PagedList<RunLogHistory>(responseList, query.PageIndex, query.PageSize, totalCount);

		}
		#endregion

		#region 查询视频列表信息
		/// <summary>
		/// 查询视频列表信息
		/// </summary>
		public async Task<List<VideoInfoVM>> GetDeviceVideoList(string deviceType, string queryInfo, int userID, int pageIndex, int pageSize,int level)
		{
			//1. 查询出设备台账
			string strTableName = (await this._businessService.GetSelfDeviceTypeConfig(deviceType, "")).AccountTableName;
			// The result is paged by Code. Each item reports its channel count as the number of
			// comma-separated 通道ID entries, a flag for whether any channel exists, and the overall
			// TotalCount.
			string rawSql = VideoSql.Get_VideoList(strTableName);
			// The pattern is bound as "%" + queryInfo + "%" and matched against both the device
			// name and the short name.
			if (!string.IsNullOrWhiteSpace(queryInfo))
			{
				//模糊查询
				rawSql += " and (a.设备名称 like @queryInfo or a.设备简称 like @queryInfo)";
			}
			// The permission filter is added only for a positive userID and a non-empty result. It
			// matches the device's own code or its parent's code.
			if (userID > 0)
			{
				//如果存在该用户则查询该用户下的设备编码
				string temp = await this._businessService.GetPermissionSql(userID, "", 0);
				if (temp != "")
				{
					rawSql += " and (a.编码 in (" + temp + ") or a.父设备编码 in (" + temp + "))";
				}
			}
			// A level of -1 keeps devices without a channel and 1 keeps devices with one; any
			// other level adds no filter.
			switch (level)
			{
				case -1:
					rawSql += " and 通道ID is  null ";
					break;
				case 1:
					rawSql += " and 通道ID is not null ";
					break;
			}
			
			//2. 查询出该用户下的设备
			var result = await this._dapperService.QueryPageAsync<VideoInfo>(rawSql, "Code", pageIndex, pageSize, new { queryInfo = "%" + queryInfo + "%" });
			//3. 返回结果
			return result.list.Select(v => new VideoInfoVM()
			{
				Code = v.Code,
				EName = v.Name,
				Num = string.IsNullOrWhiteSpace(v.ChannelID) ? 0 : v.ChannelID.Split(",").Length,
				Flag = !string.IsNullOrWhiteSpace(v.ChannelID),
				TotalCount = result.TotalCount
			}).ToList();
		}
		#endregion



	}
}
