using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 数据清洗指标数据模型
    /// </summary>
    public class SensorsCleanDataModel
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string stationCode { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string sensorName { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string equipmentName { get; set; }
        /// <summary>
        /// 指标单位
        /// </summary>
        public string unit { get; set; }
        #region 指标统计信息
        /// <summary>
        /// 运行时长
        /// </summary>
        public double? runTime { get; set; }
        /// <summary>
        /// 离线次数
        /// </summary>
        public int offlineTimes { get; set; }
        /// <summary>
        /// 在线次数
        /// </summary>
        public int onlineTimes { get; set; }
        /// <summary>
        /// 实时最小值
        /// </summary>
        public double? currentMinData { get; set; }
        /// <summary>
        /// 实时最大值
        /// </summary>
        public double? currentMaxData { get; set; }
        /// <summary>
        /// 实时值
        /// </summary>
        public double? currentData { get; set; }
        /// <summary>
        /// 历史最小值
        /// </summary>
        public double? minData { get; set; }
        /// <summary>
        /// 历史最大值
        /// </summary>
        public double? maxData { get; set; }
        /// <summary>
        /// 均值值
        /// </summary>
        public double? avgData { get; set; }
        /// <summary>
        /// 同比
        /// </summary>
        public double? chainValue { get; set; }
        /// <summary>
        /// 在线率
        /// </summary>
        public double? onlineRate { get; set; }
        /// <summary>
        /// 优良率
        /// </summary>
        public double? goodRate { get; set; }
        /// <summary>
        /// 报警次数
        /// </summary>
        public int alertTimes { get; set; } = 0;
        /// <summary>
        /// 报警时长
        /// </summary>
        public double? alertTime { get; set; }
        #endregion
        /// <summary>
        /// 历史正常曲线数据
        /// </summary>
        public List<DataCleanModel> dataModel { get; set; } = new List<DataCleanModel>();
        /// <summary>
        /// 历史非正常数据
        /// </summary>
        public List<DataCleanModel> dataAbnormalModel { get; set; } = new List<DataCleanModel>();
    }

    /// <summary>
    /// One cleaned curve point or bucket. The DataMember names keep the PV and PT wire names.
    /// IsOnline, IsAlert and IsAbnormal are integer flags, with 0 as the default.
    /// </summary>
    public class DataCleanModel
    {
        /// <summary>
        /// 数据值
        /// </summary>
        [Description("值")]
        [DataMember(Name = "PV")]
        public double? PV { get; set; }
        /// <summary>
        /// 数据时间
        /// </summary>
        [Description("时间")]
        [DataMember(Name = "PT")]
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
        /// <summary>
        /// 差值
        /// </summary>
        [Description("差值")]
        public double? StddevPV { get; set; }
        /// <summary>
        /// 方差
        /// </summary>
        public double? SpreadPV { get; set; }
        /// <summary>
        /// 均值
        /// </summary>
        public double? AvgPV { get; set; }
        /// <summary>
        /// 是否在线
        /// </summary>
        public int IsOnline { get; set; }
        /// <summary>
        /// 是否报警
        /// </summary>
        public int IsAlert { get; set; }
        /// <summary>
        /// 是否异常
        /// </summary>
        public int IsAbnormal { get; set; }
    }
}
