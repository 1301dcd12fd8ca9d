using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 报警_方案配置表
    /// </summary>
    [Table("报警_方案配置表")]
    public class AlarmSchemeConfig : BaseEntity
    {
        /// <summary>
        /// 方案ID
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        [Column("方案名称")]
        [StringLength(50)]
        public string SchemeName { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Column("设备类型")]
        [StringLength(20)]
        public string DeviceType { get; set; }

        /// <summary>
        /// 方案类型
        /// </summary>
        [Column("方案类型")]
        [StringLength(50)]
        public string SchemeType { get; set; }

        /// <summary>
        /// 报警类型
        /// </summary>
        [Column("报警类型")]
        [StringLength(10)]
        public string AlarmType { get; set; }

        /// <summary>
        /// 组合规则
        /// </summary>
        [Column("组合规则")]
        [StringLength(10)]
        public string Rule { get; set; }

        /// <summary>
        /// 推送方式
        /// </summary>
        [Column("推送方式")]
        [StringLength(50)]
        public string PushMode { get; set; }

        /// <summary>
        /// 推送人
        /// </summary>
        [Column("推送人")]
        [StringLength(200)]
        public string Pusher { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [Column("是否启用")]
        public int? IsEnabled { get; set; }

        /// <summary>
        /// 是否弹窗
        /// </summary>
        [Column("是否弹窗")]
        public int? IsPopup { get; set; }

        /// <summary>
        /// 是否视频弹窗
        /// </summary>
        [Column("是否视频弹窗")]
        public int? IsVideoPopup { get; set; }

        /// <summary>
        /// 推送组
        /// </summary>
        [Column("推送组")]
        public string PushGroup { get; set; }

        /// <summary>
        /// 智能工单
        /// </summary>
        [Column("智能工单")]
        [StringLength(20)]
        public string SmartOrder { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDeleted { get; set; } = 0;

        /// <summary>
        /// 延迟报警
        /// </summary>
        [Column("延迟报警")]
        public int? DelayAlarm { get; set; } = 0;
    }
}
