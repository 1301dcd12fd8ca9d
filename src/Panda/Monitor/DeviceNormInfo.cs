using System;
using System.ComponentModel;

namespace Panda.Monitor
{
    /// <summary>
    /// 历史数据查询查询数据计算后的模型
    /// </summary>
    public class DeviceNormInfo
    {
        /// <summary>
        /// 行号
        /// </summary>
        public int index { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// 指标编码
        /// </summary>
        public string normName { get; set; }
        /// <summary>
        /// isOnline, CollDate and the unlabelled values have no summaries; the Description texts
        /// label only the four summary values, and Value sits apart from them.
        /// </summary>
        public bool isOnline { get; set; }
        public DateTime CollDate { get; set; }
        /// <summary>
        /// Seconds since 2000-01-01 00:00. For example, CollDate 2000-01-02 06:00 gives 108000.
        /// Earlier dates give negative values, and DateTime Kind is ignored, so UTC and local times
        /// with the same clock reading give the same number.
        /// </summary>
        public double Line
        {
            get
            {
                return (CollDate - new DateTime(2000, 1, 1)).TotalSeconds;
            }
        }
        public double? Value { get; set; }
        [Description("首值")]
        public double? FirstPV { get; set; }
        [Description("尾值")]
        public double? LastPV { get; set; }
        [Description("最大值")]
        public double? MaxPV { get; set; }
        [Description("最小值")]
        public double? MinPV { get; set; }
        public decimal? CollectFrequency { get; set; }
        /// <summary>
        /// Read by the box-plot dilution of GetSensorsDataForStation (DeviceService.StationSensorCurves.cs); nothing in
        /// this program sets it, so it stays false.
        /// </summary>
        public bool isFILO { get; set; }
    }
}
