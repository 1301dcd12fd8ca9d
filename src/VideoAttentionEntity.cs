using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频关注表
    /// </summary>
    [Table("安防_视频关注表")]
    public class VideoAttentionEntity : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Key]
        [Column("ID")]
        [StringLength(32)]
        public string ID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        [Column("用户ID")]
        public int UserID { get; set; }

        /// <summary>
        /// 视频ID
        /// </summary>
        [Column("VMSID")]
        [StringLength(100)]
        public string VMSID { get; set; }
    }
}
