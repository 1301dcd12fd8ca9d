/*
 * Stores parameter values in the SqlSugar table 水质化验报告参数配置, each row tied to a template by
 * TemplateID and to a scheme by SchemeID. ParamName, VariableName, Form, AssignmentType and
 * Explain use the same column names as ReportTemplateParam. Value holds the setting as text.
 * ReportSettingModel wraps a list of these rows in one object.
 */
using System.Collections.Generic;
using NPOI.HSSF.Record;
using SqlSugar;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 化验报告参数配置
    /// </summary>
    [SugarTable("水质化验报告参数配置")]
    public class ReportSettings:SugarBaseEntity
    {
        /// <summary>
        /// 报告ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 化验报告模板ID
        /// </summary>
        [SugarColumn(ColumnName = "模板ID", IsNullable = false)]
        [Required]
        public int TemplateID { get; set; }
        /// <summary>
        /// 化验方案ID
        /// </summary>
        [SugarColumn(ColumnName = "方案ID", IsNullable = false)]
        [Required]
        public int SchemeID { get; set; }
        /// <summary>
        /// 参数名
        /// </summary>
        [SugarColumn(ColumnName = "参数名")]
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// 设置值
        /// </summary>
        [SugarColumn(ColumnName = "值")]
        public string Value { get; set; }
        /// <summary>
        /// 参数名称
        /// </summary>
        [SugarColumn(ColumnName = "参数名称")]
        public string ParamName { get; set; }
        /// <summary>
        /// 参数变量名称
        /// </summary>
        [SugarColumn(ColumnName = "变量名")]
        public string VariableName { get; set; }
        /// <summary>
        /// 形态
        /// </summary>
        [SugarColumn(ColumnName = "形态")]
        public string Form { get; set; }
        /// <summary>
        /// 赋值类型
        /// </summary>
        [SugarColumn(ColumnName = "赋值类型")]
        public string AssignmentType { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        [SugarColumn(ColumnName = "说明")]
        public string Explain { get; set; }
    }
    /// <summary>
    /// Carries a batch of ReportSettings rows as one object under the property data.
    /// </summary>
    public class ReportSettingModel
    {
        /// <summary>
        /// Under DataAnnotations validation, Required fails only when the list is null, so an empty
        /// list passes.
        /// </summary>
        [Required]
        public List<ReportSettings> data { get; set; }
    }
}
