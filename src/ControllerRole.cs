using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// One remote-control permission: a control point of a device granted to a user or a group.
    /// </summary>
    public class ControllerRole
    {
        /// <summary>
        /// 权限编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 控制人员ID
        /// </summary>
        public int? UserID { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 工号
        /// </summary>
        public string LoginName { get; set; }
        /// <summary>
        /// 控制角色（机构ID）
        /// </summary>
        public int? GroupID { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 客户端（机构可见范围）
        /// </summary>
        public string Client { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string CreatPeople { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreatTime { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string StaCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string StaName { get; set; }
        /// <summary>
        /// 控制点名称
        /// </summary>
        public string PointName { get; set; }
        /// <summary>
        /// 控制点位
        /// </summary>
        public int PointAddress { get; set; }
        /// <summary>
        /// 开启身份验证
        /// </summary>
        public bool HasLoginValidate { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool InUse { get; set; }
    }

    /// <summary>
    /// The control permissions of one group or one user, saved together.
    /// </summary>
    public class ControllerConf
    {
        /// <summary>
        /// 控制角色（机构ID）
        /// </summary>
        public int? GroupID { get; set; }
        /// <summary>
        /// 控制人员ID
        /// </summary>
        public int? UserID { get; set; }
        /// <summary>
        /// 权限说明
        /// </summary>
        public string Mark { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string CreatPeople { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string EditPeople { get; set; }
        /// <summary>
        /// 控制权限
        /// </summary>
        public List<ControllerRole> Roles { get; set; }
    }

    /// <summary>
    /// Row of SCADA_远程控制_控制权限配置表 with the names of its user, group, device and point.
    /// </summary>
    public class ControllerRoleDto
    {
        public string 编码 { get; set; }

        public int? 控制人员 { get; set; }

        public string 用户名称 { get; set; }

        public string 工号 { get; set; }

        public int? 控制角色 { get; set; }

        public string 机构名称 { get; set; }

        public string visible { get; set; }

        public string 创建人 { get; set; }

        public DateTime 创建时间 { get; set; }

        public string 设备编码 { get; set; }

        public string 设备名称 { get; set; }

        /// <summary>
        /// 控制点名称
        /// </summary>
        public string Name { get; set; }

        public string 控制点位 { get; set; }

        public int 开启身份验证 { get; set; }

        public int 是否启用 { get; set; }
    }
}
