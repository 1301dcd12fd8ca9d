using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Linq;
using Panda.Common;
using Panda.ConfCenter;
using System.Net.Http;
using Panda.Common.JSONResult;
using Gridify;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 提供设备数据服务的实现类
    /// </summary>
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 查询修正物联网历史数据
        /// </summary>
        /// <returns></returns>
        public async Task<PagedList<ErrorCorrectionRecord>> GetErrorCorrectionRecords(string code, string operaType, string indicatorName, string startTime, string endTime, int pageIndex, int pageSize)
        {

            if (pageIndex <= 0)
            {
                pageIndex = 1;
            }
            if (pageSize <= 0)
            {
                pageSize = 50;
            }

            int recordCount = await _dapperService.QueryCountAsync(DeviceSql.GetErrorCorrectionSql(code, operaType, indicatorName, startTime, endTime));
            string sql = _dapperService.GetPageSql(DeviceSql.GetErrorCorrectionSql(code, operaType, indicatorName, startTime, endTime), "Date desc", pageIndex, pageSize);
            var data = _dapperService.Query<ErrorCorrectionRecord>(sql).ToList();
            var result = new PagedList<ErrorCorrectionRecord>
            {
                list = data,
                PageIndex = pageIndex,
                PageSize = pageSize,
                TotalCount = recordCount,
            };
            result.TotalPages = (int)Math.Ceiling(result.TotalCount * 1.0 / pageSize);

            return result;
        }
#if DEVICESERVICE_DATACORRECTION_UPDATESTATIONATTRIBUTE // out of the build: the DeviceService.StationAttributeAndMenu.cs copy of UpdateStationAttribute is the one built
        /// <summary>
        /// 修正设备 站点属性
        /// </summary>
        /// <param name="data">需要修改的数据</param>
        /// <returns>修改结果</returns>
        public async Task<Status> UpdateStationAttribute(StationAttribute data)
        {
            var statu = new Status();
            try
            {
                string sql = DeviceSql.EditStationAttribute(data);
                if (!string.IsNullOrEmpty(sql))
                {
                    if (sql.Contains("单位") || sql.Contains("通讯协议"))
                    {
                        string content = JsonConvert.SerializeObject(new HardwareModel { name = "", area = "", productTypeName = "", productType = "", sim = "", gateway = "", networkProtocol = "", communicationProtocol = "" });
                        statu = await this.GetResult("HardwareInfo/UdateHardWareInfo", content);
                        if (!statu.statusCode.Equals("0000"))
                        {
                            return statu;
                        }
                    }
                    statu.statusCode = "0000";
                    statu.info = "修改成功!";
                    await _dapperService.ExecuteTransactionAsync(sql);
                }
            }
            catch (Exception ex)
            {
                statu.statusCode = "0001";
                statu.info = "修改失败!" + ex.Message;
            }
            return statu;
        }
