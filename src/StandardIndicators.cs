/*
 * Describes one indicator of a sampling scheme in the SqlSugar table 水质化验指标明细表, grouped by the
 * string SchemeCode. Stored columns hold the indicator's name, unit, categories, nullable float
 * low and high limits with separate sign strings, standard value, requirement text, value type and
 * sort order. The IsIgnore members are never persisted. TestedValue, TestedSymbol,
 * TestedConclusion, IndicatorID and RecoreCode share names with members of WaterSampleResult and
 * WaterSampleRecord. TestedConclusion is a nullable int, whereas WaterSampleResult.TestConclusion
 * is a plain int.
 */
using System;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{/// <summary>
 /// 水质化验指标明细(水质采样方案)
 /// </summary>
    [SugarTable("水质化验指标明细表")]
    public class StandardIndicators:SugarBaseEntity
    {   
        /// <summary>
        /// id
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 方案编码
        /// </summary>
        [SugarColumn(ColumnName = "方案编码")]
        public string SchemeCode { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        [SugarColumn(ColumnName = "指标名称")]
        public string IndicatorName { get; set; }
        /// <summary>
        /// 指标单位
        /// </summary>
        [SugarColumn(ColumnName = "指标单位")]
        public string IndicatorUnit { get; set; }
        /// <summary>
        /// 指标大类
        /// </summary>
        [SugarColumn(ColumnName = "指标大类")]
        public string IndicatorBroadCategory { get; set; }
        /// <summary>
        /// 指标类别
        /// </summary>
        [SugarColumn(ColumnName = "指标类别")]
        public string IndicatorCategory { get; set; }
        /// <summary>
        /// 指标低限
        /// </summary>
        [SugarColumn(ColumnName = "低限")]
        public float? LowerValue { get; set; }
        /// <summary>
        /// 指标高限
        /// </summary>
        [SugarColumn(ColumnName = "高限")]
        public float? HigherValue { get; set; }
        /// <summary>
        /// 高限符号
        /// </summary>
        [SugarColumn(ColumnName = "高限符号")]
        public string HighSign { get; set; }
        /// <summary>
        /// 低限符号
        /// </summary>
        [SugarColumn(ColumnName = "低限符号")]
        public string LowSign { get; set; }
        /// <summary>
        /// 标准值
        /// </summary>
        [SugarColumn(ColumnName = "标准值")]
        public string StandardValue { get; set; }
        /// <summary>
        /// 标准要求
        /// </summary>
        [SugarColumn(ColumnName = "标准要求")]
        public string Remark { get; set; }
        /// <summary>
        /// ValueType is stored in 取值类型 as free text. The blank line does not detach the attribute
        /// from the property.
        /// </summary>
        [SugarColumn(ColumnName = "取值类型")]

        public string ValueType { get; set; }
        /// <summary>
        /// Index is stored in 排序. As a non-nullable int, it writes 0 unless set.
        /// </summary>
        [SugarColumn(ColumnName = "排序")]
        public int Index { get; set; }
        /// <summary>
        /// 化验结果
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public float? TestedValue { get; set; }
        /// <summary>
        /// 化验符号
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string TestedSymbol { get; set; }
        /// <summary>
        /// 化验结论
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public int? TestedConclusion { get; set; }
        /// <summary>
        ///指标ID
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public int IndicatorID { get; set; }
        /// <summary>
        /// RecoreCode is not stored. It keeps the spelling of WaterSampleRecord.RecoreCode, while
        /// WaterSampleResult names the matching code RecordCode.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string RecoreCode { get; set; }
    }

}
