/*
 * Describes one logged correction operation for SqlSugar: the operation type and remark, the
 * device code and indicator changed, the operator, the values before and after, and the collection
 * time. Every value, times included, is held as a string. The entry time is filled when an
 * instance is constructed, not when it is saved, from the local clock as year-month-day
 * hour:minute:second on a 24-hour clock.
 */
using SqlSugar;
using System;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// SqlSugar maps this class to the named table, and each property to the column named in its
    /// SugarColumn attribute.
    /// </summary>
    [SugarTable("数据_纠错操作记录表")]
    public class ErrorCorrectionRecord
    {
        /// <summary>
        /// 操作类型
        /// </summary>
        [SugarColumn(ColumnName = "操作类型")]
        public string OperationType { get; set; }
        /// <summary>
        /// 操作说明
        /// </summary>
        [SugarColumn(ColumnName = "操作说明")]
        public string OperationRemark { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        [SugarColumn(ColumnName = "设备编码")]
        public string Code { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        [SugarColumn(ColumnName = "指标名称")]
        public string IndicatorName { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        [SugarColumn(ColumnName = "操作人")]
        public string Operator { get; set; }
        /// <summary>
        /// 修改前值
        /// </summary>
        [SugarColumn(ColumnName = "修改前值")]
        public string BeforeValue { get; set; }
        /// <summary>
        /// 修改后值
        /// </summary>
        [SugarColumn(ColumnName = "修改后值")]
        public string AfterValue { get; set; }
        /// <summary>
        /// 采集时间
        /// </summary>
        [SugarColumn(ColumnName = "采集时间")]
        public string HappenTime { get; set; }
        /// <summary>
        /// 录入时间
        /// </summary>
        [SugarColumn(ColumnName = "录入时间")]
        public string Date { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