#endif

        private async Task<Status> GetResult(string url, string content, int timeout = 60000)
        {
            var str = await (await this.CallRestfulApiInterface(url, content, timeout)).Content.ReadAsStringAsync();
            var status = JsonConvert.DeserializeObject<Status>(str);//反序列化
            return status;
        }

        private static readonly HttpClient _restfulClient = new HttpClient();

        /// <summary>
        /// 以 JSON 提交到物联平台的 url 接口
        /// </summary>
        private async Task<HttpResponseMessage> CallRestfulApiInterface(string url, string content, int timeout)
        {
            var baseUrl = (await _businessService.GetIotPlatformUrl()).TrimEnd('/');
            using var cancel = new System.Threading.CancellationTokenSource(timeout);
            return await _restfulClient.PostAsync($"{baseUrl}/{url}", new StringContent(content, Encoding.UTF8, "application/json"), cancel.Token);
        }

        /// <summary>
        /// 修改物联网历史数据
        /// </summary>
        /// <returns></returns>
        public async Task<string> UpdateHisRecord(HisRecord data)
        {
            if (string.IsNullOrEmpty(data.deviceCode) || string.IsNullOrEmpty(data.deviceType))
            {
                throw new Exception("请求参数不能为空");
            }
            var checkResult = CheckDeviceAttribute(data.Data);//检查传入的数据格式
            if (checkResult.Count > 0)
            {
                throw new Exception("请求参数列表数据格式不正确");
            }
            IotDeviceTypeConfig config = await _businessService.GetSelfDeviceTypeConfig(data.deviceType);
            if (config == null)
            {
                throw new Exception("设备类型不存在");
            }
            DateTime fromTime = data.Data.Min(x => DateTime.Parse(x.PT));//获取传入数据时间的起止时间
            DateTime toTime = data.Data.Max(x => DateTime.Parse(x.PT));
            string userName = (await _dapperService.QueryAsync<string>(DeviceSql.GetUserName(data.userID))).FirstOrDefault();
            var list = DeviceSql.EditHisData(data.Data, data.type, config.HistoryTableName, data.deviceCode, userName);//修改历史数据
            List<string> sqlList = list.Item1;
            try
            {
                await _dapperService.ExecuteTransactionAsync(string.Join("", sqlList.ToArray()));//修改数据
                await _dapperService.ExecuteTransactionAsync(string.Join("", DeviceSql.InsertErrorCorrectSql(list.Item2.ToList()).ToArray()));//记录修改的日志
            }
            catch (Exception ex)
            {
                throw new Exception("修改失败! " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// 修正物联网统计数据，按照物联网历史数据重新统计
        /// </summary>
        /// <param name="startTime">统计数据的 开始时间</param>
        /// <param name="endTime">统计数据的 结束时间</param>
        /// <param name="deviceType">设备类型名称，多个逗号分隔</param>
        /// <param name="deviceCode">设备编码，多个逗号分割，deciceType和 deviceCode 至少有一个不为空</param>
        /// <param name="userID">操作的用户ID</param>
        /// <returns>是否统计成功的结果</returns>
        public async Task<Status> UpdateStatByIot(DateTime startTime, DateTime endTime, string deviceType, string deviceCode, string userID)
        {
            if (startTime == DateTime.MinValue)
            {
                startTime = DateTime.Parse(DateTime.Now.AddMonths(-1).ToString("yyyy-MM-01 00:00:00"));//设置开始时间 为上个月的第一天
            }
            if (endTime == DateTime.MinValue)
            {
                var now = DateTime.Parse(DateTime.Now.AddMonths(1).ToString("yyyy-MM-01 23:59:59"));
                endTime = now.AddDays(-1);//设置结束时间 为本月的最后一天
            }
            var result = new Status();
            try
            {
                string userName = (await _dapperService.QueryAsync<string>(DeviceSql.GetUserName(userID))).FirstOrDefault();//获取用户姓名
                result = await ManualStatisticService(deviceType, deviceCode, startTime, endTime);//统计数据
                if (result.statusCode.Equals("0000"))
                {
                    await _dapperService.ExecuteAsync(DeviceSql.InsertErrorCorrectSql(new List<ErrorCorrectionRecord> { new ErrorCorrectionRecord {
                        Code=deviceCode, OperationRemark=$"同步设备:{deviceCode},{startTime}至{endTime}的统计数据",OperationType=OperationType.修改统计数据.ToString(),Operator=userName,
                        HappenTime=null} }).FirstOrDefault());
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("同步统计数据失败! 原因:" + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// 纠正统计数据，物联网统计数据 人为修改无法纠正，只能修改统计数据纠正
        /// </summary>
        /// <param name="model">CorrectStatModel 传入的参数模型数据</param>
        /// <returns>纠正成功与否</returns>
        public async Task<Status> CorrectStatRecord(CorrectStatModel model)
        {
            if (string.IsNullOrWhiteSpace(model.deviceType) || string.IsNullOrWhiteSpace(model.deviceCode) || string.IsNullOrWhiteSpace(model.indicatorName)
                || string.IsNullOrWhiteSpace(model.cycle) || string.IsNullOrWhiteSpace(model.dateFrom) || string.IsNullOrWhiteSpace(model.dateTo))
            {
                throw new Exception("请输入完整参数! ");
            }
            IotDeviceTypeConfig config = await _businessService.GetSelfDeviceTypeConfig(model.deviceType);
            if (config == null)
            {
                throw new Exception("设备类型不存在");
            }
            if (string.IsNullOrWhiteSpace(model.statType))
            {
                model.statType = "Sub";
            }
            var sqlTuple = DeviceSql.GetDateSectionSql(model.cycle, config.StatisticTableName, model.indicatorName, model.deviceCode, model.dateFrom, model.dateTo, model.statType);
            var beforeDt = _dapperService.Query(sqlTuple.Item1);//之前的一笔数据
            var spanDt = _dapperService.Query(sqlTuple.Item2);//时间段内的数据
            var afterDt = _dapperService.Query(sqlTuple.Item3);//之后的一笔数据
            if (beforeDt.Rows.Count <= 0)
            {
                throw new Exception(model.dateFrom + "或之前没有统计数据，请传递合适的开始时间参数");
            }
            if (afterDt.Rows.Count <= 0)
            {
                throw new Exception(model.dateTo + "或之后没有统计数据，请传递合适的开始时间参数");
            }
            var status = new Status();
            string userName = (await _dapperService.QueryAsync<string>(DeviceSql.GetUserName(model.userID))).FirstOrDefault();

            List<StatAvgModel> collection = new List<StatAvgModel>();
            var before = ResolveRowToModel(beforeDt.Rows[0]);//转换前置数据

            collection.Add(before);//把前置数据放到集合中
            foreach (DataRow row in spanDt.Rows)//把时间段内的数据放在集合中
            {
                var modelData = ResolveRowToModel(row);
                var have = collection.FirstOrDefault(m => m.StatisticTime == modelData.StatisticTime);
                if (have == null)//说明没有数据，就直接添加
                {
                    collection.Add(modelData);
                }
                else //否则 值进行替换
                {
                    have.ID = modelData.ID;
                    have.StatisticTime = modelData.StatisticTime;
                    have.StatisticType = modelData.StatisticType;
                    have.StatisticValue = modelData.StatisticValue;
                }
            }
            //添加后置数据
            var after = ResolveRowToModel(afterDt.Rows[0]);
            collection.Add(after);

            ArrayList list = new ArrayList();
            #region 根据类型 和时间 纠正统计数据

            switch (model.cycle)//要修正的类型
            {
                case "日":
                    //要修正的时间段 有相同的数据，要修正的数据段必须是连续的
                    var beforedate = Convert.ToDateTime(before.StatisticTime);
                    var seconds = Convert.ToDateTime(after.StatisticTime) - beforedate;
                    if (before.StatisticTime == model.dateFrom && seconds.Days + 1 == collection.Count)//时间段不需要平均处理
                    {
                        status.info = "该时间段内的统计数据是连续的,不需要平均处理";
                        return status;

                    }
                    else//则继续统计  对统计时间 进行归并
                    {
                        List<LossStat> tailModel = new List<LossStat>();
                        var dates = collection.Select(m => m.StatisticTime).ToList();
                        //统计共持续过了几天
                        for (int index = 1; index < dates.Count(); index++)
                        {
                            var currentDate = Convert.ToDateTime(dates[index]);
                            var date = Convert.ToDateTime(dates[index - 1]);
                            var day = currentDate - date;
                            if (day.Days != 1)//说明中间有间隔的日期
                            {
                                tailModel.Add(new LossStat
                                {
                                    TailModel = collection[index],
                                    LossCount = (currentDate - date).Days
                                });

                            }
                        }
                        #region 修改连续时间的统计数据统计值

                        foreach (var item in tailModel)
                        {
                            string sql = "insert into " + config.StatisticTableName + "(设备编码,指标名称,更新时间,统计周期,统计时间,统计类型,统计值,统计值发生时间) values";
                            //计算统计值
                            var result = item.TailModel.StatisticValue / item.LossCount;
                            List<string> timeSection = new List<string>();
                            for (int lossIndex = 1; lossIndex < item.LossCount; lossIndex++)
                            {
                                //计算归并时间
                                var currentDateStr = Convert.ToDateTime(item.TailModel.StatisticTime).AddDays(-lossIndex).ToString("yyyy-MM-dd");
                                string temp = string.Format("(@deviceCode,@indicatorName,'{0}',@cycle,'{1}','{2}',{3},'{4}')", DateTime.Now, currentDateStr, item.TailModel.StatisticType, result, DateTime.Now);
                                timeSection.Add(temp);//添加后续的数据
                                list.Add(DeviceSql.InsertErrorCorrectSql(new List<ErrorCorrectionRecord>{new ErrorCorrectionRecord {
                                     Code=model.deviceCode,
                                     IndicatorName=model.indicatorName,
                                      OperationType=OperationType.修改统计数据.ToString(),
                                       OperationRemark =$"修正设备:{model.deviceCode},统计类型:{model.statType},统计周期:{model.cycle},统计时间:{currentDateStr}数据",
                                       Operator =userName,
                                       BeforeValue=null,
                                       AfterValue =result.ToString(),
                                       HappenTime =DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}
                                     }).FirstOrDefault());
                            }
                            sql += string.Join(",", timeSection);
                            string sql2 = string.Format("update {0} set 统计值={1} where ID={2}", config.StatisticTableName, result, item.TailModel.ID);
                            list.Add(sql);
                            list.Add(sql2);
                        }
                        break;
                        #endregion
                    }

                case "小时":
                    var beforedate1 = Convert.ToDateTime(before.StatisticTime + ":00:00");
                    var seconds1 = Convert.ToDateTime(after.StatisticTime + ":00:00") - beforedate1;
                    if (beforedate1.Date == Convert.ToDateTime(model.dateFrom).Date && beforedate1.Hour == Convert.ToDateTime(model.dateFrom).Hour && (int)seconds1.TotalHours + 1 == collection.Count)//时间段不需要平均处理
                    {
                        status.info = "该时间段内的统计数据是连续的,不需要平均处理";
                        return status;
                    }
                    else
                    {
                        List<LossStat> tailModel1 = new List<LossStat>();

                        var dates = collection.Select(m => m.StatisticTime).ToList();
                        //统计共间隔了几个小时
                        for (int index = 1; index < dates.Count(); index++)
                        {
                            var currentDate = Convert.ToDateTime(dates[index] + ":00:00");
                            var date = Convert.ToDateTime(dates[index - 1] + ":00:00");
                            var hours = currentDate - date;
                            if ((int)hours.TotalHours != 1)//说明中间有间隔的小时
                            {
                                tailModel1.Add(new LossStat
                                {
                                    TailModel = collection[index],
                                    LossCount = (int)(currentDate - date).TotalHours,
                                });
                            }
                        }

                        #region 修改连续时间的统计数据统计值
                        foreach (var item in tailModel1)
                        {
                            string sql = "insert into " + config.StatisticTableName + "(设备编码,指标名称,更新时间,统计周期,统计时间,统计类型,统计值,统计值发生时间) values";
                            //计算统计值
                            var result = item.TailModel.StatisticValue / item.LossCount;
                            List<string> timeSection = new List<string>();
                            for (int lossIndex = 1; lossIndex < item.LossCount; lossIndex++)
                            {
                                //计算归并时间
                                var currentDateStr = Convert.ToDateTime(item.TailModel.StatisticTime + ":00:00").AddHours(-lossIndex).ToString("yyyy-MM-dd HH");
                                string temp = string.Format("(@deviceCode,@indicatorName,'{0}',@cycle,'{1}','{2}',{3},'{4}')", DateTime.Now, currentDateStr, item.TailModel.StatisticType, result, DateTime.Now);
                                timeSection.Add(temp);//添加后续的数据
                                list.Add(DeviceSql.InsertErrorCorrectSql(new List<ErrorCorrectionRecord>{new ErrorCorrectionRecord {
                                     Code=model.deviceCode,
                                     IndicatorName=model.indicatorName,
                                      OperationType=OperationType.修改统计数据.ToString(),
                                       OperationRemark =$"修正设备:{model.deviceCode},统计类型:{model.statType},统计周期:{model.cycle},统计时间:{currentDateStr}数据",
                                       Operator =userName,
                                       BeforeValue=null,
                                       AfterValue =result.ToString(),
                                       HappenTime =DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}
                                     }).FirstOrDefault());
                            }
                            sql += string.Join(",", timeSection);
                            string sql2 = string.Format("update {0} set 统计值={1} where ID={2}", config.StatisticTableName, result, item.TailModel.ID);
                            list.Add(sql);
                            list.Add(sql2);
                        }
                        break;
                        #endregion
                    }
            }
            #endregion
            if (list.Count > 0)
            {
                try
                {
                    await _dapperService.ExecuteTransactionAsync(string.Join(';', list.ToArray()), new { model.deviceCode, model.indicatorName, model.cycle });
                }
                catch (Exception ex)
                {
                    throw new Exception("纠正统计数据失败! 原因:" + ex.Message);
                }
            }
            else
            {
                status.info = "无需要修正数据";
            }
            return status;
        }
        /// <summary>
        /// 转换成模型
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private StatAvgModel ResolveRowToModel(DataRow row)
        {
            return new StatAvgModel()
            {
                ID = Convert.ToInt64(row["ID"]),
                StatisticTime = DBTool.ToString(row["统计时间"]),
                StatisticType = DBTool.ToString(row["统计类型"]),
                StatisticValue = DBTool.ToFloat(row["统计值"]),
            };
        }
        /// <summary>
        /// 检查传入的参数格式
        /// </summary>
        /// <param name="dataList"></param>
        /// <returns></returns>
        private List<DeviceAttribute> CheckDeviceAttribute(List<DeviceAttribute> dataList)
        {
            return dataList.Where(x => string.IsNullOrEmpty(x.SensorName) || !DateTime.TryParse(x.PT, out DateTime PT) || !float.TryParse(x.PV, out float PV)).ToList();
        }


        #region 统计服务方法
        /// <summary>
        /// 手工重新统计设备统计数据
        /// </summary>
        /// <param name="deviceType">设备类型,可以为空(多个用逗号分隔)</param>
        /// <param name="deviceCodeList">需要统计的设备编码，可以为空(多个用逗号分隔)</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        private async Task<Status> ManualStatisticService(string deviceType, string deviceCodeList, DateTime startTime, DateTime endTime)
        {
            Status status = new Status();
            try
            {
                string content = JsonConvert.SerializeObject(
     new StatisticModel
     {
         deviceType = deviceType,
         deviceCodeList = deviceCodeList,
         startTime = startTime.ToString("yyyy-MM-dd HH:mm:ss"),
         endTime = endTime.ToString("yyyy-MM-dd HH:mm:ss")
     }
     ) ;
                var status1 = await this.GetResult("Statistic/ManualStatistic", content);
                
                status.statusCode = status1.statusCode;
                status.info = status1.info;
                
            }
            catch (Exception ex)
            {
                status.statusCode = "0001";
                status.info = "统计报错:" + ex.Message;
            }
            return status;
        }
        #endregion

        /// <summary>
        /// 查询设备类型的触发指标
        /// </summary>
        /// <param name="deviceType">设备类型：FarmLand，AgriculturalMachinery（多个的话用逗号隔开）</param>
        /// <returns></returns>
        public async Task<List<DeviceRunLog>> GetTriggerIndicator(string deviceType)
        {
            StringBuilder sql = new StringBuilder(" SELECT 设备类型名,触发数据源 FROM 数据_触发_配置表");
            if (!string.IsNullOrEmpty(deviceType))//选择设备类型
            {
                sql.Append(" WHERE 设备类型名 IN  @deviceType ");
            }
            List<DeviceRunLog> result = new List<DeviceRunLog>();
            var dt = await _dapperService.QueryAsync(sql.ToString(), new { deviceType = deviceType?.Split(',') });
            if (dt == null || dt.Rows == null)
            {
                return result;
            }
            foreach (DataRow row in dt.Rows)
            {
                string _dtype = DBTool.ToString(row["设备类型名"]);
                string _indicator = DBTool.ToString(row["触发数据源"]);
                var t = result.Where(it => it.DeviceType.Equals(_dtype)).FirstOrDefault();
                if (t == null)
                {
                    t = new DeviceRunLog
                    {
                        DeviceType = _dtype,
                        Indicator = new List<string>() { _indicator },
                    };
                    result.Add(t);
                }
                else
                {
                    t.Indicator.Add(_indicator);
                }
            }
            return result;
        }
        /// <summary>
        /// 获取设备推送历史数据
        /// </summary>
        /// <returns></returns>
        public async Task<PagedList<DeviceRunLogs>> GetTiggerLog(DeviceRunLogSearch search)
        {
            if (search.pageIndex <= 0)
            {
                search.pageIndex = 1;
            }
            if (search.pageSize <= 0)
            {
                search.pageSize = 50;
            }
            List<IotDeviceTypeConfig> devicetypes = new List<IotDeviceTypeConfig>();
            if (string.IsNullOrEmpty(search.deviceType))//如果设备类型为空 则按照权限过滤
            {
                devicetypes = await GetDeviceTypeConfigList();
            }
            else
            {
                devicetypes = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(search.deviceType);
            }
            if (devicetypes == null || devicetypes.Count == 0)
            {
                throw new Exception("请输入正确的DeviceType!");
            }
            List<string> sqllist = new List<string>();
            foreach (var item in devicetypes)
            {
                sqllist.Add($"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称 FROM {item.AccountTableName} WHERE 是否删除=0");
            }
            StringBuilder sql = new StringBuilder($@"  SELECT  data.设备编码 DeviceCode,acc.设备名称 DeviceName,
                            config.设备类型名 as DeviceType,data.指标名称 as DeviceIndicator,
                            data.实时值 as RealTimeValue,data.结束时间 as PushTime,notice.推送人 as Pusher,notice.指标值描述 as ValueDescription
                            FROM 数据_触发_配置表 config
                            INNER JOIN 数据_触发_数据表 data ON data.触发器配置ID = config.ID
                            INNER JOIN 数据_触发_通知表 notice ON notice.触发配置ID = config.ID
                            LEFT JOIN ({string.Join(" UNION ", sqllist)}) acc ON acc.编码 = data.设备编码 WHERE 1=1 ");

            if (!string.IsNullOrEmpty(search.deviceType))
            {
                sql.Append(" AND 设备类型名 IN @deviceType ");
            }
            if (!string.IsNullOrEmpty(search.indicator))
            {
                sql.Append(" AND data.指标名称 IN @indicator ");
            }
            if (!string.IsNullOrEmpty(search.deviceName))
            {
                sql.Append(" AND acc.设备名称 LIKE @Name ");
            }
            if (!string.IsNullOrEmpty(search.dateFrom) && !string.IsNullOrEmpty(search.dateTo))
            {
                sql.Append(" AND data.结束时间 BETWEEN @dateFrom AND @dateTo ");
            }
            if (!string.IsNullOrEmpty(search.deviceCode))
            {
                sql.Append(" AND data.设备编码 = @Code ");
            }

            if (search.userID > 0 && search.userAccess)
            {
                string per = await _businessService.GetPermissionSql(search.userID, "");
                if (!string.IsNullOrWhiteSpace(per))
                {
                    sql.Append(" AND data.设备编码 in (" + per + ") ");
                }
            }
            string _ordersql = "";
            if (!string.IsNullOrEmpty(search.orderbyAndSort) && Regex.IsMatch(search.orderbyAndSort, @"^[\w\s,.]+$"))
            {
                if (!search.orderbyAndSort.ToLower().Contains("pushtime"))
                {
                    _ordersql = $" PushTime desc," + search.orderbyAndSort;
                }
                else
                {
                    _ordersql = " " + search.orderbyAndSort + " ";
                }
            }
            else
            {
                _ordersql = "  PushTime desc ";
            }

            PagedList<DeviceRunLogs> result = new PagedList<DeviceRunLogs>();
            result.PageIndex = search.pageIndex;
            result.PageSize = search.pageSize;

            var param = new
            {
                deviceType = search.deviceType?.Split(','),
                Name = "%" + search.deviceName + "%",
                dateFrom = search.dateFrom?.ToString(),
                dateTo = search.dateTo?.ToString(),
                indicator = search.indicator?.Split(','),
                Code = search.deviceCode
            };
            result.TotalCount = await _dapperService.QueryCountAsync(sql.ToString(), param);
            string sqlStr = _dapperService.GetPageSql(sql.ToString(), _ordersql, search.pageIndex, search.pageSize);
            result.list = (await _dapperService.QueryAsync<DeviceRunLogs>(sqlStr, param)).ToList();
            return result;
        }

        /// <summary>
        /// 自动获取常规传感器清洗后的数据 (批量接口)
        /// </summary>
        /// <param name="serach"></param>
        /// <returns></returns>
        public async Task<PagedList<DeviceMonitorData>> GetDevicesCleanHisotryDatas(DeviceMonitorSerach serach)
        {
            if (serach.PageIndex <= 0)
            {
                serach.PageIndex = 1;
            }
            if (serach.PageSize <= 0)
            {
                serach.PageSize = 5;
            }
            if (string.IsNullOrWhiteSpace(serach.BTime))
            {
                serach.BTime = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (string.IsNullOrWhiteSpace(serach.ETime))
            {
                serach.ETime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            var result = await _deviceManageService.GetDevicesCleanHisotryDatas(serach);

            return result;

        }
        /// <summary>
        /// 获取传感器自动清洗后数据 （针对站点）
        /// </summary>
        /// <param name="search">请求数据</param>
        /// <returns></returns>
        public async Task<List<SensorsCleanDataModel>> GetSensorsCleanDataForStation(SensorsStationCleanSearch search)
        {
            return await _deviceManageService.GetSensorsCleanDataForStation(search);
        }
    }
}
