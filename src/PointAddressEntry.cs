/*
 * Maps one point row of SCADA_PointAddress_versionManagement_detail. Each row records where a
 * value is read or written, its data type and length, and flags for activation, archiving,
 * writing, scripts and control. It also holds thresholds, rates, scaling ranges and audit fields.
 * Every value except Id is nullable, so a missing setting reads as null rather than 0. The flags
 * are ints, not bools, and they do not all use the same coding, so check each one before testing
 * it.
 */
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// The table is named only through SugarTable, while per-property Column attributes carry the
    /// Chinese-titled column names.
    /// </summary>
    [SugarTable(TableName = "SCADA_PointAddress_versionManagement_detail")]
    public class PointAddressEntry : BaseEntity
    {
        /// <summary>
        /// Id is a primary key without identity, so an insert stores whatever Id the caller set.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        [Key]
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// 版本id
        /// </summary>
        [Column("版本id")]
        public int? VersionId
        {
            // VersionId and PointDetailId are plain nullable ints. No navigation property or
            // foreign-key attribute ties them to another entity here.
            get;
            set;
        }

        /// <summary>
        /// 点明细id
        /// </summary>
        [Column("点明细id")]
        public int? PointDetailId
        {
            get;
            set;
        }

        /// <summary>
        /// 数据源地址
        /// </summary>
        [Column("数据源地址")]
        [StringLength(50)]
        public string DataSourceAddress
        {
            // DataSourceAddress, OffsetAddress and PlcAddress are text capped at 50 characters by
            // StringLength, and this class never parses them.
            get;
            set;
        }

        /// <summary>
        /// 偏移地址
        /// </summary>
        [Column("偏移地址")]
        [StringLength(50)]
        public string OffsetAddress
        {
            get;
            set;
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        [Column("数据类型")]
        [StringLength(50)]
        public string DataType
        {
            get;
            set;
        }

        /// <summary>
        /// 数据长度 默认4
        /// </summary>
        [Column("数据长度")]
        public int? DataLength
        {
            // No initializer sets a length, so a new entry holds null in DataLength until it is
            // assigned.
            get;
            set;
        }

        /// <summary>
        /// 是否激活    1：是    2：否
        /// </summary>
        [Column("是否激活")]
        public int? IsActive
        {
            // IsActive, IsFiled, IsWritten, IfUseScript and IfUseControl use 1 for yes and 2 for
            // no. A test against 0, or a conversion to bool, would therefore misread them.
            get;
            set;
        }

        /// <summary>
        /// 是否归档    1：是    2：否
        /// </summary>
        [Column("是否归档")]
        public int? IsFiled
        {
            get;
            set;
        }

        /// <summary>
        /// 是否写入    1：是    2：否
        /// </summary>
        [Column("是否写入")]
        public int? IsWritten
        {
            get;
            set;
        }

        /// <summary>
        /// 倍率
        /// </summary>
        [Column("倍率")]
        public double? Rate
        {
            // Rate and WritenRate are stored independently, and nothing here applies either one to
            // a value.
            get;
            set;
        }

        /// <summary>
        /// 创建人
        /// </summary>
        [Column("创建人")]
        [StringLength(50)]
        public string Creator
        {
            get;
            set;
        }

        /// <summary>
        /// 创建时间
        /// </summary> 
        [Column("创建时间")]
        public DateTime? CreatedOn
        {
            // CreatedOn and WriteOn are both nullable times, and this class stamps neither.
            get;
            set;
        }

        /// <summary>
        /// 值描述
        /// </summary>
        [Column("值描述")]
        [StringLength(200)]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        [Column("备注")]
        [StringLength(200)]
        public string Comment
        {
            get;
            set;
        }

        /// <summary>
        /// 名称
        /// </summary>
        [Column("名称")]
        [StringLength(255)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 传感器类型id
        /// </summary>
        [Column("传感器类型id")]
        public int? SensorTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// 偏差
        /// </summary>
        [Column("偏差")]
        public double? Deviation
        {
            get;
            set;
        }

        /// <summary>
        /// 脚本启用 1：是 2：否
        /// </summary>
        [Column("脚本启用")]
        public int? IfUseScript
        {
            get;
            set;
        }

        /// <summary>
        /// 脚本语言
        /// </summary>
        [Column("脚本语言")]
        [StringLength(255)]
        public string ScriptLanguage
        {
            get;
            set;
        }

        /// <summary>
        /// 脚本内容
        /// </summary>
        [Column("脚本内容")]
        public string ScriptContent
        {
            // ScriptContent and ControlScript carry no StringLength, unlike ScriptLanguage at 255,
            // so validation puts no cap on script text.
            get;
            set;
        }

        /// <summary>
        /// 点来源
        /// </summary>
        [Column("点来源")]
        [StringLength(50)]
        public string PointSource
        {
            get;
            set;
        }

        /// <summary>
        /// 阀值下限
        /// </summary>
        [Column("阀值下限")]
        public double? LowestThreshold
        {
            // LowestThreshold and HighestThreshold are independent values, and no check here keeps
            // the lower bound below the upper one.
            get;
            set;
        }

        /// <summary>
        /// 阀值上限
        /// </summary>
        [Column("阀值上限")]
        public double? HighestThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// 录入时间
        /// </summary>
        [Column("录入时间")]
        public DateTime? WriteOn
        {
            get;
            set;
        }

        /// <summary>
        /// 是否删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete
        {
            get;
            set;
        }

        /// <summary>
        /// 指标类型
        /// </summary>
        [Column("指标类型")]
        [StringLength(20)]
        public string IndexType
        {
            get;
            // IndexType is limited to 20 characters. DataSourceSet allows 500, the widest text
            // limit in this class.
            set;
        }

        /// <summary>
        /// 数据源集
        /// </summary>
        [Column("数据源集")]
        [StringLength(500)]
        public string DataSourceSet
        {
            get;
            set;
        }

        /// <summary>
        /// 巡检分组
        /// </summary>
        [Column("巡检分组")]
        [StringLength(255)]
        public string InspectionGroup
        {
            get;
            set;
        }

        /// <summary>
        /// 控制脚本
        /// </summary>
        [Column("控制脚本")]
        public string ControlScript
        {
            get;
            set;
        }

        /// <summary>
        /// 排序
        /// </summary>
        [Column("排序")]
        public int? Sort
        {
            get;
            set;
        }

        /// <summary>
        /// 是否存储周期累加 0：否 1：是
        /// </summary>
        [Column("是否存储周期累加")]
        public int? IfStoreAccumulation
        {
            // IfStoreAccumulation uses 0 for no and 1 for yes, a different coding from the 1/2
            // flags above, so 0 here means off rather than unset.
            get;
            set;
        }

        /// <summary>
        /// 控制启用 1是 2否
        /// </summary>
        [Column("控制启用")]
        public int? IfUseControl
        {
            get;
            set;
        }

        /// <summary>
        /// 父标签名称
        /// </summary>
        [Column("父标签名称")]
        [StringLength(50)]
        public string ParentLabelName
        {
            get;
            set;
        }

        /// <summary>
        /// 表格显示
        /// </summary>
        [Column("表格显示")]
        public int? IfShow
        {
            // IfShow and IfStoreLastValue, like IfScale, have no coding stated here, so confirm
            // what their writer stores before comparing them.
            get;
            set;
        }

        /// <summary>
        /// 是否缩放
        /// </summary>
        [Column("是否缩放")]
        public int? IfScale
        {
            get;
            set;
        }

        /// <summary>
        /// 原始高
        /// </summary>
        [Column("原始高")]
        public double? OriginalHigh
        {
            // OriginalHigh, OriginalLow, ScaleHigh and ScaleLow are stored as given, and no
            // conversion between the two ranges happens in this class.
            get;
            set;
        }

        /// <summary>
        /// 原始低
        /// </summary>
        [Column("原始低")]
        public double? OriginalLow
        {
            get;
            set;
        }

        /// <summary>
        /// 缩放高
        /// </summary>
        [Column("缩放高")]
        public double? ScaleHigh
        {
            get;
            set;
        }

        /// <summary>
        /// 缩放低
        /// </summary>
        [Column("缩放低")]
        public double? ScaleLow
        {
            get;
            set;
        }

        /// <summary>
        /// Plc地址
        /// </summary>
        [Column("Plc地址")]
        [StringLength(50)]
        public string PlcAddress
        {
            get;
            set;
        }

        /// <summary>
        /// 写入倍率
        /// </summary>
        [Column("写入倍率")]
        public double? WritenRate
        {
            get;
            set;
        }

        /// <summary>
        /// 是否存储上一次值
        /// </summary>
        [Column("是否存储上一次值")]
        public int? IfStoreLastValue
        {
            get;
            set;
        }

        /// <summary>
        /// 点位分组ID
        /// </summary>
        [Column("点位分组ID")]
        public int? PointGroupId
        {
            // PointGroupId is a nullable int, and no link to a group entity is declared for it.
            get;
            set;
        }
    }
}
