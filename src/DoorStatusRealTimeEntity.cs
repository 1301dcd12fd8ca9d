using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 门禁监控实时表
    /// </summary>
    [Table("安防_门禁监控实时表")]
    public class DoorStatusRealTimeEntity : BaseEntity
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [Column("设备编码")]
        [StringLength(50)]
        public string DoorCode { get; set; }

        /// <summary>
        /// 采集时间
        /// </summary>
        [Column("采集时间")]
        public DateTime GatherTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [Column("更新时间")]
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 是否在线
        /// </summary>
        [Column("是否在线")]
        public int? IsOnline { get; set; } = 0;

        /// <summary>
        /// 是否报警
        /// </summary>
        [Column("是否报警")]
        public int? IsAlarm { get; set; } = 0;

        /// <summary>
        /// 开关状态
        /// </summary>
        [Column("开关状态")]
        public int? IsOpen { get; set; } = 0;

        /// <summary>
        /// 布防状态
        /// </summary>
        [Column("布防状态")]
        public int? IsBufang { get; set; } = 0;

        /// <summary>
        /// 门开超时报警
        /// </summary>
        [Column("门开超时报警")]
        public int? IsOpenOverTime { get; set; } = 0;
    }
}
