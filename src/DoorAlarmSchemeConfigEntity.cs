using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 门禁报警方案配置表
    /// </summary>
    [Table("安防_门禁报警方案配置表")]
    public class DoorAlarmSchemeConfigEntity : BaseEntity
    {
        /// <summary>
        /// 主键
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
        /// 标签名
        /// </summary>
        [Column("标签名")]
        [StringLength(255)]
        public string LabelName { get; set; }

        /// <summary>
        /// 报警等级
        /// 0：提示，1：关注，2：异常，3：危险
        /// </summary>
        [Column("报警等级")]
        public int Level { get; set; }

        /// <summary>
        /// 生效开始日期
        /// </summary>
        [Column("生效开始日期")]
        public string StartDate { get; set; }

        /// <summary>
        /// 生效结束日期
        /// </summary>
        [Column("生效结束日期")]
        public string EndDate { get; set; }

        /// <summary>
        /// 生效开始时间段，格式如：17:03
        /// </summary>
        [Column("生效开始时间段")]
        [StringLength(50)]
        public string StartTime { get; set; }

        /// <summary>
        /// 生效结束时间段，格式如：17:03
        /// </summary>
        [Column("生效结束时间段")]
        [StringLength(50)]
        public string EndTime { get; set; }

        /// <summary>
        /// 取值方式
        /// </summary>
        [Column("取值方式")]
        [StringLength(20)]
        public string ValueMethod { get; set; }

        /// <summary>
        /// 固定报警值
        /// </summary>
        [Column("固定报警值")]
        public int FixedValue { get; set; }

        /// <summary>
        /// 自定义报警内容
        /// </summary>
        [Column("自定义报警内容")]
        [StringLength(255)]
        public string CustomeContent { get; set; }

        /// <summary>
        /// 是否删除 
        /// 0：未删除，1：已删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;
    }
}
