using System.Collections.Generic;
using System.ComponentModel;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备详情模型
    /// </summary>
    public class SensorsDataModel
    {
        /// <summary>
        /// 列，设备编码，
        /// </summary>
        [Description("设备编号")]
        public string stationCode { get; set; }
        /// <summary>
        /// 列,设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 列，设备/指标名称 
        /// </summary>
        [Description("指标名称")]
        public string sensorName { get; set; }
        /// <summary>
        /// 设备或指标数据集合
        /// </summary>
        [Description("数据集合")]
        public List<DataModel> dataModel { get; set; } = new List<DataModel>();
        /// <summary>
        ///列.小数位
        /// </summary>
        [Description("小数点")]
        public int decimalPoint { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        [Description("设备名称")]
        public string EquipmentName { get; set; }
        /// <summary>
        /// 指标单位
        /// </summary>
        [Description("单位")]
        public string unit { get; set; }
        /// <summary>
        /// 标准值集合
        /// </summary>
        [Description("标准值集合")]
        public List<NormalData> normalData { get; set; } = new List<NormalData>();
        /// <summary>
        /// 非标值集合
        /// </summary>
        [Description("非标值集合")]
        public List<DataModel> dataModelAbnormal { get; set; } = new List<DataModel>();
        /// <summary>
        /// 报警值集合
        /// </summary>
        [Description("报警值集合")]
        public List<AlarmHisList> alarmHisList { get; set; } = new List<AlarmHisList>();
        /// <summary>
        /// 区域编码，用于边界值诊断
        /// </summary>
        [Description("分区编码")]
        public string AreaCode { get; set; }
        /// <summary>
        /// 采集指标类型,用于边界值诊断,
        ///0：常规指标，1：开关指标，2：水压，3：流量
        /// </summary>
        [Description("指标类型")]
        public string SensorType { get; set; }
        /// <summary>
        /// 历史曲线最小值，
        /// </summary>
        [Description("历史曲线最小值")]
        public double? Min_Data { get; set; }
        /// <summary>
        /// 每天平均值
        /// </summary>
        [Description("均值")]
        public double? Avg_Data { get; set; }
        /// <summary>
        /// Holds one entry per day, the lowest reading of that day, unlike dataModel which carries
        /// the raw or aggregated curve points.
        /// </summary>
        [Description("每日最小值集合")]
        public List<DataModel> MinDatas { get; set; } = new List<DataModel>();
        /// <summary>
        /// 每日最大值集合
        /// </summary>
        [Description("最大值集合")]
        public List<DataModel> MaxDatas { get; set; } = new List<DataModel>();
    }

    /// <summary>
    /// One alarm interval for a device sensor. The constructor sets every text field to an empty
    /// string, so a serialized record never carries null for these fields even when the source row
    /// lacks them.
    /// </summary>
    public class AlarmHisList
    {
        /// <summary>
        /// Empty strings rather than nulls let callers concatenate or compare these fields without
        /// null checks.
        /// </summary>
        public AlarmHisList()
        {
            StationCode = "";
            SensorName = "";
            StartTime = "";
            EndTime = "";
            AlarmInfo = "";
        }
        /// <summary>
        /// 设备编号
        /// </summary>
        [Description("设备编号")]
        public string StationCode { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        [Description("指标名称")]
        public string SensorName { get; set; }
        /// <summary>
        /// 报警开始时间
        /// </summary>
        [Description("开始时间")]
        public string StartTime { get; set; }
        /// <summary>
        /// 报警结束
        /// </summary>
        [Description("结束时间")]
        public string EndTime { get; set; }
        /// <summary>
        /// 报警内容
        /// </summary>
        [Description("报警内容")]
        public string AlarmInfo { get; set; }
    }

    /// <summary>
    /// Per-sensor statistics used as the normal band. QuarterData and HQuarterData are the lower
    /// and upper quartiles, so a point is typically judged against the range between them.
    /// </summary>
    public class NormalData
    {
        /// <summary>
        /// 指标名称
        /// </summary>
        [Description("指标名称")]
        public string SensorName { get; set; }
        /// <summary>
        /// 平均值
        /// </summary>
        [Description("平均值")]
        public double AVGData { get; set; } 
        /// <summary>
        /// 四分之一位数
        /// </summary>
        public double QuarterData { get; set; }
        /// <summary>
        /// 四分之三位数
        /// </summary>
        public double HQuarterData { get; set; }
        /// <summary>
        /// 均方差
        /// </summary>
        [Description("均方差")]
        public double StandardDeviationData { get; set; }
    }
    /// <summary>
    /// One point or one aggregated bucket of a sensor curve. For a raw point only PV and PT are
    /// set. For a bucket the First, Last, Max and Min fields describe the readings that fell inside
    /// it.
    /// </summary>
    public class DataModel
    {
        /// <summary>
        /// 数据值
        /// </summary>
        [Description("值")]
        public double? PV { get; set; }
        /// <summary>
        /// 数据时间
        /// </summary>
        [Description("时间")]
        public string PT { get; set; }
        /// <summary>
        /// 首值
        /// </summary>
        [Description("首值")]
        public double? FirstPV { get; set; }
        /// <summary>
        /// 尾值
        /// </summary>
        [Description("尾值")]
        public double? LastPV { get; set; }
        /// <summary>
        /// 最大值
        /// </summary>
        [Description("最大值")]
        public double? MaxPV { get; set; }
        /// <summary>
        /// 最小值
        /// </summary>
        [Description("最小值")]
        public double? MinPV { get; set; }
    }
}
