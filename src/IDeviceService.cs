using Panda.Common;
using Panda.Common.JSONResult;
using Panda.Monitor.ApplicationCore.PandaAcs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Main device service for trees, real-time and historical reports, alarms, menus and device
    /// details. Most list methods take a userID and userAccess pair that scopes results to the
    /// devices the user can see.
    /// </summary>
    public interface IDeviceService : IScopedAutoDIable
    {
        /// <summary>
        /// 设备树操作
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<DeviceTreeModel>> DeviceTree(Q_DeviceTree query);

        /// <summary>
        /// 设备动态清单列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<DeviceInfo>> DeviceRealInfo(Q_DeviceRealInfo query);

        /// <summary>
        /// 站点滚动展示信息
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<List<SensorsDataModel>> SensorsDataForStation(Q_SensorsData query);

        


        /// <summary>
        /// 设备历史监测报表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<EquipmentData>> EquipmentDataReport(Q_DeviceReport query);

        /// <summary>
        /// Same query type and result as EquipmentDataReport, served by a separate path. Keep the
        /// query shape the same for both.
        /// </summary>
        Task<PagedList<EquipmentData>> EquipmentDataReportByBack(Q_DeviceReport query);

        /// <summary>
        /// 多设备设备历史监测报表
        /// </summary>
        /// <param name="querys"></param>
        /// <returns></returns>
        Task<PagedList<EquipmentData>> EquipmentDataReports(Q_DeviceReports querys);

        /// <summary>
        /// 历史数据统一接口
        /// </summary>
        /// <param name="querys"></param>
        /// <returns></returns>
        Task<PagedList<EquipmentHisData>> EquipmentDataHisReport(Q_DeviceHisReport querys);

        /// <summary>
        /// 设备历史监测报表-返回业务指标
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<EquipmentData>> EquipmentDataReportV2(Q_DeviceReport query);

        /// <summary>
        /// 获取设备类型列表
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<DeviceTypeM>> GetDeviceTypeList(int userId, bool userAccess);

        /// <summary>
        /// 查询设备的日志记录列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<RunLogHistory>> GetRunLogHistory(QueryRunLog query);
        /// <summary>
        /// 导出设备日志记录列表
        /// </summary>
        /// <param name="exportRunLog"></param>
        /// <returns></returns>
        Task<string> ExportDeviceHistoryInfo(ExportRunLog exportRunLog);
        /// <summary>
        ///获取设备视频清单
        /// </summary>
        /// <returns></returns>
        Task<List<VideoInfoVM>> GetDeviceVideoList(string deviceType, string queryInfo, int userID, int pageIndex, int pageSize,int level);
        /// <summary>
        ///获取各个设备中传感器数据的状态 （报警等级 ，ORP越限等级，水压升降）
        /// </summary>
        /// <returns></returns>
        Task<List<DeviceSensorDataAnalysis>> GetDeviceSensorStatus(string deviceType, string deviceCode, string sensorName, string dateFrom, string dateTo, string direction, int userID, bool userAccess, int ? startStatus);
        /// <summary>
        /// 根据业务指标查询结果 （饼状图）
        /// </summary>
        /// <returns></returns>
        Task<IndexStatSum> GetIndexStat(string BussinessIndicator,string dType,string deviceCodes, string computeType, string startTime, string endTime, string dateType, string staticType, int userID, bool userAccess);
        /// <summary>
        ///获取各个设备中传感器数据同比环比对比数据 
        /// </summary>
        /// <returns></returns>
        Task<List<EquipmentDataCompare>> GetSensorDataCompare(string deviceType, string sensorName, string supplyType, string dateType, string largeTime, string smallTime, string queryInfo, string orderField, string direction, int userID, bool userAccess);

        /// <summary>
        /// 运行时间报表
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<List<NameData>> GetRunHourDataReport(string accountName, string code, string name, string type);

        /// <summary>
        /// 设备状态统计查询
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<DeviceTotal> DevicesStatisAnalysis(DeviceStatisSearch search);

        /// <summary>
        /// 设备在线率统计
        /// </summary>
        /// <param name="deviceTypes"></param>
        /// <returns></returns>
        Task<DeviceOnLineStat> GetDeviceOnLineStat(string deviceTypes, int userID, bool userAccess);

        /// <summary>
        /// 获取设备基础信息
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<DeviceInfo>> GetDeviceRealInfo(DeviceRealInfoSearch search);

        /// <summary>
        /// 获取设备传感器信息(液位,压力,流量,电压,电流)
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<DeviceSensorData>> RealDataBySensorType(Q_RealDataBySensor query);


        /// <summary>
        /// 实时统计
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<DeviceTotal> RealStatAnalyBySensorType(Q_RealDataBySensor query);

        /// <summary>
        /// 设备类型报警等级分布
        /// </summary>
        /// <param name="deviceCodes"></param>
        /// <returns></returns>
        Task<List<ValueName>> GetAlarmRealLevelInfo(List<string> deviceCodes);

        /// <summary>
        /// 设备状态报表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<PagedList<DeviceState>> GetDeviceStateReport(Q_DeviceState query);

        /// <summary>
        /// 设备状态报告导出
        /// </summary>
        /// <param name="DeviceType"></param>
        /// <param name="UserID"></param>
        /// <param name="UserAccess"></param>
        /// <param name="QueryInfo"></param>
        /// <param name="Fields"></param>
        /// <param name="OnlineState"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sortFieldsAndDirection"></param>
        /// <param name="isAll"></param>
        /// <param name="belongArea"></param>
        /// <param name="belongWater"></param>
        /// <returns></returns>
        Task<Stream> ExportDeviceStateReport(string DeviceType, int UserID, bool UserAccess, string QueryInfo, string Fields, string OnlineState, int pageIndex, int pageSize, string sortFieldsAndDirection, bool isAll,string belongArea,string belongWater);

        /// <summary>
        /// 设备清单信息
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<DeviceListModel>> GetEquipmentInfo(EquipmentInfoSearch search);


        /// <summary>
        /// 设备操控列表
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<DeviceCheckedModel>> GetDeviceCheckedList(DeviceCheckedSearch search);

        /// <summary>
        /// 操控权限设置
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        Task SaveControlRole(ControlRole control);


        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="deviceCode">设备编码</param>
        /// <param name="deviceType">设备类型</param>
        /// <returns></returns>
        Task<DeviceInfoModel> GetDeviceInfo(string deviceCode, string deviceType);

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        Task<List<string>> GetDevicePicture(string deviceCode, string deviceType);

        /// <summary>
        /// 获取设备数总数
        /// </summary>
        /// <returns></returns>
        Task<AuthTotal> GetDeviceAuthTotal(bool IsUser, int UserId);


        /// <summary>
        /// 查询设备详细运行数据
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<EquipmentData>> GetEquipmentDataReport(EquipmentReportSearch search);

        /// <summary>
        /// 获取设备报警方案
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<List<AlarmSchemeModel>> GetDeviceAlarmScheme(List<AlarmSchemeSearch> search);

        /// <summary>
        /// 获取站点滚动展示信息
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<List<SensorsDataModel>> GetSensorsDataForStation(SensorsStationSearch search);

        /// <summary>
        /// 获取当前报警数据
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<AlarmRecordModel>> GetAlarmRealTime(AlarmRealTimeSearch search);


        /// <summary>
        /// 获取当前报警列表
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<AlarmListModel>> GetAlarmListRealTime(AlarmRealTimeSearch search);

        /// <summary>
        /// 获取报警传感器类型统计
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<IEnumerable<string>> GetAlarmSensorNameTotal(AlarmSensorNameSearch search);


        /// <summary>
        /// 获取报警详情
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<AlarmInfo> GetAlarmInfo(string deviceType, int id, bool IsRealData, bool IsParentChildMap = true);

        /// <summary>
        /// 分页获取历史报警数据
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<AlarmRecordModel>> GetAlarmHistoryByPage(AlarmHistorySearch search);

        /// <summary>
        /// 获取历史报警列表
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<AlarmListModel>> GetAlarmListHistory(AlarmHistorySearch search);

        /// <summary>
        /// 设置用户菜单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task SetUserMenuList(UserMenuModel model);

        /// <summary>
        /// 获取用户菜单
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<UserMenuModel> GetUserMenuList([Required] int userId);
        /// <summary>
        /// 获取公告消息
        /// </summary>
        /// <returns></returns>
        Task<List<NoticeModel>> GetNoticeList();

        /// <summary>
        /// Returns one notice by id. The userId is passed alongside the id, which suggests it is
        /// tied to the requesting user's read state.
        /// </summary>
        Task<NoticeInfo> GetNoticeInfo(int id, int userId);

        /// <summary>
        /// 获取泵房操作日志
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<PumpLogModel>> GetPumpLogList(PumpLogSearch search);

        /// <summary>
        /// 通用接口适用供水设施
        /// GetInfoQutaList
        /// </summary>
        /// <param name="acountName"></param>
        /// <param name="addrSchemeID"></param>
        /// <param name="flag"></param>
        /// <param name="isCommonTag">是否是非设计院 非设计院判断权限方式问题</param>
        /// <returns></returns>
        Task<List<NormInfo>> GetQutaList(string acountName, int addrSchemeID, bool flag,bool isCommonTag=false);

        /// <summary>
        /// Marks a device as followed by the given user. The device is identified by its code, not
        /// its numeric id.
        /// </summary>
        Task SetDeviceAttention(int userId, string deviceCode);

        /// <summary>
        /// 获取设备全部传感器实时值
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<IEnumerable<DeviceSensorValue>> GetAllSensorRealTime(string deviceType, string deviceCode);

        /// <summary>
        /// 查询设备历史监测数据
        /// </summary>
        /// <param name="search">查询条件</param>
        /// <returns></returns>
        Task<IEnumerable<OneSensorValue>> GetDeviceHisData(DeviceHisSearch search);
        /// <summary>
        ///  获取设备所有传感器值
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<List<SensorValueModel>> GetDeivceAllSensorValue(string deviceCode);
        /// <summary>
        /// 获取设备运营分析
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<OperationalAnalysis> GetDeviceOperationalAnalysis(string deviceType, string deviceCode);
        /// <summary>
        /// 获取设备运行监测
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="versionId"></param>
        /// <returns></returns>
        Task<List<OperationMonitor>> GetDeviceOperationMonitor(string deviceCode, string deviceType, int versionId);
        /// <summary>
        /// 获取设备运行监测-运维工况诊断模拟结果
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<List<OperatingCondition>> GetDeviceOperatingCondition(string deviceCode, string deviceType);
        /// <summary>
        /// 获取设备详情右侧面板-故障维修
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        Task<FaultRepairModel> GetFaultRepairMaintenance(string deviceCode, DateTime? startDate, DateTime? endDate);
        /// <summary>
        /// 获取设备详情右侧面板-报警监控
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<List<AlarmMonitoringModel>> GetDeviceAlarmMonitoring(string deviceType, string deviceCode);

        /// <summary>
        /// 获取设备详情右侧面板-设备全生命周期
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<List<DeviceLifeCycle>> GetDeviceLifeCycleList(string deviceCode);

        /// <summary>
        /// 获取纠错记录
        /// </summary>
        /// <returns></returns>
        Task<PagedList<ErrorCorrectionRecord>> GetErrorCorrectionRecords(string code, string operaType, string indicatorName, string startTime, string endTime, int pageIndex, int pageSize);

        /// <summary>
        /// 调用IOTApi进行计算 进行指标计算
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<Status> UpdateStatByIot(DateTime startTime, DateTime endTime, string deviceType, string deviceCode, string userID);

        /// <summary>
        /// 修改统计表属性 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<Status> UpdateStationAttribute(StationAttribute data);

        /// <summary>
        /// 修正历史数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<string> UpdateHisRecord(HisRecord data);

        /// <summary>
        /// 修正统计结果
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Status> CorrectStatRecord(CorrectStatModel model);

        /// <summary>
        /// 获取远程操作日志
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<RemoteOperationLog>> GetRemoteOperationLog(OperationLogSearch search);

        /// <summary>
        /// 获取触发的指标 
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        Task<List<DeviceRunLog>> GetTriggerIndicator(string deviceType);
        /// <summary>
        /// 分页获取触发指标的日志
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<PagedList<DeviceRunLogs>> GetTiggerLog(DeviceRunLogSearch search);

        /// <summary>
        /// 设备搜寻
        /// </summary>
        /// <param name="serach"></param>
        /// <returns></returns>
        Task<PagedList<DeviceMonitorData>> GetDevicesCleanHisotryDatas(DeviceMonitorSerach serach);
        /// <summary>
        /// Cleaned station data; the same signature appears on IDeviceManageService.
        /// </summary>
        Task<List<SensorsCleanDataModel>> GetSensorsCleanDataForStation(SensorsStationCleanSearch search);

        /// <summary>
        /// Returns prediction data for a device, driven by the PredictSearch criteria.
        /// </summary>
        Task<PredictDataResult> GetDevicePredictData(PredictSearch search);
    }
}
