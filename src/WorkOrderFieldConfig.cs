/*
 * Maps the work order field configuration table, where each row configures one field of a named
 * table: its alias, UI group, type, form, unit, configuration, preset value, validation rule and
 * event triggers. Without Column attributes, the column names are the property names as written.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    [Table("工单表字段配置表")]
    public class WorkOrderFieldConfig : BaseEntity
    {
        [Key]
        public long Id { get; set; }
        public string 表名 { get; set; }
        public string 字段名 { get; set; }
        public string 别名 { get; set; }
        public string 界面分组 { get; set; }
        public string 类型 { get; set; }
        public string 形态 { get; set; }
        public string 单位 { get; set; }
        public string 配置信息 { get; set; }
        public string 预设值 { get; set; }
        /// <summary>
        /// Spans, read-only, correction and sync flags and display order are nullable ints, so an
        /// absent value reads as null, not 0.
        /// </summary>
        public int? 横跨距 { get; set; }
        public int? 纵跨距 { get; set; }
        public int? 只读 { get; set; }
        public string 验证规则 { get; set; }
        public int? 可否补正 { get; set; }
        public int? 显示顺序 { get; set; }
        public int? 同步到事件 { get; set; }
        public string 触发异常值 { get; set; }
        public string 触发事件 { get; set; }
        public string 触发事件字段集 { get; set; }
    }
}
