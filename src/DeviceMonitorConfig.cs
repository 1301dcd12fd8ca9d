using Panda.Common;
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备监控模型配置表
    /// </summary>
    [Table("配置_设备监控模型配置表")]
    public class DeviceMonitorConfig : BaseEntity
    {
        /// <summary>
        /// CardPoints is an English-comma list capped at 100 characters. ListPoints allows 300,
        /// TablePoints and CPoints allow 500, and DPoints has no cap, so these bound how many names
        /// fit. Condition is stored as text of up to 50 characters even though its documented
        /// values are numbers. ShortName allows 20 characters though lists show only two. CName is
        /// capped at 20 characters, below SketchPad's 255 for the same name.
        /// </summary>
        [Key]
        [Column(name: "ID")]
        public int Id { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Column("设备类型")]
        [StringLength(maximumLength: 50)]
        public string DeviceType { get; set; }

        /// <summary>
        /// 设备类型简称(大屏使用,列表中仅展示2个字符)
        /// </summary>
        [Column("设备类型简称")]
        [StringLength(maximumLength: 20)]
        public string ShortName { get; set; }

        /// <summary>
        /// 配置规则
        /// [默认 Default, 上字
        /// Upper,下字 Lower,左字 Left,
        /// 右字 Right, 上下字 UDbl, 左右字CLbl]
        /// </summary>
        [Column("配置规则")]
        [StringLength(maximumLength: 20)]
        public string Type { get; set; }

        /// <summary>
        /// 生效条件
        /// (0-10)0：图例；1：单指标Tip；2：列表；4：卡片图表
        /// </summary>
        [Column("生效条件")]
        [StringLength(maximumLength: 50)]
        public string Condition { get; set; }

        /// <summary>
        /// 设备图例
        /// </summary>
        [Column("设备图例")]
        [StringLength(maximumLength: 100)]
        public string DeviceImage { get; set; }

        /// <summary>
        /// 卡片指标,多指标用英文逗号分隔(表格与卡片的交集指标)
        /// </summary>
        [Column("卡片指标")]
        [StringLength(maximumLength: 100)]
        public string CardPoints { get; set; }

        /// <summary>
        /// 卡片重点指标，在卡片上标注星星的指标,需重点展示的指标,星标指标
        /// </summary>
        [Column("卡片重点指标")]
        [StringLength(maximumLength: 100)]
        public string CardMainPoints { get; set; }

        /// <summary>
        /// 列表指标
        /// </summary>
        [Column("列表指标")]
        [StringLength(maximumLength: 300)]
        public string ListPoints { get; set; }

        /// <summary>
        /// 表格指标
        /// </summary>
        [Column("表格指标")]
        [StringLength(maximumLength: 500)]
        public string TablePoints { get; set; }

        /// <summary>
        /// 单指标tip指标
        /// </summary>
        [Column("单指标tip指标")]
        [StringLength(maximumLength: 50)]
        public string STipPoints { get; set; }

        /// <summary>
        /// 大tip指标
        /// </summary>
        [Column("大tip指标")]
        [StringLength(maximumLength: 100)]
        public string LTipPoints { get; set; }

        /// <summary>
        /// 画板名称
        /// </summary>
        [Column("画板名称")]
        [StringLength(maximumLength: 20)]
        public string CName { get; set; }

        /// <summary>
        /// 画板设备类型
        /// </summary>
        [Column("画板设备类型")]
        [StringLength(maximumLength: 500)]
        public string CPoints { get; set; }

        /// <summary>
        /// 画板参数
        /// </summary>
        [Column("画板参数")]
        [StringLength(maximumLength: 500)]
        public string CParam { get; set; }

        /// <summary>
        /// 详情指标
        /// </summary>
        [Column("详情指标")]
        public string DPoints { get; set; }

        /// <summary>
        /// 卡片模板
        /// </summary>
        [Column("卡片模板")]
        [StringLength(maximumLength: 100)]
        public string T_Card { get; set; }

        /// <summary>
        /// 详情模板
        /// </summary>
        [NotMapped]
        [Column("详情模板")]
        [StringLength(maximumLength: 100)]
        public string T_Detail { get; set; }

        /// <summary>
        /// 排序字段
        /// </summary>
        [Column("排序字段")]
        [StringLength(maximumLength: 100)]
        public string SortField { get; set; }

        /// <summary>
        /// 历史曲线指标
        /// </summary>
        [Column("历史曲线指标")]
        [StringLength(maximumLength: 100)]
        public string HistoryPoints { get; set; }

        /// <summary>
        /// 数据展示类型
        /// </summary>
        [NotMapped]
        public string DataShowType { get; set; }

        /// <summary>
        /// 皮肤
        /// </summary>
        [NotMapped]
        public string Theme { get; set; }

        /// <summary>
        /// Like DataShowType, Theme and T_Detail, this is NotMapped: it travels with the object but
        /// is never read from or written to the table. On T_Detail, NotMapped overrides its Column
        /// attribute.
        /// </summary>
        [NotMapped]
        public string LoginName { get; set; }
    }
}
