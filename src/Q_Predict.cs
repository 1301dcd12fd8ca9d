using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Prediction query. staticCycle defaults to "5分钟", and its documented values are "5分钟", "1小时"
    /// and "1天".
    /// </summary>
    public class Q_Predict
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public DateTime dateFrom { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public DateTime dateTo { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        [Required]
        public string deviceCode { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }
        /// <summary>
        /// 传感器类型
        /// </summary>
        [Required]
        public string sensorName { get; set; }
        /// <summary>
        /// 统计周期 “5分钟” ，“1小时”，“1天”
        /// </summary>
        public string staticCycle { get; set; } = "5分钟";//统计周期
    }
    /// <summary>
    /// Predicted band for one time slot. Each bound is nullable and stays null when it has no
    /// value.
    /// </summary>
    public class PredictResult {
        public string time { get; set; }
        public double? Min { get; set; }
        public double? Avg { get; set; }
        public double? Max { get; set; }
    }

    /// <summary>
    /// Predicted bands paired with the matching history.
    /// </summary>
    public class PredictIntelligent
    {
        public IEnumerable<PredictResult> predicts { get; set; }
        public IEnumerable<HisDatas> hisDatas { get; set; }
    }
    /// <summary>
    /// One historical reading. value is null when nothing was recorded.
    /// </summary>
    public class HisDatas 
    {
        public string time { get; set; }
        public double? value { get; set; }
    }

    /// <summary>
    /// A value with its type and time string.
    /// </summary>
    public class MaxDto
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        ///  值
        /// </summary>
        public double? val { get; set; }
        /// <summary>
        /// 时间
        /// </summary>       
        public string time { get; set; }
    }

    /// <summary>
    /// Real-time reading for a device. isOnline and isAlarm are left out of JSON, and status is the
    /// value sent to clients.
    /// </summary>
    public class RealDeviceM
    {
        /// <summary>
        ///  指标简称
        /// </summary>
        public string sName { get; set; }
        /// <summary>
        ///  实时值
        /// </summary>
        public double? realValue { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime? realTime { get; set; }
        /// <summary>
        /// 编码
        /// </summary>

        public string code { get; set; }
        /// <summary>
        /// 设备在线情况
        /// </summary>
        [JsonIgnore]
        public bool isOnline { get; set; }
        /// <summary>
        /// 设备报警情况
        /// </summary>
        [JsonIgnore]
        public bool isAlarm { get; set; }
        /// <summary>
        /// 设备是否被关注
        /// </summary>
        public bool isFocus { get; set; }
        /// <summary>
        /// 设备状态 正常、报警 、离线
        /// </summary>
        public string status { get; set; }
        
        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }

    }

    /// <summary>
    /// Prediction curve query across several devices. timeType defaults to "12小时".
    /// </summary>
    public class Q_PredictCurve
    {
        /// <summary>
        ///  设备类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }

        /// <summary>
        ///  设备编码集合
        /// </summary>
        [Required]
        public List<string> deviceCodes { get; set; }

        /// <summary>
        ///  时间类型
        /// </summary>
        public string timeType { get; set; } = "12小时";

        /// <summary>
        /// sensorName is a string, so [Required] here does reject a missing value.
        /// </summary>
        [Required]
        public string sensorName { get; set; }
    }



    /// <summary>
    /// Prediction result for one device. Every list starts empty, so a device without data still
    /// returns arrays.
    /// </summary>
    public class PredictDto
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 下限值
        /// </summary>
        public double? alarmLowLimit { get; set; }
        /// <summary>
        /// 上限值
        /// </summary>
        public double? alarmHighLimit { get; set; }
        /// <summary>
        /// 历史报警开始结束时间
        /// </summary>
        public List<AlarmM> hisAlarms { get; set; } = new List<AlarmM>();
        /// <summary>
        /// 预计报警开始结束时间
        /// </summary>
        public  List<AlarmM> futureAlarms { get; set; } = new List<AlarmM>();
        /// <summary>
        /// The his and future lists and their detail lists pair historical values with predicted
        /// ones.
        /// </summary>
        public  List<MaxDto> his { get; set; } = new List<MaxDto>();
        public  List<MaxDto> future { get; set; } = new List<MaxDto>();
        public  List<PredictResult> hisDetail { get; set; } = new List<PredictResult>();
        public  List<PredictResult> futureDetail { get; set; } = new List<PredictResult>();
        //单位
        public string unit { get; set; }

    }

    /// <summary>
    /// Intermediate aggregate row for one code and time, which cycle groups by.
    /// </summary>
    public class PredicTempM
    {
        public int cycle { get; set; }
        public string code { get; set; }
        public string time { get; set; }
        public double? avgValue{ get; set; }
        public double? maxValue{ get; set; }
        public double? minValue{ get; set; }
    }

    /// <summary>
    /// Alarm interval. The code and the two limits are kept out of JSON and only serve internal
    /// matching.
    /// </summary>
    public class AlarmM
    {
        [JsonIgnore]
        public string code { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public double? value { get; set; }
        [JsonIgnore]
        public double? alarmLowLimit { get; set; }
        [JsonIgnore]
        public double? alarmHighLimit { get; set; }
    }

    /// <summary>
    /// Extreme value for a code. type selects one of the eight windows in the list below. For types
    /// 3 and 6 the time field is documented as a year and a month.
    /// </summary>
    public class MaxMinTimeM
    {   
        /// <summary>
        /// 编码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 时间 type为3时转成年份 为6时转成月份 写正确时间
        /// </summary>
        public DateTime time { get; set; }
        /// <summary>
        ///  连续超过7天的值 最大或者最小的值
        /// </summary>
        public double value { get; set; }
        /// <summary>
        /// 1 最大7天
        /// 2 最小7天
        /// 3 最大一年
        /// 4 最小一年
        /// 5 一年中最高平均值7天
        /// 6 一年中最低平均值7天
        /// 7 一年中最高平均值30天
        /// 8 一年中最低平均值30天
        /// </summary>
        public int type { get; set; }
    }
}
