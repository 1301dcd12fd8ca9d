using SqlSugar;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 用户角色
    /// </summary>
    [SugarTable("FLOW_USER_ROLE")]
    [Table("FLOW_USER_ROLE")]
    public class Flow_User_Role : BaseEntity
    {
        /// <summary>
        /// 用户ID,主键，外键，关联到Flow_Users属性ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsOnlyIgnoreUpdate = true)]
        [ForeignKey("Flow_Users")]
        public int 用户ID { get; set; }
        /// <summary>
        /// 角色ID,主键，外键，关联到Flow_Groups属性ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsOnlyIgnoreUpdate = true)]
        [ForeignKey("Flow_Groups")]
        public int 机构ID { get; set; }
        /// <summary>
        /// Navigation objects for 用户ID and 机构ID. 用户ID and 机构ID together form the primary key for SqlSugar,
        /// and both keys are left out of updates.
        /// </summary>
        public Flow_Users User { get; set; }
        public Flow_Groups Group { get; set; }
    }
}
