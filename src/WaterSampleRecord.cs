/*
 * Represents one sampling record in the SqlSugar table 水质采样记录表. Details links to WaterSampleResult
 * one-to-many by string code, matching WaterSampleResult.RecordCode against this record's
 * RecoreCode rather than against ID. Records with the same RecoreCode therefore share the same
 * results. JsonIgnore, from System.Text.Json, keeps Details out of serialized output. IsTested
 * starts at 1, so an insert that never sets it stores 1. IsCheck starts at 0, where 1 marks the
 * record as reviewed. The IsIgnore members, SampleName, SchemeName, SchemeCode, TemplateId,
 * TemplateName and IsRemark, are never stored. They stay at their defaults unless code assigns
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SqlSugar;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore
{/// <summary>
 /// 水质采样记录
 /// </summary>
    [SugarTable("水质采样记录表")]
    public class WaterSampleRecord : SugarBaseEntity
    {

        /// <summary>
        /// 采样记录ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 采样编码
        /// </summary>
        [SugarColumn(ColumnName = "采样编码")]
        public string RecoreCode { get; set; }
        /// <summary>
        /// 采样样品编码
        /// </summary>
        [SugarColumn(ColumnName = "采样样品编码")]
        public string RecordSampleCode { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>


        [SugarColumn(ColumnName = "业务类型")]
        public string BussinessType { get; set; }
        /// <summary>
        /// 业务名称
        /// </summary>
        [SugarColumn(ColumnName = "业务名称")]
        public string BussinessName { get; set; }
        /// <summary>
        /// 采样点ID
        /// </summary>
        [SugarColumn(ColumnName = "采样点ID")]
        [Required]
        public int PointID { get; set; }
        /// <summary>
        /// 检测单位
        /// </summary>
        [SugarColumn(ColumnName = "检测单位")]
        public string Unit { get; set; }
        /// <summary>
        /// 采样员
        /// </summary>
        [SugarColumn(ColumnName = "采样员")]
        public string Sampler { get; set; }
        /// <summary>
        /// 化验人
        /// </summary>
        [SugarColumn(ColumnName = "化验人")]
        public string TestedBy { get; set; }
        /// <summary>
        /// 采样时间
        /// </summary>
        [SugarColumn(ColumnName = "采样时间")]
        public DateTime SampleTime { get; set; }
        /// <summary>
        /// 化验时间
        /// </summary>
        [SugarColumn(ColumnName = "化验时间")]
        public DateTime? TestedTime { get; set; }
        /// <summary>
        /// 化验结果
        /// </summary>
        [SugarColumn(ColumnName = "化验结果")]
        public int? TestedResult { get; set; }
        /// <summary>
        /// 采样方案ID
        /// </summary>

        [SugarColumn(ColumnName = "采样方案ID")]
        [Required]
        public int SchemeID { get; set; }
        /// <summary>
        /// 附件路径
        /// </summary>

        [SugarColumn(ColumnName = "附件路径")]
        public string AttPath { get; set; }
        /// <summary>
        /// 是否已化验
        /// </summary>
        [SugarColumn(ColumnName = "是否已化验")]
        public int IsTested { get; set; } = 1;
        /// <summary>
        /// 是否审核，1已审核
        /// </summary>
        [SugarColumn(ColumnName = "是否审核")]
        public int IsCheck { get; set; }
        /// <summary>
        /// 化验结果展示
        /// </summary>
        [JsonIgnore]
        [Navigate(NavigateType.OneToMany, nameof(WaterSampleResult.RecordCode), nameof(RecoreCode))]
        public List<WaterSampleResult> Details { get; set; }

        /// <summary>
        /// 采样点名称
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string SampleName { get; set; }
        /// <summary>
        /// 采样方案名称
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string SchemeName { get; set; }
        /// <summary>
        /// 采样方案编码
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string SchemeCode { get; set; }
        /// <summary>
        /// Not stored. As an int it reads 0, not null, when no template has been assigned.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public int TemplateId { get; set; }
        /// <summary>
        /// Not stored, so it remains null unless code assigns it.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string TemplateName { get; set; }
        /// <summary>
        /// 化验结果备注（超标时记录）
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string IsRemark { get; set; }
    }


}
