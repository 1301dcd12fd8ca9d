using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备数据
    /// </summary>
    public class EquipmentData
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; } = "";
        /// <summary>
        /// 设备名称
        /// </summary>
        public string EName { get; set; } = "";
        /// <summary>
        /// 设备简称
        /// </summary>
        public string EShortName { get; set; } = "";
        /// <summary>
        /// 地址方案编号
        /// </summary>
        [JsonIgnore]
        public int AddrSchemeID { get; set; }
        /// <summary>
        /// 设备指标数据
        /// </summary>
        public List<DNameData> dNameDataList { get; set; } = new List<DNameData>();
    }

    /// <summary>
    /// Per-sensor summary for one device. Good_Rate starts at 100, so a sensor with no evaluated
    /// data reports a full good rate rather than null.
    /// </summary>
    public class DNameData
    {
        /// <summary>
        /// 指标模型类
        /// </summary>
        public string DName { get; set; } = "";
        /// <summary>
        /// 指标类型
        /// </summary>
        public string DType { get; set; } = "";
        /// <summary>
        /// 数据单位
        /// </summary>
        public string Unit { get; set; } = "";
        /// <summary>
        /// 小数点位数
        /// </summary>
        public int DecimalPoint { get; set; } = 3;
        /// <summary>
        /// 最大值
        /// </summary>
        public double? Max_PV { get; set; }
        /// <summary>
        /// 最小值
        /// </summary>
        public double? Min_PV { get; set; }
        /// <summary>
        /// 平均值
        /// </summary>
        public double? Avg_PV { get; set; }
        /// <summary>
        /// 优良率
        /// </summary>
        public double? Good_Rate { get; set; } = 100;
        /// <summary>
        /// 指标集合
        /// </summary>
        public List<NameData> NameDate { get; set; } = new List<NameData>();
        /// <summary>
        /// 每日最小值
        /// </summary>
        public List<NameData> MinDatas { get; set; } = new List<NameData>();
        /// <summary>
        /// 每日平均值
        /// </summary>
        public List<NameData> AvgDatas { get; set; } = new List<NameData>();

        /// <summary>
        /// The thresholds are kept for server-side evaluation but are left out of the JSON output
        /// by JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public double? UpValue { get; set; }
        [JsonIgnore]
        public double? LowValue { get; set; }
    }

    /// <summary>
    /// 指标数据
    /// </summary>
    public class NameData
    {
        /// <summary>
        /// 数据时间
        /// </summary>
        public string Time { get; set; }
        /// <summary>
        /// 数据值
        /// </summary>
        public double? Value { get; set; }

        /// <summary>
        /// 报警开始时间
        /// </summary>
        public string OccurrenceTime { get; set; }
    }

}
