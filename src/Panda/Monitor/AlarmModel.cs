using Panda.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// Identifies a sensor and the time window used to calculate its alarm rate.
    /// </summary>
    public class AlarmRateM
    {
        public int SensorID { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// 报警记录Dto
    /// </summary>
    public class AlarmMonitoringDto
    {
        /// <summary>
        /// AlarmMonitoringDto holds typed values; AlarmMonitoringModel below holds the same data as
        /// preformatted strings for display.
        /// </summary>
        public string schemeName { get; set; }

        /// <summary>
        /// 报警时间
        /// </summary>
        public DateTime startDate { get; set; }

        /// <summary>
        /// 通知开始时间
        /// </summary>
        public DateTime? endDate { get; set; }

        /// <summary>
        /// 报警内容
        /// </summary>
        public string alarmContent { get; set; }

        /// <summary>
        /// 报警等级
        /// </summary>
        public int alarmLevel { get; set; }

        /// <summary>
        /// 反馈id
        /// </summary>
        public int? feedBackId { get; set; }
    }

    /// <summary>
    /// 报警记录模型
    /// </summary>
    public class AlarmMonitoringModel
    {
        /// <summary>
        /// 报警时间
        /// </summary>
        public string startDate { get; set; }

        /// <summary>
        /// 通知时间
        /// </summary>
        public string endDate { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string schemeName { get; set; }

        /// <summary>
        /// 报警等级
        /// </summary>
        public string alarmLevel { get; set; }

        /// <summary>
        /// 报警内容
        /// </summary>
        public string alarmContent { get; set; }

        /// <summary>
        /// 通知时长
        /// </summary>
        public string duration { get; set; }

        /// <summary>
        /// 报警进度
        /// </summary>
        public string alarmProgress { get; set; }
    }

    /// <summary>
    /// 实时报警列表查询参数
    /// </summary>
    public class AlarmRealTimeSearch
    {
        /// <summary>
        /// A deviceType left null or empty is not rejected by validation.
        /// </summary>
        public string deviceType { get; set; }

        /// <summary>
        /// 报警等级
        /// 1:通知;2:告警;3:预警
        /// </summary>
        [Required]
        public string level { get; set; }

        /// <summary>
        /// 1:对象;2:点位;3:设备
        /// </summary>
        [Required]
        public string type { get; set; }

        /// <summary>
        /// [Required] cannot catch a missing page number, since ints default to 0; the paging
        /// bounds are not validated here.
        /// </summary>
        [Required]
        public int pageIndex { get; set; }

        [Required]
        public int pageSize { get; set; }

        /// <summary>
        /// userID takes effect together with the userAccess flag. Both are optional and default to
        /// 0 and false.
        /// </summary>
        public int userID { get; set; }
        public string code { get; set; }
        public bool userAccess { get; set; }

        public bool isFocus { get; set; }

        /// <summary>
        /// 需要排序的字段名，多字段以逗号分隔
        /// </summary>
        public string sortFields { get; set; }

        /// <summary>
        /// 升序（asc）还是降序
        /// </summary>
        public string direction { get; set; }

        /// <summary>
        /// 是否排序
        /// </summary>
        public bool isMarks { get; set; }

        /// <summary>
        /// 点位名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// sensorName is a separate filter from name, the point name.
        /// </summary>
        public string sensorName { get; set; }

        /// <summary>
        /// 过滤反馈处理的报警
        /// </summary>
        public bool isIgnoreAlertFeedBack { get; set; }

        /// <summary>
        /// getChild is false by default, so child stations are included only when the client asks
        /// for them.
        /// </summary>
        public bool getChild { get; set; }
    }

    /// <summary>
    /// 报警监测点列表
    /// </summary>
    public class AlarmSensorNameSearch
    {
        /// <summary>
        /// Same filter shape as the real-time alarm search, minus paging and sorting; isRealData
        /// chooses live data over history.
        /// </summary>
        public string deviceType { get; set; }

        /// <summary>
        /// 报警等级
        /// </summary>
        [Required]
        public string level { get; set; }

        /// <summary>
        /// 报警对象
        /// </summary>
        [Required]
        public string type { get; set; }

        /// <summary>
        /// 实时数据
        /// </summary>
        [Required]
        public bool isRealData { get; set; }

        public int userID { get; set; }
        public string code { get; set; }
        public bool userAccess { get; set; }

        public bool isFocus { get; set; }

        /// <summary>
        /// 点位名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Works like the flag of the same name in the real-time search.
        /// </summary>
        public bool isIgnoreAlertFeedBack { get; set; }
    }

    /// <summary>
    /// 监测点报警记录模型
    /// </summary>
    public class AlarmRecordModel
    {
        /// <summary>
        /// The record list starts empty, so a station with no alarms still serializes as [].
        /// </summary>
        public AlarmRecordModel()
        {
            AlarmRecords = new List<AlarmInfoModel>();
        }

        public string DeviceType { get; set; }
        public string PDeviceType { get; set; }
        public string PStationCode { get; set; }
        public string StationCode { get; set; }
        public string StationName { get; set; }
        public string pStationName { get; set; }
        public int StationID { get; set; }
        /// <summary>
        /// Whether the alarms of this group were turned into work orders.
        /// </summary>
        public bool IsTransWorkOrder { get; set; }
        /// <summary>
        /// Marks whether the station is on the user's watch list.
        /// </summary>
        public bool StationIsAttention { get; set; }

        public List<AlarmInfoModel> AlarmRecords { get; set; }
    }

    /// <summary>
    /// 报警记录模型
    /// </summary>
    public class AlarmInfoModel
    {
        /// <summary>
        /// The integer IDs come from the raw row. The feedback ID and times are carried as
        /// preformatted strings here.
        /// </summary>
        public int AlertlogID { get; set; }
        public int AlertProID { get; set; }
        public int ConfigId { get; set; }
        public string AlertProName { get; set; }
        /// <summary>
        /// 报警类型
        /// </summary>
        public string AlertType { get; set; }
        /// <summary>
        /// 报警等级
        /// </summary>
        public string AlertLevel { get; set; }
        public int StationID { get; set; }
        public int SensorID { get; set; }
        public string SensorName { get; set; }
        /// <summary>
        /// 报警参考值
        /// </summary>
        public string AlertReferValue { get; set; }
        /// <summary>
        /// 报警参考值单位
        /// </summary>
        public string AlertReferUnit { get; set; }
        /// <summary>
        /// 报警值
        /// </summary>
        public string AlertValue { get; set; }
        /// <summary>
        /// 报警值单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 报警开始时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 报警结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 报警描述
        /// </summary>
        public string AlertContent { get; set; }
        /// <summary>
        /// 报警通知内容
        /// </summary>
        public string AlertMsg { get; set; }
        /// <summary>
        /// 报警人
        /// </summary>
        public string AlertPerson { get; set; }
        /// <summary>
        /// 报警通知方式
        /// </summary>
        public string AlertNotify { get; set; }
        /// <summary>
        /// 报警是否消除
        /// </summary>
        public bool IsEnd { get; set; }
        /// <summary>
        /// 报警是否流水
        /// </summary>
        public bool IsTurnSingle { get; set; }
        /// <summary>
        /// 报警备注
        /// </summary>
        public string AlertNote { get; set; }
        /// <summary>
        /// 报警反馈Id
        /// </summary>
        public string AlertFeedBackID { get; set; }
        /// <summary>
        /// 报警反馈人员
        /// </summary>
        public string AlertFeedBackMan { get; set; }
        /// <summary>
        /// 报警反馈时间
        /// </summary>
        public string AlertFeedBackTime { get; set; }
        /// <summary>
        /// 报警反馈内容
        /// </summary>
        public string AlertFeedBackInfo { get; set; }
        /// <summary>
        /// 触发报警的事件编码
        /// </summary>
        public string EventCode { get; set; }
        /// <summary>
        /// 事件状态
        /// </summary>
        public string EventState { get; set; }
        /// <summary>
        /// 报警处理进度
        /// </summary>
        public string ProcessState { get; set; }
        /// <summary>
        /// 组合规则
        /// </summary>
        public string CombiRules { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 事件类型
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// 定制消息
        /// </summary>
        public string CustomizeAlarmContent { get; set; }
    }

    /// <summary>
    /// 报警列表模型
    /// </summary>
    public class AlarmListModel
    {
        /// <summary>
        /// Compact alarm row for list pages; times and level are preformatted strings.
        /// </summary>
        public string DeviceType { get; set; }
        public string PCode { get; set; }
        public string StationCode { get; set; }
        public string StationName { get; set; }
        public int SensorID { get; set; }
        public string SensorName { get; set; }
        public string DeviceAddress { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string AlertLevel { get; set; }
        public string AlertMsg { get; set; }
        /// <summary>
        /// Null when the alarm has no feedback.
        /// </summary>
        public int? AlertFeedBackID { get; set; }
    }

    /// <summary>
    /// 报警方案查询参数
    /// </summary>
    public class AlarmSchemeSearch
    {
        /// <summary>
        /// Every filter is optional; null or empty values skip that filter.
        /// </summary>
        public string deviceType { get; set; }
        public string deviceCode { get; set; }

        /// <summary>
        /// 状态监测指标
        /// </summary>
        public string sensorName { get; set; }
    }

    /// <summary>
    /// 状态监测指标报警方案模型
    /// </summary>
    public class AlarmSchemeDto
    {
        /// <summary>
        /// 报警方案名称
        /// </summary>
        public string SchemeName { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 站点Code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 点位Id
        /// </summary>
        public int PAId { get; set; }

        /// <summary>
        /// Limits are float here, while the rule classes use double, so values may lose precision
        /// when copied across.
        /// </summary>
        public string SensorName { get; set; }
        public string GetValueType { get; set; }
        public float? LLimit { get; set; }
        public float? HLimit { get; set; }
        public float? LLLimit { get; set; }
        public float? HHLimit { get; set; }
        public float? FixedLimit { get; set; }
    }

    /// <summary>
    /// 设备报警方案模型
    /// </summary>
    public class AlarmSchemeModel
    {
        /// <summary>
        /// This is the same limit set as AlarmSchemeDto, keyed by device code and sensor name
        /// instead of scheme and point.
        /// </summary>
        public string deviceCode { get; set; }
        public string sensorName { get; set; }

        public string valueType { get; set; }

        /// <summary>
        /// 值改变
        /// </summary>
        public float? LLimit { get; set; }

        /// <summary>
        /// 一般阈值
        /// </summary>
        public float? HLimit { get; set; }

        /// <summary>
        /// 预警阈值
        /// </summary>
        public float? LLLimit { get; set; }

        /// <summary>
        /// 告警阈值
        /// </summary>
        public float? HHLimit { get; set; }

        /// <summary>
        /// 开关量阈值
        /// </summary>
        public float? FixedLimit { get; set; }
    }
}
