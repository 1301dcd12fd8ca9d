using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 安防_门禁通行记录表
    /// </summary>
    [Table("安防_门禁通行记录表")]
    public class DoorAccessRecordEntity : BaseEntity
    {
        /// <summary>
        /// 通行记录ID
        /// </summary>
        [Key]
        [Column("ID")]
        public int ID { get; set; }

        /// <summary>
        /// 设备编码（门禁DTU的编码/默认0000）
        /// </summary>
        [Column("设备编码")]
        [StringLength(50)]
        public string DoorCode { get; set; }

        /// <summary>
        /// 开门时间
        /// </summary>
        [Column("开门时间")]
        public DateTime OpenTime { get; set; }

        /// <summary>
        /// 用户编号
        /// </summary>
        [Column("用户编号")]
        [StringLength(50)]
        public string UserCode { get; set; }

        /// <summary>
        /// 开门模式（IC卡/Face）
        /// </summary>
        [Column("开门模式")]
        [StringLength(20)]
        public string OpenWay { get; set; }

        /// <summary>
        /// 开门结果（合法卡开门/不合法卡开门/开门时间段不合法/未知人脸开门
        /// </summary>
        [Column("开门结果")]
        [StringLength(50)]
        public string OpenResult { get; set; }

        /// <summary>
        /// 抓拍图
        /// </summary>
        [Column("抓拍图")]
        [StringLength(200)]
        public string Snapshot { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        [Column("卡号")]
        [StringLength(50)]
        public string CardNo { get; set; }

        /// <summary>
        /// 进出状态
        /// </summary>
        [Column("进出状态")]
        [StringLength(10)]
        public string InOut { get; set; }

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
