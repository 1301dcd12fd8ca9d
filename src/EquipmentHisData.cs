/*
 * Historical comparison result: a device code owns its indicators, each indicator owns its
 * statistic periods, and each period pairs a previous and a current NameData reading.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class EquipmentHisData
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; } = "";
        /// <summary>
        /// 设备指标数据
        /// </summary>
        public List<DNameHisData> dNameDataList { get; set; } = new List<DNameHisData>();

    }

    public class DNameHisData
    {
        /// <summary>
        /// 指标名称
        /// </summary>
        public string DName { get; set; } = "";
        /// <summary>
        /// 指标集合
        /// </summary>
        public List<HisData> NameDate { get; set; } = new List<HisData>();
    }

    public class HisData
    {
        public string StatTime { get; set; }
        /// <summary>
        /// Left null until assigned, unlike the lists above, which start empty.
        /// </summary>
        public NameData LastData { get; set; }
        public NameData CurrData { get; set; }
    }
}
