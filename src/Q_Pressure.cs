using System;
using Panda.Common;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Historical pressure query that inherits from Q_Base. The DateTime and int members marked
    /// [Required] still bind to their defaults when missing. Only deviceType and sensorName, being
    /// strings, are actually enforced.
    /// </summary>
    public class Q_Pressure : Q_Base
    {
        /// <summary>
        ///  设备类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }
     
        /// <summary>
        ///  设备编码
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        ///  传感器类型 S01进水压力 S02出水压力 S03出水流量 
        /// </summary>
        [Required]
        public string sensorName { get; set; }

        /// <summary>
        ///  设备状态 正常、离线 、报警
        /// </summary>
        public string status { get; set; }//设备状态 正常、报警 、离线

        /// <summary>
        ///  历史开始时间
        /// </summary>
        [Required]
        public DateTime dateFrom { get; set; }

        /// <summary>
        ///  历史结束时间
        /// </summary>
        [Required]
        public DateTime dateTo { get; set; }

        /// <summary>
        ///  单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        ///  放大方式：基本信息是否放大  默认 放大一倍 one two four
        /// </summary>
        public string zoom { get; set; }

        /// <summary>
        ///  设备是否被关注 true 关注 flase 不关注
        /// </summary>
        public bool isFocus { get; set; }//设备关注


        /// <summary>
        ///  用户ID
        /// </summary>
        [Required]
        public int userID { get; set; }

        /// <summary>
        /// query and userAccess have no descriptions. userAccess is false when it is not sent.
        /// </summary>
        public string query { get; set; }
        public bool userAccess { get; set; }
    }

    /// <summary>
    /// Real-time pressure query over a list of device codes.
    /// </summary>
    public class RealPressureParam
    {
        /// <summary>
        ///  设备类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }


        /// <summary>
        ///  传感器类型 S01进水压力 S02出水压力 S03出水流量 
        /// </summary>
        [Required]
        public string sensorName { get; set; }//传感器类型 S01进水压力 S02出水压力 S03出水流量 

        /// <summary>
        ///  历史开始时间
        /// </summary>
        [Required]
        public DateTime dateFrom { get; set; }

        /// <summary>
        ///  历史结束时间
        /// </summary>
        [Required]
        public DateTime dateTo { get; set; }

        /// <summary>
        ///  单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        ///  放大方式：基本信息是否放大  one two four
        /// </summary>
        public string zoom { get; set; }

        /// <summary>
        ///  设备编码集合
        /// </summary>
        public System.Collections.Generic.List<string> codes { get; set; } = new System.Collections.Generic.List<string>();
    }

    /// <summary>
    /// Real-time value row for a device, with its alarm limits. RealValue and UpdateDate are
    /// strings, so the caller does any formatting. Each limit is nullable and stays null when it is
    /// not set.
    /// </summary>
    public class RealPressure
    {
        /// <summary>
        ///  设备名称
        /// </summary>
        public string AName { get; set; }

        /// <summary>
        ///  设备简称
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        ///  设备编码
        /// </summary>
        public string Code { get; set; } //设备编码

        /// <summary>
        ///  设备 压力/流量 实时值
        /// </summary>
        public string RealValue { get; set; }

        /// <summary>
        ///  设备更新时间
        /// </summary>
        public string UpdateDate { get; set; }

        /// <summary>
        ///  压力等级
        /// </summary>
        public int AlarmCount { get; set; }//报警级别

        /// <summary>
        ///  下限阈值
        /// </summary>
        public float? LowerLimit { get; set; }

        /// <summary>
        ///  下下限阈值
        /// </summary>
        public float? LowLowerLimit { get; set; }

        /// <summary>
        ///  上限阈值
        /// </summary>
        public float? UpperLimit { get; set; }
        /// <summary>
        ///  上上限阈值
        /// </summary>
        public float? UpUpperLimit { get; set; }

        /// <summary>
        ///  设备状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 在线离线 是否用阈值判断
        /// </summary>
        public bool IsAlarmOffLine { get; set; }

        /// <summary>
        /// 报警级别
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        ///  设备是否被关注
        /// </summary>
        public bool IsFocus { get; set; }

    }
}
