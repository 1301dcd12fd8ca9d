/*
 * Request and result shapes for video monitoring. The params save attention marks and
 * device-to-channel bindings, and query bindings, play addresses and paged camera lists. The
 * results cover camera lists and counts, per-code video health counts, bound channels and play
 * statistics. Several params mark fields [Required] for model validation. Most list properties
 * start empty, so callers can add or enumerate without null checks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    public class SaveVideoAttentionParam
    {
        public int UserID { get; set; }

        public string VMSID { get; set; }
    }

    /// <summary>
    /// BindChannelIDs holds the channel IDs picked for one DeviceType and DeviceCode pair. It
    /// starts empty, so an untouched param binds no channels.
    /// </summary>
    public class SaveDeviceVideoRelationshipParam
    {
        public string DeviceType { get; set; }

        public string DeviceCode { get; set; }
        /// <summary>
        /// 勾选的视频通道ID
        /// </summary>
        public List<string> BindChannelIDs { get; set; } = new List<string>();
    }

    /// <summary>
    /// 保存门禁设备与视频监控关联关系
    /// </summary>
    public class SaveDeviceVideoMenJinParam
    {
        public string ID { get; set; }

        public string MenJinCode { get; set; }
    }

    public class QueryVideoDeviceRelationshipParam
    {
        /// <summary>
        /// [Required] on an int cannot see null, so a userID of 0 still passes. Only the required
        /// string deviceType fails, when it is null or empty.
        /// </summary>
        [Required]
        public int userID { get; set; }
        public bool userAccess { get; set; }
        [Required]
        public string deviceType { get; set; }  
        public string keyWord { get; set; }
    }

    /// <summary>
    /// 查询播放地址
    /// </summary>
    public class QueryPlayParam
    {
        [Required]
        public int UserID { get; set; }

        [Required]
        public string DeviceCode { get; set; }
    }

    public class QueryVideoParam
    {
        public string? Factory { get; set; }

        public string? Protocol { get; set; }

        public string? KeyWord { get; set; }
        /// <summary>
        /// PageIndex and PageSize are [Required] ints, so an omitted value arrives as 0 and passes;
        /// nothing here rejects a page size of 0.
        /// </summary>
        [Required]
        public int PageIndex { get; set; }
        [Required]
        public int PageSize { get; set; }

    }

    public class QueryVideoNumParam
    {
        [Required]
        public string DeviceType { get; set; }
        public string KeyWord { get; set; }
    }

    public class BindDeviceInfoResult
    {
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }

        public string Position { get; set; }
        public int BindVideoNum { get; set; }

        public List<VideoPlayChannelListResult> ChannelList { get; set; } = new List<VideoPlayChannelListResult>();
    }

    public class DeviceTreeResult
    {
        public string DeviceType { get; set; }

        public List<BindDeviceInfoResult> Devices { get; set; } = new List<BindDeviceInfoResult>();

    }

    /// <summary>
    /// code is an int here, while ISCDeviceResult and the other device results keep code as a
    /// string.
    /// </summary>
    public class CameraListResult
    {
        public string msg { get; set; }

        public int code { get; set; }

        public List<CameraResult> data { get; set; } = new List<CameraResult>();
    }

    /// <summary>
    /// Same code and msg envelope as CameraListResult, but data is a single int count instead of a
    /// list.
    /// </summary>
    public class CameraNumResult
    {
        public string msg { get; set; }

        public int code { get; set; }

        public int data { get; set; }
    }

    /// <summary>
    /// Field names use snake_case, unlike the PascalCase param classes. is_active, status, channel
    /// and port are ints, and both timestamps stay strings.
    /// </summary>
    public class CameraResult
    {
        public string address { get; set; }

        public int channel { get; set; }

        public string created_at { get; set; }

        public string device_type { get; set; }

        public string factory { get; set; }

        public string id { get; set; }

        public int is_active { get; set; }

        public string main_url { get; set; }

        public string name { get; set; }

        public string parent_id { get; set; }

        public string password { get; set; }

        public int port { get; set; }

        public string protocol { get; set; }

        public string site_code { get; set; }

        /// <summary>
        /// 0离线,1在线
        /// </summary>
        public int status { get; set; }

        public string sub_url { get; set; }

        public string updated_at { get; set; }

        public string username { get; set; }
    }

    /// <summary>
    /// Total, Good and Bad are separate ints; nothing ties Good plus Bad to Total.
    /// </summary>
    public class VideoNumResult
    {
        public string Code { get; set; }

        public int Total {get; set;}

        public int Good { get; set; }

        public int Bad { get; set; }
    }

    public class DeviceVideoResult
    {
        public string DeviceCode { get; set; }

        public string VMSID { get; set; }

        /// <summary>
        /// 1收藏，0、null未收藏
        /// </summary>
        public int IsActice { get; set; }
    }

    /// <summary>
    /// Name and ChannelName start as the placeholder text for none, so an unbound row shows that
    /// text instead of null. ID, MenJinCode and BandDeviceNames have no default, and BandNum starts
    /// at 0.
    /// </summary>
    public class BandVideoResult
    {
        public string ID { get; set; }

        public string? VMSID { get; set; }

        public string? username { get; set; }

        public string? password { get; set; }

        public string? address { get; set; }

        public string? protocol { get; set; }

        public string Name { get; set; } = "无";
        /// <summary>
        /// 通道号
        /// </summary>
        public string ChannelName { get; set; } = "无";

        public int BandNum { get; set; }

        public string MenJinCode { get; set; }

        public string BandDeviceNames { get; set; }
    }

    public class VideoInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ChannelID { get; set; }
    }

    #region 视频使用报表
    /// <summary>
    /// Num and TotalCount start at 0 and Flag at false, so a new object selects the management-page
    /// query.
    /// </summary>
    public class VideoInfoVM
    {
        public string Code { get; set; }
        /// <summary>
        /// like 查询名字
        /// </summary>
        public string EName { get; set; }
        /// <summary>
        /// 播放次数
        /// </summary>
        public int Num { get; set; }
        /// <summary>
        /// true 首页查询top10，false 视频管理页查询
        /// </summary>
        public bool Flag { get; set; }
        /// <summary>
        /// 播放总数量
        /// </summary>
        public int TotalCount { get; set; }
    }
    #endregion
}
