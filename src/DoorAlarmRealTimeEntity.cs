using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 门禁报警实时记录表
    /// </summary>
    [Table("安防_门禁报警实时记录表")]
    public class DoorAlarmRealTimeEntity : BaseEntity
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        [Key]
        [Column("ID")]
        public int ID { get; set; }

        /// <summary>
        /// 方案ID
        /// </summary>
        [Column("方案ID")]
        public int SchemeID { get; set; }

        /// <summary>
        /// 配置ID
        /// </summary>
        [Column("配置ID")]
        public int ConfigID { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        [Column("设备编码")]
        [StringLength(50)]
        public string DoorCode { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [Column("开始时间")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 报警等级
        /// </summary>
        [Column("报警等级")]
        public int Level { get; set; }

        /// <summary>
        /// 报警内容
        /// </summary>
        [Column("报警内容")]
        [StringLength(50)]
        public string Content { get; set; }

        /// <summary>
        /// 是否删除
        /// 0：未删除，1：已删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;

        /// <summary>
        /// 反馈ID
        /// </summary>
        [Column("反馈ID")]
        public int FeedbackID { get; set; }
    }
}
