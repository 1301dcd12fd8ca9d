using System;
using System.Collections.Generic;

namespace Panda.Monitor
{
    /// <summary>
    /// 故障维修统计模型
    /// </summary>
    public class FaultRepairModel
    {
        /// <summary>
        /// 故障类型统计
        /// </summary>
        public List<FaultType> FaultTypeTotals { get; set; }

        /// <summary>
        /// 维修记录
        /// </summary>
        public List<RepairModel> RepairList { get; set; }

        /// <summary>
        /// 巡检维保
        /// </summary>
        public List<InspectionMaintenance> Inspections { get; set; }
    }

    /// <summary>
    /// 故障类型统计
    /// </summary>
    public class FaultType
    {
        public string TypeName { get; set; }
        /// <summary>
        /// Total is the count of faults of this type.
        /// </summary>
        public int Total { get; set; }
    }

    /// <summary>
    /// 维修记录
    /// </summary>
    public class RepairModel
    {
        /// <summary>
        /// 日期
        /// </summary>
        public string RepairDate { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string RepairType { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string RepairContent { get; set; }
    }

    /// <summary>
    /// 巡检维保
    /// </summary>
    public class InspectionMaintenance
    {
        /// <summary>
        /// 日期
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// 巡检维保类型
        /// </summary>
        public string BusType { get; set; }
        /// <summary>
        /// 巡检维保状态
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>
    /// 取名
    /// </summary>
    public class NormInfo
    {
        /// <summary>
        /// 取名
        /// </summary>
        public string SensorName { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 小数点位数
        /// </summary>
        public int DecimalPoint { get; set; }

        public string Type { get; set; }


        /// <summary>
        /// 点位格式化方法
        /// </summary>
        public string Format { get; set; }
                                   
        /// <summary>
        /// 样式模板
        /// </summary>
        public string Style { get; set; }

        /// <summary>
        /// IsShow is an int flag.
        /// </summary>
        public int IsShow { get; set; }

        public float Deviation { get; set; }

        public string GroupID { get; set; }


        /// <summary>
        /// FVersion and Count serve only the server side and are hidden from JSON output by
        /// System.Text.Json.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string FVersion { get; set; }
        [System.Text.Json.Serialization.JsonIgnore]
        public int Count { get; set; }

        /// <summary>
        /// 不包含版本号
        /// </summary>
        public string NotInFVersion { get; set; }
    }

    /// <summary>
    /// 指标模型
    /// </summary>
    public class OneSensorValue
    {
        /// <summary>
        /// A null value marks a time point with no reading.
        /// </summary>
        public DateTime date { get; set; }

        public double? value { get; set; }

    }
}
