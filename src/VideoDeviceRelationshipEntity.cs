using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频设备挂接表
    /// </summary>
    [Table("安防_视频设备挂接表")]
    public class VideoDeviceRelationshipEntity : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Key]
        public string ID { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Column("设备类型")]
        [StringLength(50)]
        public string DeviceType { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        [Column("设备编码")]
        [StringLength(50)]
        public string DeviceCode { get; set; }

        /// <summary>
        /// VMSID
        /// </summary>
        [Column("VMSID")]
        [StringLength(100)]
        public string VMSID { get; set; }

        /// <summary>
        /// 门禁编码
        /// </summary>
        [Column("门禁编码")]
        [StringLength(50)]
        public string MenJinCode { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        [Column("录入时间")]
        public DateTime? InputTime { get; set; }

        /// <summary>
        /// 是否删除 
        /// 0：未删除，1：已删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;
    }
}
