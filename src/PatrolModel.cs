using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    #region 运行状态新增
    /// <summary>
    /// 巡检方案
    /// </summary>
    public class SchemeAdd
    {
        /// <summary>
        /// 方案名称
        /// </summary>
        [Required]
        public string schemeName { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        [Required]
        public int userId { get; set; }
    }

    /// <summary>
    /// 巡检方案
    /// </summary>
    public class SchemeListResult
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }

        /// <summary>
        /// 巡检方案
        /// </summary>
        public List<SchemeMain> schemeInfos { get; set; }
    }

    /// <summary>
    /// 巡检方案主表
    /// </summary>
    public class SchemeMain
    {
        /// <summary>
        /// 方案Id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string schemeName { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public int enable { get; set; }
    }

    /// <summary>
    /// 巡检方案详细信息
    /// </summary>
    public class SchemeInfo
    {

        /// <summary>
        /// 方案ID，新建为0，编辑为>0
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string schemeName { get; set; }

        /// <summary>
        /// 巡检类型：period/date
        /// </summary>
        public string schemeType { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? startDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? endDate { get; set; }

        /// <summary>
        /// 周期
        /// </summary>
        public int cycle { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 推送方式
        /// </summary>
        public string pushMode { get; set; }
        /// <summary>
        /// 接收人
        /// </summary>
        public string pusher { get; set; }
        /// <summary>
        /// 推送组
        /// </summary>
        public string pushGroup { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        public string[] deviceCodes { get; set; }

        /// <summary>
        /// 标签配置版本号
        /// </summary>
        public string FVersion { get; set; }

        /// <summary>
        /// 标签配置
        /// </summary>
        public List<SchemeSensor> sensorConfigs { get; set; }
    }

    /// <summary>
    /// 标签配置
    /// </summary>
    public class SchemeSensor
    {
        /// <summary>
        /// 标签名称
        /// </summary>
        public string sensorName { get; set; }

        /// <summary>
        /// 判定方式：Automatic（差值法）或Manual（手动输入）
        /// </summary>
        public string computeMode { get; set; }

        /// <summary>
        /// 正常值低限
        /// </summary>
        public float? lowLimit { get; set; }

        /// <summary>
        /// 正常值高限
        /// </summary>
        public float? highLimit { get; set; }

        /// <summary>
        /// 正常值
        /// </summary>
        public string normalValue { get; set; }
    }

    /// <summary>
    /// 标签配置（按版本）
    /// </summary>
    public class VersionConfig : SchemeSensor
    {
        /// <summary>
        /// 配置版本号
        /// </summary>
        public string FVersion { get; set; }
    }

    /// <summary>
    /// 标签配置（按设备）
    /// </summary>
    public class DeviceConfig : SchemeSensor
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string deviceCode { get; set; }
    }

    /// <summary>
    /// 新建方案返回
    /// </summary>
    public class Item
    {
        /// <summary>
        /// 方案Id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string name { get; set; }
    }
    #endregion

    #region 巡检任务alpha版本
    /// <summary>
    /// 运行状态维护返回
    /// </summary>
    public class PatrolDevice
    {
        public string code { get; set; }
        public string name { get; set; }
        public string shortName { get; set; }
        public string picImage { get; set; }
        public string point { get; set; }
    }

    /// <summary>
    /// 运行状态维护返回
    /// </summary>
    public class PatrolDevices
    {
        public string DeviceType { get; set; }

        /// <summary>
        /// Devices is an IEnumerable. If a deferred LINQ query is assigned, it runs during
        /// serialization and again on every further enumeration.
        /// </summary>
        public IEnumerable<PatrolDevice> Devices { get; set; }
    }

    /// <summary>
    /// 运行状态站点信息更新
    /// </summary>
    public class PatrolJobModel
    {
        /// <summary>
        /// SettingID and sensorId are non-nullable ints, so an omitted value binds as 0.
        /// </summary>
        public int SettingID { get; set; }
        public string name { get; set; }

        public string code { get; set; }

        public int sensorId { get; set; }

        public string type { get; set; }

        /// <summary>
        /// low and high are nullable, so either bound may be left unset.
        /// </summary>
        public float? low { get; set; }

        public float? high { get; set; }

        public string value { get; set; }
    }
    #endregion

    /// <summary>
    /// 定时任务配置
    /// </summary>
    public class AgentConfig
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 路由
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 绝对路径
        /// </summary>
        public bool Absolute { get; set; }
        /// <summary>
        /// 路由header
        /// </summary>
        public string CustomHeader { get; set; }
        /// <summary>
        /// StartFrom and EndAt are strings, not DateTime, so their format is not checked when the
        /// object is bound.
        /// </summary>
        public string StartFrom { get; set; }
        public string EndAt { get; set; }
        /// <summary>
        /// 容忍时长
        /// </summary>
        public TimeSpan? Tolerate { get; set; }
        /// <summary>
        /// 时间单位
        /// </summary>
        public string LoopMode { get; set; }
        /// <summary>
        /// LoopUnit and MonthOfYear through HourOfDay are strings, so whatever reads them must
        /// parse the values.
        /// </summary>
        public string LoopUnit { get; set; }
        public string MonthOfYear { get; set; }
        public string WeekOfMonth { get; set; }
        public string DayOfWeek { get; set; }
        public string DayOfMonth { get; set; }
        public string HourOfDay { get; set; }

        /// <summary>
        /// cron表达式
        /// </summary>
        public string Interval { get; set; }

        /// <summary>
        /// -1 equals Timeout.Infinite in .NET; Timeout below uses the same default.
        /// </summary>
        public int MillisecondsTimeout { get; set; } = -1;
        public bool UsePostState { get; set; }
        public bool AllowReentrant { get; set; }
        /// <summary>
        /// AllowLog and Enabled default to true, so a configuration that omits them gives an
        /// enabled task with logging on.
        /// </summary>
        public bool AllowLog { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public int Timeout { get; set; } = -1;
    }
}
