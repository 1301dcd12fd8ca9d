using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 门禁控制记录表
    /// </summary>
    [Table("安防_门禁控制记录表")]
    public class DoorControlRecordEntity : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Key]
        [Column("ID")]
        public int ID { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        [Column("设备编码")]
        [StringLength(50)]
        public string DoorCode { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [Column("操作时间")]
        public DateTime OperateTime { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        [Column("操作人")]
        public int OperateID { get; set; }

        /// <summary>
        /// 操作动作
        /// </summary>
        [Column("操作动作")]
        [StringLength(50)]
        public string OperateMotion { get; set; }

        /// <summary>
        /// 操作结果
        /// </summary>
        [Column("操作结果")]
        [StringLength(100)]
        public string OperateResult { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        [Column("录入时间")]
        public DateTime? InputTime { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;
    }
}
