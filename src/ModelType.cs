/*
 * Maps rows of the model type table: a type name of up to 64 characters, a creator of up to 16,
 * and a creation date that stays null unless set.
 */
using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    [Table("组态_模型类型表")]
    public class ModelType : BaseEntity
    {
        /// <summary>
        /// With no Column attribute, the key's column name is the property name ID.
        /// </summary>
        [Key]
        public int ID { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        [Column("类型名称")]
        [StringLength(maximumLength: 64)]
        public string Name { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        [Column("创建人")]
        [StringLength(maximumLength: 16)]
        public string Founder { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [Column("创建日期")]
        public DateTime? CreateTime { get; set; }
    }
}
