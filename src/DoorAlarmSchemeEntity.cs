using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 门禁报警方案表
    /// </summary>
    [Table("安防_门禁报警方案表")]
    public class DoorAlarmSchemeEntity : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Key]
        [Column("ID")]
        public int ID { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        [Column("方案名称")]
        [StringLength(50)]
        public string SchemeName { get; set; }

        /// <summary>
        /// 组合规则
        /// and,or
        /// and：所有子条件同时满足时报警
        /// or：所有子条件中任意一个条件满足时报警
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
        /// 推送组
        /// </summary>
        [Column("推送组")]
        [StringLength(200)]
        public string PushGroup { get; set; }

        /// <summary>
        /// 是否启用
        /// 1：启用，0：不启用
        /// </summary>
        [Column("是否启用")]
        public int? IsEnable { get; set; }

        /// <summary>
        /// 推送方式中是否选择弹窗
        /// 0：不选择，1：选择
        /// </summary>
        [Column("是否弹窗")]
        public int? IsPopup { get; set; }

        /// <summary>
        /// 智能工单
        /// </summary>
        [Column("智能工单")]
        [StringLength(20)]
        public string SmartOrder { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        [Column("创建人")]
        [StringLength(100)]
        public string CreateName { get; set; }

        /// <summary>
        /// 是否删除 
        /// 0：未删除，1：已删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;
    }
}
