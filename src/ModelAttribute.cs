/*
 * Maps rows of the attribute table, each holding an integer ID key and an attribute name and type
 * as strings.
 */
using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    [Table("组态_属性表")]
    public class ModelAttribute : BaseEntity
    {
        [Key]
        [Column("ID")]
        public int ID { get; set; }
        [Column("属性名称")]
        public string Name { get; set; }
        [Column("属性类型")]
        public string Type { get; set; }
    }
}
