/*
 * Holds one row of a pressure statistics view: device identity, focus flag, real value and update
 * time, and max, min, average and amplitude for a previous and a current period. The fields marked
 * JsonIgnore, namely StaticTime, the alarm and online flags and the decimal places, stay on the
 * object but are left out of JSON output.
 */
using System;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore
{
    public class PressureStaticM
    {
        public int r { get; set; }
       
        public string DeviceName { get; set; }
        public string Code { get; set; }
        public bool IsFocus { get; set; }
        public string SensorName { get; set; }
        public double? RealValue { get; set; }
        public DateTime? UpdateTime { get; set; }
        [JsonIgnore]
        public string StaticTime { get; set; }
        /// <summary>
        /// All period statistics are nullable, so a period with no data can stay null rather than
        /// showing 0.
        /// </summary>
        public double? PreviousMaxValue { get; set; }
        public double? PreviousMinValue { get; set; }
        public double? PreviousAvgValue { get; set; }
        public double? PreviousAmplitude { get; set; }
        public double? CurrentMaxValue { get; set; }
        public double? CurrentMinValue { get; set; }
        public double? CurrentAvgValue { get; set; }
        public double? CurrentAmplitude { get; set; }

        public string Status { get; set; }
        [JsonIgnore]
        public int 是否报警 { get; set; }
        [JsonIgnore]
        public int 是否在线 { get; set; }
        /// <summary>
        /// 指标小数位数
        /// </summary>
        [JsonIgnore]
        public int DecimalPoint { get; set; }
    }
}
