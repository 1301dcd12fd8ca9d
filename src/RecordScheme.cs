/*
 * Maps water-quality sampling scheme rows through SqlSugar: an auto-increment ID, a scheme code, a
 * required name and a scope of use.
 */
using SqlSugar;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    [SugarTable("水质采样方案配置表")]
    public class RecordScheme : SugarBaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        [SugarColumn(ColumnName = "方案编码")]
        public string SchemeCode { get; set; }

        [Required]
        [SugarColumn(ColumnName = "方案名称", IsNullable = false)]
        public string SchemeName { get; set; }

        [SugarColumn(ColumnName = "适用范围")]
        public string UseScope { get; set; }

        /// <summary>
        /// SqlSugar fills IndicatorDetails only when a query includes it, matching
        /// StandardIndicators rows whose SchemeCode equals this scheme's SchemeCode.
        /// </summary>
        [Navigate(NavigateType.OneToMany, "SchemeCode", "SchemeCode")]
        public List<StandardIndicators> IndicatorDetails { get; set; }
    }
}
