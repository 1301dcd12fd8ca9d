/*
 * Maps the point-table group configuration: each row has a group name of up to 50 characters, an
 * integer sort position and a description of up to 200. An unset GroupSort reads as 0, not null.
 */
using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 点表设备分组关系配置表
    /// </summary>
    [Table("配置_点表分组配置表")]
    public class PointGroupConfig : BaseEntity
    {
        /// <summary>
        /// The key has no Column attribute, so its column name is the property name Id.
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 分组名称
        /// 已启用,已停用,异常的
        /// </summary>
        [Column("分组名称")]
        [StringLength(maximumLength: 50)]
        public string GroupName { get; set; }

        /// <summary>
        /// 分组排序
        /// </summary>
        [Column("分组排序")]
        public int GroupSort { get; set; }

        /// <summary>
        /// 分组说明
        /// </summary>
        [Column("分组说明")]
        [StringLength(maximumLength: 200)]
        public string GroupDescription { get; set; }
    }
}
