using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 门禁人员表
    /// </summary>
    [Table("安防_门禁人员表")]
    public class DoorUserEntity : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Key]
        [Column("ID")]
        public int ID { get; set; }

        /// <summary>
        /// 用户编号
        /// </summary>
        [Column("用户编号")]
        [StringLength(50)]
        public string Code { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [Column("姓名")]
        [StringLength(50)]
        public string Name { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        [Column("设备编码")]
        [StringLength(50)]
        public string DoorCode { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        [Column("机构名称")]
        [StringLength(50)]
        public string OrganName { get; set; }

        /// <summary>
        /// 性别
        /// 0：女，1：男
        /// </summary>
        [Column("性别")]
        public int Sex { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        [Column("手机")]
        [StringLength(20)]
        public string Phone { get; set; }

        /// <summary>
        /// 身份证
        /// </summary>
        [Column("身份证")]
        [StringLength(20)]
        public string IdentityNo { get; set; }

        /// <summary>
        /// 图像
        /// </summary>
        [Column("图像")]
        [StringLength(100)]
        public string Image { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        [Column("卡号")]
        [StringLength(20)]
        public string CardNo { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [Column("密码")]
        [StringLength(20)]
        public string Password { get; set; }

        /// <summary>
        /// 角色
        /// 0：普通人员，1：白名单，2：黑名单
        /// </summary>
        [Column("角色")]
        public int Role { get; set; } 


        /// <summary>
        /// 系统用户ID
        /// </summary>
        [Column("系统用户ID")]
        public int SystemUserID { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        [Column("录入时间")]
        public DateTime? InputTime { get; set; }

        /// <summary>
        /// 是否删除
        /// 0：未删除，1：已删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;
    }
}
