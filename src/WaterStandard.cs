using System;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 水质采样标准表
    /// </summary>
    [SugarTable("水质标准表")]
    public class WaterStandard : SugarBaseEntity
    {
        /// <summary>
        /// id
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 标准编码
        /// </summary>
        [SugarColumn(ColumnName = "编码")]
        public int Code { get; set; }
        /// <summary>
        /// 标准名称
        /// </summary>
        [SugarColumn(ColumnName = "标准名称")]
        public string StandardName { get; set; }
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
        /// 结果符号
        /// </summary>
        [SugarColumn(ColumnName = "化验结果符号")]
        public string ResultSign { get; set; }
        /// <summary>
        /// 取值类型
        /// </summary>
        [SugarColumn(ColumnName = "取值类型")]
        public string ValueType { get; set; }
        /// <summary>
        /// 标准要求
        /// </summary>
        [SugarColumn(ColumnName = "标准要求")]
        public string Remark { get; set; }
    }



}
