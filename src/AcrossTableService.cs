/*
 * Builds SQL over per-type device account tables to summarise device status and to export
 * real-time readings to a spreadsheet. Both public methods look up device-type configuration
 * through the business service and read a system setting that decides whether alarm or offline
 * wins when a device is both. They then append permission, status and search conditions as SQL
 * fragments and run the query through the Dapper service. The status method counts devices per
 * status; the export method merges rows from several types by device code into one DataTable for
 * the Excel helper. Two regex helpers limit caller-supplied column names and sort clauses to word
 * characters before they are spliced into SQL.
 */
using Gridify;
using Panda.Common;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Text;
using System.IO.Compression;
using System.Collections;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    public class AcrossTableService : IAcrossTableService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IBusinessService _businessService;
        private readonly IDapperService _dapperService;

        public AcrossTableService(IDapperService dapperService,
            IBusinessService businessService)
        {
            _dapperService = dapperService;
            _businessService = businessService;
        }

        #region 设备连接

        /// <summary>
        /// 设备状态统计分析
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public async Task<List<DeviceSumStatus>> DevicesStatisAnalysis(Q_DevicesStatisAnalysis query)
        {
            // Stays empty when no device matches; otherwise it ends up holding exactly one summary
            // entry.
            List<DeviceSumStatus> response = new List<DeviceSumStatus>();

            if (string.IsNullOrWhiteSpace(query.DeviceType))
            {
                throw new Exception("设备类型不能为空");
            }

            var deviceTypeConfig = await _businessService.GetSelfDeviceTypeConfig(query.DeviceType);

            string deviceSql = "";
            string permissionSql = "", focusStr = "";
            string followJoinSql;
            IEnumerable<DevicesStatisDto> devicesStatisDtos;
            DeviceSumStatus sum;

            // Drives both the SQL status filter and the per-row classification below: when it
            // equals the offline value, an offline device is reported as offline even if alarmed;
            // otherwise alarm takes precedence.
            string priority = await _businessService.GetSysConfigurateValue("设备状态优先级");//获取设备状态优先级 默认报警
            StringBuilder str = new StringBuilder();

            #region 拼接过滤条件 用户权限/运维/关注
            // Applies only when both the flag and a positive user ID are given. The returned
            // fragment is placed inside IN (...) and matched against the device code or the parent
            // code. An empty fragment adds no restriction.
            if (query.UserAccess && query.UserID > 0)
            {
                string sql = await _businessService.GetPermissionSql(query.UserID);

                if (sql != "") permissionSql = " and (t1.编码 in (" + sql + ") or t1.父设备编码 in (" + sql + "))";

            }

            // The offline and alarm fragments depend on the priority. With offline priority, an
            // alarmed device must also be online and have a collection time. Otherwise any alarmed
            // device matches, and the offline fragment drops alarmed devices that have a
            // collection time. A status outside these four cases adds nothing.
            if (!string.IsNullOrWhiteSpace(query.Status)) //设备状态
            {
                string status = query.Status;
                switch (status)
                {
                    case "正常":
                        str.Append($" and (是否在线=1 or 是否在线 is null) and {SqlFunctionHelper.ISNULL("是否报警", "0")} != 1 and 采集时间 is not null");//正常
                        break;
                    case "离线":
                        if (priority == "离线")
                        {
                            str.Append($" and (是否在线=0 or 采集时间 is null)");
                        }
                        else
                        {
                            str.Append($" and ((是否在线=0 and {SqlFunctionHelper.ISNULL("是否报警", "0")} != 1) or 采集时间 is null)");
                        }
                        break;
                    case "报警":
                        if (priority == "离线")
                        {
                            str.Append($" and (是否报警=1 and {SqlFunctionHelper.ISNULL("是否在线", "0")} = 1 and 采集时间 is not null)");
                        }
                        else
                        {
                            str.Append($" and 是否报警=1");
                        }
                        break;
                    // Goes into its own fragment rather than str because it refers to the
                    // attention join added further down, and it is cleared when no user is given.
                    case "关注":
                        focusStr += " and stationID>0";
                        break;
                }
            }

            if (query.QueryWhereParams != null && query.QueryWhereParams.Any())//播报电站设置页面
            {
                string queryWhere = DeviceSql.GetDeviceQueryWhere(query.QueryWhereParams);
                str.Append(queryWhere);
            }

            if (!string.IsNullOrWhiteSpace(query.QueryInfo)) //查询条件
            {
                if (!string.IsNullOrWhiteSpace(query.QueryFields))
                {
                    var arrys = query.QueryFields.Split(',');
                    // One field that is not all word characters rejects the whole request. For
                    // "设备名称,SN码" the builder gets " and (t1.设备名称 like @queryInfo or t1.SN码 like
                    // @queryInfo", and the bracket is closed after the branch.
                    if (arrys.Any(f => !IsSafeIdentifier(f)))
                    {
                        throw new Exception("查询字段不合法");
                    }
                    str.Append($" and (t1.{arrys[0]} like @queryInfo");
                    for (int i = 1; i < arrys.Length; i++)
                    {
                        str.Append($" or t1.{arrys[i]} like @queryInfo");
                    }
                }
                else
                {
                    // Default search columns. SN码 and 采集编码 are added only when the configured
                    // account table has them, and an empty table name is passed when the
                    // configuration has none.
                    str.Append(" and (t1.设备名称 like @queryInfo or t1.设备简称 like @queryInfo or t3.GUID like @queryInfo");

                    if (await _dapperService.ExistColumn(deviceTypeConfig.AccountTableName??"", "SN码"))
                    {
                        str.Append("  or t1.SN码 like @queryInfo");
                    }

                    if (await _dapperService.ExistColumn(deviceTypeConfig.AccountTableName??"", "采集编码"))
                    {
                        str.Append("  or t1.采集编码 like @queryInfo");
                    }

                }

                // Closes the parenthesis opened by whichever branch ran.
                str.Append(" )");
            }


            string torderStr = "";

            // The whole clause must pass the sort pattern, but only the first space-separated
            // token is checked as a column. "设备名称 desc" yields " order by t1.设备名称 desc". "a,b"
            // tests the token "a,b", which fails, so the query stays unsorted.
            if (!string.IsNullOrWhiteSpace(query.SortFields) && IsSafeSortFields(query.SortFields))
            {
                if (await _dapperService.ExistColumn(deviceTypeConfig.AccountTableName ?? "", query.SortFields.Split(' ')[0]))
                    torderStr = " order by t1." + query.SortFields;
            }

            #endregion

            followJoinSql = "";//关注的左连接
            // Without a user, the permission and focus fragments are dropped and the no-attention
            // query is used. With a user, the attention table is left-joined by station and user.
            // In both cases the fragments go in the same order, with the ordering last.
            if (query.UserID <= 0)//不带用户
            {
                permissionSql = "";
                focusStr = "";
                deviceSql = DeviceSql.Get_StationAnaNoAttention(deviceTypeConfig, followJoinSql) + $" {permissionSql} {str} {focusStr} {torderStr}";
            }
            else
            {
                followJoinSql = " left join scada_stationAttention t4 on t3.ID = t4.StationID and t4.userID = @userID";
                deviceSql = DeviceSql.Get_StatisAnalysis(deviceTypeConfig, followJoinSql) + $" {permissionSql} {str} {focusStr} {torderStr}";
            }

            // queryInfo is wrapped in % even when empty; it only takes effect when a search clause
            // was appended.
            devicesStatisDtos = await _dapperService.QueryAsync<DevicesStatisDto>(deviceSql, new { queryInfo = "%" + query.QueryInfo + "%", userID = query.UserID });

            if (!devicesStatisDtos.Any())
            {
                return response;
            }

            sum = new DeviceSumStatus();

            foreach (var item in devicesStatisDtos)//汇总集合
            {
                DeviceStatusData statusData = new DeviceStatusData();
                statusData.Code = item.Code;
                statusData.Name = item.DeviceName;
                // Only an empty DeviceCode falls back to the name; a null code leaves ShortName
                // null.
                statusData.ShortName = item.DeviceCode == "" ? item.DeviceName : item.DeviceCode;
                statusData.Position = item.Point;
                statusData.time = item.Time?.ToString("yyyy-MM-dd HH:mm:ss");
                statusData.Status = "正常";

                // A missing collection time counts as offline under either priority.
                string time = item.Time?.ToString("yyyy-MM-dd HH:mm:ss");
                if (priority == "离线")
                {
                    statusData.Status = item.IsOnline == 0 || string.IsNullOrEmpty(time) ? "离线" :
                       item.IsAlert == 1 ? "报警" : "正常";
                }
                else
                {
                    statusData.Status = item.IsAlert == 1 ? "报警" :
                        item.IsOnline == 0 || string.IsNullOrEmpty(time) ? "离线" : "正常";
                }

                if (query.UserID > 0)
                {
                    // Focus is set only for user queries, from the attention column of the join.
                    if (item.attention != 0) statusData.Focus = true;

                }

                // Each device adds to exactly one of the three status counters. Focus is counted
                // separately, so a followed device also appears in its status count.
                if (statusData.Status == "正常")
                {
                    sum.Normal++;
                }
                else if (statusData.Status == "离线")
                {
                    sum.Offline++;
                }
                else if (statusData.Status == "报警")
                {
                    sum.Alarm++;
                }

                if (statusData.Focus) sum.Focus++;

                sum.Sum++;

                // The counts are always filled; the per-device list is only returned when
                // requested.
                if (query.HasData) sum.Data.Add(statusData);
            }

            response.Add(sum);
            return response;
        }



        /// <summary>
        /// 导出设备实时信息
        /// </summary>
        /// <param name="paramData"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> ExportDeviceRealInfo(AccountFieldParamData paramData)
        {
            // Ends with one entry per distinct device code across all requested types.
            List<EDevice> response = new List<EDevice>();

            #region 过滤条件

            string whereSql1 = "", permissionSql = "", statusSql = "";

            List<IotDeviceTypeConfig> configs =
                await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(string.Join(",", paramData.fieldParams.Select(m => m.AName)));

            // Throws when no configuration is returned for the requested type list.
            if (configs?.Count == 0)
            {
                throw new Exception("获取台账配置信息失败");
            }

            string priority = await _businessService.GetSysConfigurateValue("设备状态优先级");//获取设备状态优先级 默认报警

            #region 去掉父设备

            // sDic refers to the same list as paramData.fieldParams, so removing a type here also
            // drops its fields from the export columns built later.
            List<AccountFieldParam> sDic = paramData.fieldParams;

            foreach (var conf in configs)
            {
                AccountFieldParam param = paramData.fieldParams.Find(a => a.AName == conf.DeviceType);

                // A type whose parent type is also requested is removed from the list.
                if (!string.IsNullOrWhiteSpace(conf.ParentDeviceType) &&
                    paramData.fieldParams.Find(a => a.AName == conf.ParentDeviceType) != null)
                {
                    sDic.Remove(param);
                }
            }

            #endregion

            // Same permission rule as the status method, but on the Device alias used by the
            // export query.
            if (paramData.userAccess && paramData.userID > 0)
            {
                string sql = await _businessService.GetPermissionSql(paramData.userID);

                if (!string.IsNullOrWhiteSpace(sql))
                {
                    permissionSql += " and (Device.编码 in (" + sql + ") or Device.父设备编码 in (" + sql + "))";
                }
            }

            // Same status fragments as the status method, without the focus case.
            if (!string.IsNullOrWhiteSpace(paramData.status)) //设备状态
            {
                string status = paramData.status;
                switch (status)
                {
                    case "正常":
                        statusSql += $" and (是否在线=1 or 是否在线 is null) and {SqlFunctionHelper.ISNULL("是否报警", "0")}  != 1 and 采集时间 is not null";//正常
                        break;
                    case "离线":
                        if (priority == "离线")
                        {
                            statusSql += $" and (是否在线=0 or 采集时间 is null)";
                        }
                        else
                        {
                            statusSql += $" and ((是否在线=0 and  {SqlFunctionHelper.ISNULL("是否报警", "0")} != 1) or 采集时间 is null)";
                        }
                        break;
                    case "报警":
                        if (priority == "离线")
                        {
                            statusSql += $" and 是否报警=1 and {SqlFunctionHelper.ISNULL("是否在线", "0")}=1 and 采集时间 is not null";
                        }
                        else
                        {
                            statusSql += $" and 是否报警=1";
                        }
                        break;
                }
            }

            #endregion

            // Each remaining type is queried separately. An exception from any type aborts the
            // whole export.
            for (int i = 0; i < sDic.Count; i++)
            {
                try
                {
                    var deviceTypeConfig = await _businessService.GetSelfDeviceTypeConfig(sDic[i].AName);

                    //拼接SQL
                    string fields = "", leftSql = "";

                    string field2 = "";

                    // For a child type, the parent account table is joined on the parent code and
                    // its name columns are selected.
                    if (!string.IsNullOrWhiteSpace(deviceTypeConfig.ParentDeviceType))
                    {
                        var ptypeConfig = await _businessService.GetSelfDeviceTypeConfig(deviceTypeConfig.ParentDeviceType);
                        leftSql = $"left join {ptypeConfig.AccountTableName} PDevice on PDevice.编码 = Device.父设备编码 ";
                        fields = $",PDevice.设备名称 父设备名称,PDevice.设备简称 父设备简称";
                    }

                    if (!string.IsNullOrWhiteSpace(sDic[i].Fields))
                    {
                        // Every requested column must consist only of word characters before it is
                        // appended to the select list.
                        if (sDic[i].Fields.Split(',').Any(f => !IsSafeIdentifier(f)))
                        {
                            throw new Exception("查询字段不合法");
                        }
                        field2 = $",{sDic[i].Fields}";
                    }

                    string sql = DeviceSql.Export_RealInfo($"{fields} {field2}", deviceTypeConfig, leftSql) + $" {whereSql1} {permissionSql} {statusSql} order by 父设备编码, 设备名称,编码 asc";

                    foreach (DataRow dr in (await _dapperService.QueryAsync(sql)).Rows)
                    {
                        string code = dr["编码"].ToString();
                        // Linear lookup by code. When a code was already seen for an earlier type,
                        // that device is reused and only more values are appended to its DataList.
                        EDevice eDevice = response.Find(a => a.Code == code);
                        if (eDevice == null)
                        {
                            eDevice = new EDevice();
                            eDevice.StaID = Convert.ToInt32(dr["staID"]);
                            eDevice.Code = dr["编码"].ToString();
                            eDevice.Name = dr["设备名称"].ToString();
                            eDevice.SName = dr["设备简称"].ToString() == "" ? dr["设备名称"].ToString() : dr["设备简称"].ToString();
                            if (!string.IsNullOrWhiteSpace(deviceTypeConfig.ParentDeviceType))
                            {
                                // The parent columns exist in the row only when the parent join
                                // was added, hence the guard.
                                eDevice.PCode = dr["父设备编码"].ToString();
                                eDevice.PName = dr["父设备简称"].ToString() == "" ? dr["父设备名称"].ToString() : dr["父设备简称"].ToString();
                            }
                            eDevice.PT = DBTool.ToDateString(dr["采集时间"], "yyyy-MM-dd HH:mm:ss");
                            response.Add(eDevice);
                        }
                        // Each requested field is read from the row and converted with 0 given as
                        // the fallback value.
                        string[] fieldInfos = string.IsNullOrWhiteSpace(sDic[i].Fields) ? new string[0] : sDic[i].Fields.Split(',');
                        foreach (string dName in fieldInfos)
                        {
                            NData nData = new NData()
                            {
                                DName = dName,
                                PV = DBTool.ToDouble(dr[dName], 0)
                            };
                            eDevice.DataList.Add(nData);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            // Checked only after all queries ran: no rows at all, or a blank table name, fails the
            // export.
            if (response.Count == 0 || string.IsNullOrWhiteSpace(paramData.tableName))
            {
                throw new Exception("请输入正确的参数");
            }

            // Four fixed columns come first. Then comes the union of all requested fields in
            // first-seen order with duplicates dropped. Types asking for "温度,压力" and "压力,流量" give
            // the columns 温度, 压力, 流量.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("序号");
            dataTable.Columns.Add("父设备");
            dataTable.Columns.Add("名称");
            dataTable.Columns.Add("采集时间");
            List<string> fieldss = new List<string>();

            foreach (var item in paramData.fieldParams)
            {
                var fArr = string.IsNullOrWhiteSpace(item.Fields) ? new string[0] : item.Fields.Split(',');

                foreach (var fitem in fArr)
                {
                    if (!fieldss.Contains(fitem))
                        fieldss.Add(fitem);
                }
            }

            foreach (string item in fieldss)
            {
                dataTable.Columns.Add(item);
            }

            int row = 0;
            foreach (EDevice edInfo in response)
            {
                // Checked before incrementing, so writing the 65537th device throws and the whole
                // export is abandoned.
                if (row > 65535)
                    throw new Exception("已超出最大容量，只显示65535行");

                DataRow dr = dataTable.NewRow();
                dr["序号"] = ++row;
                dr["父设备"] = edInfo.PName;
                dr["名称"] = edInfo.SName == "" ? edInfo.Name : edInfo.SName;
                dr["采集时间"] = edInfo.PT;
                // When two types supplied the same field for one device, the later value
                // overwrites the earlier one.
                foreach (NData item in edInfo.DataList)
                {
                    dr[item.DName] = item.PV;
                }
                dataTable.Rows.Add(dr);
            }

            // Returns whatever string the helper produces for the table written under the
            // configured path.
            return ExcelHelper.Export2Excel(dataTable, paramData.tableName, ConfigPath.CityTempSolutionPath);
        }

        #endregion

        private static bool IsSafeIdentifier(string name)
        {
            // Null is treated as empty, which fails the pattern. .NET's \w also matches Unicode
            // letters, so Chinese column names pass.
            return Regex.IsMatch(name ?? "", @"^\w+$");
        }

        private static bool IsSafeSortFields(string sortFields)
        {
            // Accepts comma-separated names, each optionally followed by asc or desc in any case.
            // "name desc, code asc" passes; "name desc limit 1" fails.
            return Regex.IsMatch(sortFields ?? "", @"^\w+(\s+(asc|desc))?(\s*,\s*\w+(\s+(asc|desc))?)*$", RegexOptions.IgnoreCase);
        }
    }
}
