using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备数据
    /// </summary>
    public class EquipmentDataCompare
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
        /// 设备指标数据
        /// </summary>
        public List<DNameDataCompare> dNameDataList { get; set; } = new List<DNameDataCompare>();
    }

    /// <summary>
    /// Comparison summary for one sensor. Unlike DNameData, Max_PV and Avg_PV are not nullable and
    /// default to 0, so an empty period serializes as 0 and not null.
    /// </summary>
    public class DNameDataCompare
    {
        /// <summary>
        /// 最大值
        /// </summary>
        public double Max_PV { get; set; } = 0;
        /// <summary>
        /// 最小值
        /// </summary>
        public double? Min_PV { get; set; } = 0;
        /// <summary>
        /// 平均值
        /// </summary>
        public double Avg_PV { get; set; } = 0;
        /// <summary>
        /// 优良率
        /// </summary>
        public double Good_Rate { get; set; } = 100;

        /// <summary>
        /// Label of the period this summary covers.
        /// </summary>
        public string Time { get; set; } = "";
        /// <summary>
        /// 指标集合
        /// </summary>
        public List<NameData> NameData { get; set; } = new List<NameData>();
    }

}
