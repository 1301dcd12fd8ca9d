using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 画板类型
    /// </summary>
    [Table("组态_画板类型表")]
    public class SketchPadType : BaseEntity
    {
        /// <summary>
        /// ID
        /// </summary>
        [Column("ID")]
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 类型名称
        /// </summary>
        [Column("名称")]
        public string Name { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        [Column("RoleCode")]
        public string Code { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [Column("创建时间")]
        public DateTime? CreateTime { get; set; } = DateTime.Now;
    }
}
