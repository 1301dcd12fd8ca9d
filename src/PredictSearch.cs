/*
 * Defines a prediction request with time dimension, date range, device code and the statistic
 * names wanted, and its result shape: one device code holding a list of series, each with name,
 * type, unit, decimal places and its name-data points.
 */
using Panda.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    public class PredictSearch
    {
        /// <summary>
        /// 时间维度
        /// </summary>
        [Required]
        public string dateType { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public DateTime startDate { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public DateTime endDate { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        [Required]
        public string deviceCode { get; set; }
        /// <summary>
        /// 统计指标  ，压力即是：进水压力、出水压力；液位即是：进水流量、出水流量、设备剩余容量、累计进水流量、累计出水流量、剩余原水库容
        /// </summary>
        [Required]
        public List<NameType> nameType { get; set; }//统计数据类型，经度或压力
    }
    public class PredictDataResult
    {
        public string Code { get; set; }
        /// <summary>
        /// Starts empty, so a result for a device with no series holds an empty list, not null.
        /// </summary>
        public List<PredictData> dataList { get; set; } = new List<PredictData>();
    }
    public class PredictData{
        public string DName { get; set; }
        public string DType { get; set; }
        public string Unit { get; set; }
        public int DecimalPoint { get; set; }
        /// <summary>
        /// Unlike dataList this list has no initializer and stays null until it is set.
        /// </summary>
        public List<NameData> NameDate { get; set; }
    }
}
