using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gridify;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// GetAlarmRealTime and GetAlarmRealTimeV3 match IAlarmRepository's signatures parameter for
    /// parameter, so change both interfaces together. Statistic queries take string dates and pair
    /// userID with userAccess. GetSensorPassRate is the exception and takes DateTime bounds.
    /// </summary>
    public interface IAlarmService : IScopedAutoDIable
    {
        #region Ado操作告警方案等信息
        /// <summary>
        /// 保存新增告警方案名称
        /// </summary>
        /// <param name="schem">参数</param>
        /// <returns></returns>
        Task<int> InsertAlarmSchemeName(AlarmSchem schem);

        /// <summary>
        /// 保存告警设置详情
        /// </summary>
        /// <returns></returns>
        Task SaveAlarmInfoDetail(AlarmInfoDetail detail);

        /// <summary>
        /// 更新告警设置详情
        /// </summary>
        /// <returns></returns>
        Task<string> UpdateAlarmInfoDetail(AlarmInfoDetail detail);

        /// <summary>
        /// 删除告警设置
        /// </summary>
        /// <returns></returns>
        Task DeleteAlarmScheme(int id);

        /// <summary>
        /// 停用告警方案
        /// </summary>
        /// <param name="id">告警方案ID</param>
        /// <returns></returns>
        Task StopAlarmScheme(int id);

        /// <summary>
        /// 启用告警方案
        /// </summary>
        /// <param name="id">告警方案ID</param>
        /// <returns></returns>
        Task StartAlarmScheme(int id);

        /// <summary>
        /// 告警方案名称列表
        /// </summary>
        /// <param name="devicecodes">设备编码 如果传了设备编码，数据权限，查看配置了的设备编码</param>
        /// <returns></returns>
        Task<IEnumerable<AlarmSchemeInfo>> GetAlarmSchemeList(string deviceType, string alarmType, string name, string devicecodes, string groupNames);

        /// <summary>
        /// 查询单指标告警方案
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<SensorAlarmInfo>> GetSensorAlarmRule(string deviceCode, string indexName);

        /// <summary>
        /// 查询设备类型告警方案
        /// </summary>
        /// <returns></returns>
        Task<List<AlarmReturnInfo>> GetDeviceAlarmRule(string deviceType);

        /// <summary>
        ///单指标合格率
        /// </summary>
        /// <returns></returns>
        Task<double> GetSensorPassRate(string deviceCode, string sensorIds, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// 查询告警设置详情
        /// </summary>
        /// <param name="id">告警方案Id</param>
        /// <returns></returns>
        Task<List<AlarmInfoDetail>> GetAlarmSchemeDetail(int id);

        /// <summary>
        /// 查询设备类型指标
        /// </summary>
        /// <param name="model">设备类型</param>
        /// <returns></returns>
        Task<List<string>> GetTagNameList(IndecatorM model);

        /// <summary>
        /// 告警事件类型
        /// </summary>
        /// <returns></returns>
        Task<List<AlarmEvent>> GetAlarmEventTypeList();

        /// <summary>
        /// 重新缓存告警用户到redis
        /// </summary>
        /// <returns></returns>
        Task<bool> AlertCacheUsers();


        #region Bll

        /// <summary>
        /// 告警转请件工单
        /// </summary>
        /// <returns></returns>
        Task AutoTurnToRepairOrder();

        /// <summary>
        /// 实时计算告警监听
        /// </summary>
        /// <returns></returns>
        Task RegAlarmListener();

        /// <summary>
        /// Counterpart of RegAlarmListener. It returns nothing, so a caller cannot tell whether a
        /// listener was registered before the call.
        /// </summary>
        Task DeleteAlarmListener();

        /// <summary>
        /// Returns no status; a failure can only surface as a faulted task.
        /// </summary>
        Task EndAlarm();

        /// <summary>
        /// Reports the job state as a bool. StartDBJob and StopDBJob report their outcome through
        /// Panda.Common.JSONResult.Status instead.
        /// </summary>
        Task<bool> IsJobStart();

        /// <summary>
        /// Returns a Status rather than a bool, unlike StartIOTAlarm. Callers have to inspect the
        /// result instead of relying on an exception.
        /// </summary>
        Task<Panda.Common.JSONResult.Status> StartDBJob();

        /// <summary>
        /// Same result convention as StartDBJob, so check the returned Status before assuming the
        /// job has stopped.
        /// </summary>
        Task<Panda.Common.JSONResult.Status> StopDBJob();

        /// <summary>
        /// Like EndAlarm, this returns nothing, so the outcome is visible only if the task faults.
        /// </summary>
        Task DisableTrigger();

        /// <summary>
        /// 告警程序是否启用
        /// </summary>
        /// <returns></returns>
        Task<bool> IsIOTAlarm();

        /// <summary>
        /// 开启告警
        /// </summary>
        /// <returns></returns>
        Task<bool> StartIOTAlarm();

        /// <summary>
        /// 停止告警
        /// </summary>
        /// <returns></returns>
        Task<bool> StopIOTAlarm();

        /// <summary>
        /// 即席查询告警信息
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="level"></param>
        /// <param name="type"></param>
        /// <param name="userID"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="code"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        Task<List<AlarmRecord>> GetAlarmRealTime(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess);

        /// <summary>
        /// 即席查询告警信息
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="level"></param>
        /// <param name="type"></param>
        /// <param name="userID"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="code"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess, bool isFocus, int pageIndex, int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack);
        /// <summary>
        /// 告警反馈
        /// </summary>
        /// <param name="alertID"></param>
        /// <param name="words"></param>
        /// <returns></returns>
        Task AddAlarmFeedBack(int alertID,string userName, string words, bool IsTransWorkOrder);


        /// <summary>
        /// 告警处置建议
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<AlarmAdvice>> GetAlarmAdvice(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);

        /// <summary>
        /// 告警对比
        /// </summary>
        /// <returns></returns>
        Task<AlarmYoY> GetAlarmCompare(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess);

        /// <summary>
        /// 告警故障 TOP
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<AlarmFaultModel>> GetAlarmFaultRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);

        /// <summary>
        /// 告警风险 TOP
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);

        /// <summary>
        /// 风险处理建议
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskSuggestions(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);

        /// <summary>
        /// 薄弱环节
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskFactor(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);

        /// <summary>
        /// 能力评估
        /// </summary>
        /// <returns></returns>
        Task<Evaluation> GetCapabilityEvaluation(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);

        /// <summary>
        /// 告警历史 A
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<AlarmCountStatics>> GetAlarmHistoryCurve(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess);

        /// <summary>
        /// 告警事件统计
        /// </summary>
        /// <returns></returns>
        Task<AlarmStatics> GetAlarmTypeStatics(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);

        #endregion
        #endregion
    }
}
