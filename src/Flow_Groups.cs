/*
 * Maps one organization row of FLOW_GROUPS and renames each property to its stored column through
 * Column attributes. It also carries the user-role links that tie users to the group. GroupID is
 * marked as a SqlSugar identity key, so on insert the database assigns it instead of taking the
 * value held by the object.
 */
using SqlSugar;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    //机构
    [SugarTable("FLOW_GROUPS")]
    [Table("FLOW_GROUPS")]
    public class Flow_Groups : BaseEntity
    {
        public Flow_Groups()
        {
            // Starting with an empty collection lets code add Flow_User_Role links to a new group
            // without first checking for null. The public setter can still replace the collection,
            // including with null.
            UserRoles = new Collection<Flow_User_Role>();
        }
        /// <summary>
        /// 表ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        [Key]
        [Column("机构ID")]
        public int GroupID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [Column("名称")]
        public string Name { get; set; }
        /// <summary>
        /// 类型，0流域，1区域，2组织机构，3菜单目录
        /// </summary>
        [Column("类型")]
        public int Type { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        [Column("编码")]
        public string Code { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        [Column("描述")]
        public string Description { get; set; }
        /// <summary>
        /// 级别
        /// </summary>
        [Column("级别")]
        public int Level { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [Column("备注")]
        public string Comment { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        [Column("PASSWORD")]
        public string Password { get; set; }
        /// <summary>
        /// 索引排序
        /// </summary>
        [Column("INDEXORDER")]
        public int IndexOrder { get; set; }
        /// <summary>
        /// 行政区划
        /// </summary>
        [Column("行政区划")]
        public string AdministrationArea { get; set; }
        /// <summary>
        /// 领导，联系人用户ID
        /// </summary>
        [Column("主管人")]
        public int? Director { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        [Column("城市")]
        public string City { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        [Column("ECODE")]
        public string ECode { get; set; }
        /// <summary>
        /// 可访问
        /// </summary>
        [Column("VISIBLE")]
        public string Visible { get; set; }
        /// <summary>
        /// 访问模块功能规则
        /// </summary>
        [Column("功能访问规则")]
        public string FunctionAccessRules { get; set; }
        /// <summary>
        /// 数行口访问规则（区域，流域，组织机构）
        /// </summary>
        [Column("数据访问规则")]
        public string DataAccessRules { get; set; }
        /// <summary>
        /// Each Flow_User_Role pairs a 用户ID with a 机构ID, the same stored column name that GroupID
        /// maps to. Being virtual lets a subclass override it, and nothing in this class fills it
        /// beyond the empty collection set in the constructor.
        /// </summary>
        public virtual Collection<Flow_User_Role> UserRoles { get; set; }
    }
}
