using System;
using System.Collections.Generic;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 移动端实时指标设备查询
    /// </summary>
    public class Q_RealIndicator : Q_Base
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public List<string> deviceTypes { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string IndicatorName { get; set; }
        /// <summary>
        /// 设备名称/简称模糊查询
        /// </summary>
        public string queryInfo { get; set; }
        /// <summary>
        /// 状态：在线、离线、报警
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int userID { get; set; }
        /// <summary>
        /// 是否按用户权限过滤
        /// </summary>
        public bool userAccess { get; set; }
    }

    /// <summary>
    /// 移动端指标设备状态统计查询
    /// </summary>
    public class IndicatorStatusStatic
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public List<string> deviceTypes { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string IndicatorName { get; set; }
        /// <summary>
        /// 设备名称/简称模糊查询
        /// </summary>
        public string queryInfo { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int userID { get; set; }
        /// <summary>
        /// 是否按用户权限过滤
        /// </summary>
        public bool userAccess { get; set; }
    }

    /// <summary>
    /// One device with the live value of the chosen indicator (a row of the mobile indicator list).
    /// </summary>
    public class IndicatorDevice
    {
        /// <summary>
        /// 设备类型序号（排序用）
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备简称
        /// </summary>
        public string ShortName { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 站点ID
        /// </summary>
        public int StationId { get; set; }
        /// <summary>
        /// 点表指标ID
        /// </summary>
        public int PAID { get; set; }
        /// <summary>
        /// 传感器类型ID
        /// </summary>
        public int Typeid { get; set; }
        /// <summary>
        /// 是否关注
        /// </summary>
        public bool IsFocus { get; set; }
        /// <summary>
        /// 小数位数
        /// </summary>
        public int DecimalPoint { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 是否报警
        /// </summary>
        public bool IsAlarm { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string DName { get; set; }
        /// <summary>
        /// 指标值
        /// </summary>
        public object PV { get; set; }
        /// <summary>
        /// 采集时间
        /// </summary>
        public DateTime? PT { get; set; }
        /// <summary>
        /// 是否在线
        /// </summary>
        public bool IsOnline { get; set; }
        /// <summary>
        /// 状态：在线、离线、报警
        /// </summary>
        public string Status { get; set; }
    }

    /// <summary>
    /// A device type with its tables and one indicator of its point table.
    /// </summary>
    public class IotIndicatorM
    {
        /// <summary>
        /// 设备类型配置ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 实时数据表名
        /// </summary>
        public string realTable { get; set; }
        /// <summary>
        /// 台账表名
        /// </summary>
        public string accountTable { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string sensorName { get; set; }
    }
}
