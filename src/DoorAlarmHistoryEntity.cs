using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 安防_门禁报警历史记录表
    /// </summary>
    [Table("安防_门禁报警历史记录表")]
    public class DoorAlarmHistoryEntity:BaseEntity
    {
        /// <summary>
        /// 报警记录ID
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
        /// 设备编码（门禁DTU编码/设备默认编码）
        /// </summary>
        [Column("设备编码")]
        [StringLength(50)]
        public string DoorCode { get; set; }

        /// <summary>
        /// 报警发生时间
        /// </summary>
        [Column("开始时间")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 报警解除时间
        /// </summary>
        [Column("结束时间")]
        public DateTime EndTime { get; set; }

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
        /// 反馈
        /// </summary>
        [Column("反馈ID")]
        public int FeedbackID { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;
    }
}
