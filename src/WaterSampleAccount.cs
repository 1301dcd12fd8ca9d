/*
 * Holds one sampling point in the SqlSugar table 水质采样点台账表. Code is an int, unlike the string codes
 * elsewhere. The coordinates are kept together as one string in SamplePoint. The evaluation flag
 * IsRemark is a string rather than a number.
 */
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{/// <summary>
 /// 水质采样台账
 /// </summary>
    [SugarTable("水质采样点台账表")]
    public class WaterSampleAccount : SugarBaseEntity
    {

        /// <summary>
        /// 采样点ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        [SugarColumn(ColumnName = "编码")]
        public int Code { get; set; }
        /// <summary>
        /// 采样点名称
        /// </summary>
        [SugarColumn(ColumnName = "采样点名称")]
        public string SampleName { get; set; }
        /// <summary>
        /// 采样点类型
        /// </summary>
        [SugarColumn(ColumnName = "采样点类型")]
        public string SampleType { get; set; }
        /// <summary>
        /// 采样点坐标
        /// </summary>

        [SugarColumn(ColumnName = "采样点坐标")]
        public string SamplePoint { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>

        [SugarColumn(ColumnName = "设备编码")]
        public string DeviceCode { get; set; }
        /// <summary>
        /// 是否评价
        /// </summary>
        [SugarColumn(ColumnName = "是否评价")]
        public string IsRemark { get; set; }
        /// <summary>
        /// BelongSite is stored in 所属站点 as free text with no length bound.
        /// </summary>
        [SugarColumn(ColumnName = "所属站点")]
        public string BelongSite { get; set; }
    }




}
