/*
 * Maps one address scheme row of SCADA_PointAddress_versionManagement: its version, name, start
 * address and length, script settings, grouping, period, and audit fields for creation, update and
 * deletion. Deletion is recorded on the row itself through FIsDelete, FDelUser and FDelDate.
 */
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Only the SqlSugar table attribute is given here, unlike the data-annotation Table attribute
    /// that the station and sensor type entities also carry.
    /// </summary>
    [SugarTable(TableName = "SCADA_PointAddress_versionManagement")]
    public class PointAddress : BaseEntity
    {
        /// <summary>
        /// The key is not marked as identity, so an insert writes whatever ID the object holds.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        [Key]
        public int ID
        {
            get;
            set;
        }

        /// <summary>
        /// 版本ID
        /// </summary>    
        [StringLength(150)]
        public string FVersion
        {
            // StringLength limits, such as 150 here, are checked only by data-annotation
            // validation. The property itself accepts text of any length.
            get;
            set;
        }

        /// <summary>
        /// 方案名称
        /// </summary>    
        [StringLength(50)]
        public string FName
        {
            get;
            set;
        }

        /// <summary>
        /// 起始地址
        /// </summary>    
        [StringLength(50)]
        public string FStartAddress
        {
            // The start address is kept as text of up to 50 characters, not as a number.
            get;
            set;
        }

        /// <summary>
        /// 地址长度
        /// </summary>    
        public int? FAddressLength
        {
            // FAddressLength and the other nullable ints stay null until they are set, and null is
            // distinct from 0.
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>    
        [StringLength(150)]
        public string FNote
        {
            get;
            set;
        }

        /// <summary>
        /// 创建时间
        /// </summary>    
        public DateTime? FCreateDate
        {
            // This class stamps no creation time, so a new object holds null here.
            get;
            set;
        }

        /// <summary>
        /// 顺序号
        /// </summary>    
        public int? FOrderBy
        {
            get;
            set;
        }

        /// <summary>
        /// 是否删除
        /// </summary>    
        public int? FIsDelete
        {
            get;
            set;
        }

        /// <summary>
        /// 更新人ID
        /// </summary>    
        public int? FUpdUser
        {
            get;
            set;
        }

        /// <summary>
        /// 更新时间
        /// </summary>    
        public DateTime? FUpdDate
        {
            get;
            set;
        }

        /// <summary>
        /// 删除用户ID
        /// </summary>    
        public int? FDelUser
        {
            get;
            set;
        }

        /// <summary>
        /// 删除时间
        /// </summary>    
        public DateTime? FDelDate
        {
            get;
            set;
        }

        /// <summary>
        /// 创建人
        /// </summary>    
        [StringLength(50)]
        public string FCreateUser
        {
            // FCreateUser is text, while FUpdUser and FDelUser hold user IDs as ints.
            get;
            set;
        }

        /// <summary>
        /// 方案类型
        /// </summary>    
        [StringLength(10)]
        public string FType
        {
            get;
            set;
        }

        /// <summary>
        /// 是否基础方案
        /// </summary>    
        public int? FIsBaseScheme
        {
            get;
            set;
        }

        /// <summary>
        /// 脚本启用
        /// </summary>
        [Column("脚本启用")]
        public int? IsOnScript { get; set; }

        /// <summary>
        /// 脚本语言
        /// </summary>
        [Column("脚本语言")]
        [StringLength(20)]
        public string ScriptLanguage { get; set; }
        /// <summary>
        /// 脚本内容
        /// </summary>
        [Column("脚本内容")]
        [StringLength(8000)]
        public string ScriptContent { get; set; }

        /// <summary>
        /// Column supplies the Chinese-titled stored name for data-annotation mapping, while the
        /// F-prefixed properties keep their own names.
        /// </summary>
        [Column("分组名称")]
        [StringLength(50)]
        public string GroupName { get; set; }

        /// <summary>
        ///  转存周期
        /// </summary>
        [Column("转存周期")]
        public int? Period { get; set; }
    }
}
