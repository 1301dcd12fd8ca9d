/*
 * Defines two SqlSugar entities: report templates and the parameters each template declares.
 * ReportTemplate links to ReportTemplateParam one-to-many, matching ReportTemplateParam.TemplateID
 * against the template's primary key. Params is therefore not a column; SqlSugar fills it through
 * that navigation when a query includes it. The IsIgnore members, IsCurrentSchem on the template
 * and SchemeId and TemplateType on the parameter, are never read from or written to the database.
 * They hold only what code assigns.
 */
using ICSharpCode.SharpZipLib.Zip;
using SqlSugar;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Each row is one template. Name and PreviewPath are declared non-null columns, while
    /// TemplatePath, TemplateType and DefaultValue may be null.
    /// </summary>
    [SugarTable("水质报告模板表")]
    public class ReportTemplate : SugarBaseEntity
    {

        /// <summary>
        /// 报告模板ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// 模板名称
        /// </summary>
        [SugarColumn(ColumnName = "模板名称", IsNullable = false)]
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// 预览路径
        /// </summary>
        [SugarColumn(ColumnName = "预览路径", IsNullable = false)]
        public string PreviewPath { get; set; }
        /// <summary>
        /// 模板路径
        /// </summary>

        [SugarColumn(ColumnName = "模板路径")]
        public string TemplatePath { get; set; }

        /// <summary>
        /// 模板类型
        /// </summary>
        [SugarColumn(ColumnName = "模板类型")]
        public string TemplateType { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        [SugarColumn(ColumnName = "默认值")]
        public string DefaultValue { get; set; }
        /// <summary>
        /// 模板参数列表
        /// </summary>

        [Navigate(NavigateType.OneToMany, nameof(ReportTemplateParam.TemplateID))]
        public List<ReportTemplateParam> Params { get; set; }
        /// <summary>
        /// 是否为当前方案使用的报告模板
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public bool IsCurrentSchem { get; set; }
    }

    /// <summary>
    /// Each row is one parameter of a template. TemplateID is non-null because it is the key that
    /// ReportTemplate.Params joins on.
    /// </summary>
    [SugarTable("水质报告模板参数表")]
    public class ReportTemplateParam : SugarBaseEntity
    {
        /// <summary>
        /// 报告参数ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 模板ID
        /// </summary>
        [SugarColumn(ColumnName = "模板ID", IsNullable = false)]
        public int TemplateID { get; set; }
        /// <summary>
        /// 参数名称
        /// </summary>
        [SugarColumn(ColumnName = "参数名")]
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
        /// Stored in 赋值类型, the same column name ReportSettings uses for its AssignmentType.
        /// </summary>
        [SugarColumn(ColumnName = "赋值类型")]
        public string AssignmentType { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        [SugarColumn(ColumnName = "默认值")]
        public string DefaultValue { get; set; }
        /// <summary>
        /// 说明
        /// </summary>

        [SugarColumn(ColumnName = "说明")]
        public string Explain { get; set; }
        /// <summary>
        /// IsIgnore keeps SchemeId out of SqlSugar reads and writes, so it stays 0 unless code sets
        /// it.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public int SchemeId { get; set; }
        /// <summary>
        /// Shares its name with ReportTemplate.TemplateType but is not stored. Nothing here copies
        /// that value into it.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string TemplateType { get; set; }

    }
}
