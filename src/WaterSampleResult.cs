using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{/// <summary>
 /// 水质采样化验结果表
 /// </summary>
    [SugarTable("水质采样化验结果表")]
    public class WaterSampleResult :SugarBaseEntity
    {
        /// <summary>
        /// id
        /// </summary>
        [SugarColumn( IsPrimaryKey = true ,IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 采样记录编码
        /// </summary>
        [SugarColumn(ColumnName = "采样编码")]
        public string RecordCode { get; set; }
        /// <summary>
        /// 化验结论
        /// </summary>

        [SugarColumn(ColumnName = "化验结论")]
        public int TestConclusion { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        [SugarColumn(ColumnName = "指标名称")]
        public string IndicatorName { get; set; }
        /// <summary>
        /// 化验结果（字符）
        /// </summary>
        
        [SugarColumn(ColumnName = "化验结果")]
        public string TestedSymbol { get; set; }
        /// <summary>
        /// 指标ID
        /// </summary>

        [SugarColumn(ColumnName = "指标ID")]
        public int IndicatorID { get; set; }
        /// <summary>
        /// 化验结果（数值）
        /// </summary>

        [SugarColumn(ColumnName = "化验结果数值")]
        public float? TestedValue { get; set; }
        /// <summary>
        /// Remark
        /// </summary>

        [SugarColumn(IsIgnore =true)]
        public string Remark { get; set; }
    }



}
