using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// 设备控制权限查询参数
    /// </summary>
    public class DeviceCheckedSearch
    {

        /// <summary>
        /// 用户认证
        /// </summary>
        [Required]
        public bool IsUser { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int? UserId { get; set; }
        public bool userAccess { get; set; }

        /// <summary>
        /// 角色Id
        /// </summary>
        public int? RoleId { get; set; }

        /// <summary>
        /// The paging ints default to 0 when omitted and pass the [Required] check.
        /// </summary>
        [Required]
        public int PageIndex { get; set; }

        [Required]
        public int PageSize { get; set; }

    }

    /// <summary>
    /// 设备控制权限模型
    /// </summary>
    public class DeviceCheckedModel
    {
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// IsAuth is an int flag, matching the IsAuth column in the permission configuration.
        /// </summary>
        public int IsAuth { get; set; }
    }

    /// <summary>
    /// 设备创建验证状态模型
    /// </summary>
    public class AuthTotal
    {
        /// <summary>
        /// 总数
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// NeedAuthTotal is the part of Total that needs authentication, so it should never exceed
        /// Total.
        /// </summary>
        public int NeedAuthTotal { get; set; }
    }

    /// <summary>
    /// 控制权限
    /// </summary>
    public class ControlRole
    {
        /// <summary>
        /// 口令
        /// </summary>
        [Required]
        public string UserName { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string Mark { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// 角色ID
        /// </summary>
        public int? RoleId { get; set; }

        /// <summary>
        /// [Required] rejects only a null list. An empty list still passes.
        /// </summary>
        [Required]
        public List<DeviceControl> Controls { get; set; }
    }

    /// <summary>
    /// 设备控制权限
    /// </summary>
    public class DeviceControl
    {
        /// <summary>
        /// 开启身份认证
        /// </summary>
        public bool HasLoginValidate { get; set; }

        /// <summary>
        /// 控制编码是否启用
        /// </summary>
        public bool InUse { get; set; }

        /// <summary>
        /// StaCode is the only required field per control entry.
        /// </summary>
        [Required]
        public string StaCode { get; set; }

        /// <summary>
        /// 点位ID
        /// </summary>
        public string PointAddressId { get; set; }

        /// <summary>
        /// OptionType is free text, and its values are not validated here.
        /// </summary>
        public string OptionType { get; set; }
    }
}
