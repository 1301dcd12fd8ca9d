/*
 * Maps rows of the sketchpad table. Each board has a name, a dimension of up to 4 characters,
 * camera XYZ of up to 16, config and thumbnail URLs, site code, count and site info of up to 8000
 * characters, project abbreviation, panoramic model and version. Its JSON and its image are both
 * stored as byte arrays. Every flag and count (IsTemplate, IsDel, SiteNum, TypeID, Heat, IsSample)
 * is nullable, so a null column reads back as null rather than false or 0.
 */
using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// IsTemplate is a nullable bool, while IsDel and IsSample are nullable ints, so callers test
    /// them in different ways. SketchpadJson holds the board's JSON as bytes rather than text, so
    /// its text encoding is set by whoever writes it, not by this mapping.
    /// </summary>
    [Table("组态_画板")]
    public class SketchPad : BaseEntity
    {
        /// <summary>
        /// ID is the key and has no Column attribute, so its column name is the property name.
        /// TypeID is a plain nullable integer with no navigation property on this class.
        /// </summary>
        [Key]
        public int ID { get; set; }
        /// <summary>
        /// 画板名称
        /// </summary>
        [Column("画板名称")]
        [StringLength(maximumLength: 255)]
        public string SketchpadName { get; set; }
        /// <summary>
        /// 维度
        /// </summary>
        [Column("维度")]
        [StringLength(maximumLength: 4)]
        public string Dimension { get; set; }
        /// <summary>
        /// 摄相机XYZ
        /// </summary>
        [Column("摄相机XYZ")]
        [StringLength(maximumLength: 16)]
        public string CameraXYZ { get; set; }
        /// <summary>
        /// 配置文件Url
        /// </summary>
        [Column("配置文件Url")]
        [StringLength(maximumLength: 255)]
        public string ConfigFileUrl { get; set; }
        /// <summary>
        /// 点表版本
        /// </summary>
        [Column("点表版本")]
        [StringLength(maximumLength: 1000)]
        public string TableVersion { get; set; }
        /// <summary>
        /// 是否模板
        /// </summary>
        [Column("是否模板")]
        public bool? IsTemplate { get; set; }
        /// <summary>
        /// 缩略图Url
        /// </summary>
        [Column("缩略图Url")]
        [StringLength(maximumLength: 255)]
        public string ThumbnailUrl { get; set; }
        /// <summary>
        /// 关联三维模型名称
        /// </summary>
        [Column("关联三维模型名称")]
        [StringLength(maximumLength: 64)]
        public string ForModelName { get; set; }
        /// <summary>
        /// 是否删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDel { get; set; }
        /// <summary>
        /// 站点个数
        /// </summary>
        [Column("站点个数")]
        public int? SiteNum { get; set; }
        /// <summary>
        /// siteCode
        /// </summary>
        [Column("siteCode")]
        [StringLength(maximumLength: 255)]
        public string SiteCode { get; set; }
        /// <summary>
        /// 站点信息
        /// </summary>
        [Column("站点信息")]
        [StringLength(maximumLength: 8000)]
        public string SiteInfo { get; set; }
        /// <summary>
        /// 画板Json
        /// </summary>
        [Column("画板Json")]
        public byte[] SketchpadJson { get; set; }
        /// <summary>
        /// 类型ID
        /// </summary>
        [Column("类型ID")]
        public int? TypeID { get; set; }
        /// <summary>
        /// 画板图片
        /// </summary>
        [Column("画板图片")]
        public byte[] SketchpadImg { get; set; }
        /// <summary>
        /// 热度
        /// </summary>
        [Column("热度")]
        public int? Heat { get; set; }
        /// <summary>
        /// 项目简称
        /// </summary>
        [Column("项目简称")]
        [StringLength(maximumLength: 50)]
        public string ProjectAbbreviation { get; set; }
        /// <summary>
        /// 是否样板
        /// </summary>
        [Column("是否样板")]
        public int? IsSample { get; set; }
        /// <summary>
        /// 全景模型
        /// </summary>
        [Column("全景模型")]
        [StringLength(maximumLength: 255)]
        public string PanoramicModel { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        [Column("版本")]
        [StringLength(maximumLength: 20)]
        public string Version { get; set; }
    }
}
