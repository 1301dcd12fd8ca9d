/*
 * Maps rows of the model information table, each pairing a model name with an integer AttributeID,
 * a string value and a dimension string. The value column keeps the upper-case name VALUE.
 */
using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 模型信息
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("组态_模型信息表")]
    public class ModelInformation : BaseEntity
    {
        [Key]
        [Column("ID")]
        public int ID { get; set; }
        [Column("模型名称")]
        public string Name { get; set; }
        [Column("属性ID")]
        public int AttributeID { get; set; }
        [Column("VALUE")]
        public string Value { get; set; }
        [Column("维度")]
        public string Dimension { get; set; }
    }
}
