/*
 * Maps one sensor type row of SCADA_SensorType: its name, decimal places, unit, display style and
 * format, short name, comment, kind and indicator type. Unlike the station and point entities, it
 * does not derive from BaseEntity.
 */
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    //传感器类型
    [SugarTable(TableName = "SCADA_SensorType")]
    [Table("SCADA_SensorType")]
    public class ScadaSensorType
    {
        /// <summary>
        /// ID is a key without identity, so inserts keep the ID the caller set. Name is the only
        /// Required member and is capped at 50 characters when validation runs.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        [Key]
        public int ID { get; set; }
        /// <summary>
        /// 采集项名称
        /// </summary> 
        [StringLength(50)]
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// 小数点数
        /// </summary>    
        public int? DecimalPoint { get; set; }

        /// <summary>
        /// 单位
        /// </summary>    
        [StringLength(50)]
        public string Unit { get; set; }

        /// <summary>
        /// 样式
        /// </summary>    
        [StringLength(100)]
        public string Style { get; set; }

        /// <summary>
        /// 格式
        /// </summary>    
        [StringLength(100)]
        public string Format { get; set; }

        /// <summary>
        /// 简写
        /// </summary>    
        [StringLength(50)]
        public string ShortName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>    
        [Column("备注")]
        [StringLength(255)]
        public string Comment { get; set; }

        /// <summary>
        /// 类型
        /// </summary>    
        public int? DataKindID { get; set; }
        /// <summary>
        /// 指标类型
        /// </summary>
        [Column("指标类型")]
        [StringLength(255)]
        public string Type { get; set; }
    }
}
