/*
 * Data classes for access-control door devices: door detail with connection and topic settings,
 * door users, a tree of door types, per-code online counts, per-door ability flags and brand
 * counts. DataModelResult and CodeNameResult are two small shared shapes. The classes only carry
 * values. A few properties start with defaults, so a new ability object already reads as a closed
 * door with basic control available.
 */
using Spire.Additions.Xps.Schema.ColorProfile;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    #region Common
    public class DataModelResult
    {
        public int PV { get; set; }

        public string PT { get; set; }
    }

    public class CodeNameResult
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public string Status { get; set; }
    }
    #endregion

    #region 门禁设备
    /// <summary>
    /// Extends DoorListResult, adding credentials, link settings, subscription and publish topics
    /// and a receive endpoint. UserName and Pwd are the only nullable strings here.
    /// </summary>
    public class DoorDetailResult : DoorListResult
    {
        public string? UserName { get; set; }

        public string? Pwd { get; set; }

        public string LinkUrl { get; set; }

        public string LinkClient { get; set; }

        public string SubscriptionTopic { get; set; }

        public string PublishTopic { get; set; }

        public string ReceiveIP { get; set; }

        /// <summary>
        /// ReceivePort is an int that reads 0 when unset, while ReceiveIP is a string.
        /// </summary>
        public int ReceivePort { get; set; }

        public string IndexCode { get; set; }
    }

    public class DoorUserResult
    {
        /// <summary>
        /// 工号/可视对讲编码
        /// </summary>
        public string? Code { get; set; }
        /// <summary>
        /// 门禁设备人员姓名
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// 门禁设备编码
        /// </summary>
        public string? DoorCode { get; set; }
        /// <summary>
        /// 所属部门
        /// </summary>
        public string? OrganName { get; set; }
        /// <summary>
        /// 性别（MALE-男，FEMALE-女，NULL-未知）
        /// </summary>
        public string? Sex { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string? Phone { get; set; }
        /// <summary>
        /// 身份证
        /// </summary>
        public string? IdentityNo { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string? Image { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }
        /// <summary>
        /// 密码（MD5加密）
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 角色（ADMIN-管理员，SECURITYER-安防员，OPERATOR-操作员，DORMITORYER-宿舍管理员）
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// SystemUserID and SystemUserName sit beside the device user's own Code and Name;
        /// SystemUserID reads 0 when unset.
        /// </summary>
        public int SystemUserID { get; set; }

        public string SystemUserName { get; set; }
    }
    #endregion

    #region 门禁设备统计
    public class DoorTreeResult
    {
        public string Type { get; set; }

        /// <summary>
        /// Doors starts empty, so a type with no doors enumerates as an empty list rather than
        /// null.
        /// </summary>
        public List<DoorTreeChildResult> Doors { get; set; } = new List<DoorTreeChildResult>();

    }

    public class DoorTreeChildResult
    {
        public string DeviceName { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Total, OnlineNum and OfflineNum are set separately; nothing here enforces OnlineNum plus
    /// OfflineNum equal to Total.
    /// </summary>
    public class DoorNumResult
    {
        public string Code { get; set; }

        public int Total { get; set; }

        public int OnlineNum { get; set; }

        public int OfflineNum { get; set; }
    }


    public class DoorAbilityResult
    {
        public string Code { get; set; }

        /// <summary>
        /// Status starts as the closed text and HasBasicControl as true, while every other bool
        /// starts false. A new object therefore reports a closed door that supports only basic
        /// control.
        /// </summary>
        public string Status { get; set; } = "关";
        public string OnlineStatus { get; set; }

        public bool HasBufang { get; set; }

        public string BufangStatus { get; set; }

        /// <summary>
        /// RunDay is an int count, 0 when unset.
        /// </summary>
        public int RunDay { get; set; }

        public bool HasPassword { get; set; }

        public bool hasCard { get; set; }

        public bool hasFace { get; set; }

        public bool hasButton { get; set; }

        public bool hasFingerprint { get; set; }

        public bool hasNormallyControl { get; set; }

        public bool HasBasicControl { get; set; } = true;
    }

    /// <summary>
    /// Total is held apart from List; nothing requires it to equal the sum of each BrandNum.Num.
    /// </summary>
    public class DoorBrandResult
    {
        public int Total { get; set; }

        public List<BrandNum> List { get; set; } = new List<BrandNum>();
    }

    public class BrandNum
    {
        public string Brand { get; set; }
        public int Num { get; set; }
    }
    #endregion
}
