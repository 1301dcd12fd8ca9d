/*
 * Plain data classes for replies from a device, door, status and person query service. Each result
 * type pairs a string code and msg with a data object. The device, door and person data objects
 * wrap one page of items with total, pageNo and pageSize. MessageModel is a separate small reply
 * with a success flag, an integer status that starts at 200 and a msg that starts empty. The
 * classes hold no logic and share no state.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 查询设备列表
    /// </summary>
    public class ISCDeviceResult
    {
        /// <summary>
        /// 状态码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public ISCDeviceData data { get; set; }

    }

    /// <summary>
    /// total, pageNo and pageSize are independent integers; nothing here ties list.Count to
    /// pageSize or total. list stays null until assigned because it has no initializer.
    /// </summary>
    public class ISCDeviceData
    {
        public int total { get; set; }
        public int pageNo { get; set; }
        public int pageSize { get; set; }
        public List<ISCDeviceInfo> list { get; set; }
    }

    /// <summary>
    /// The five capacity fields are ints that read 0 when unset. Every other field, including port,
    /// is a string, so port gets no numeric check here.
    /// </summary>
    public class ISCDeviceInfo
    {
        public string indexCode { get; set; }

        public string resourceType { get; set; }

        public string name { get; set; }

        public string parentIndexCode { get; set; }

        public string devTypeCode { get; set; }

        public string devTypeDesc { get; set; }

        public string deviceCode { get; set; }

        public string manufacturer { get; set; }

        public string regionIndexCode { get; set; }

        public string regionPath { get; set; }

        public string treatyType { get; set; }

        public int cardCapacity { get; set; }
        public int fingerCapacity { get; set; }
        public int veinCapacity { get; set; }
        public int faceCapacity { get; set; }
        public int doorCapacity { get; set; }
        public string deployId { get; set; }
        public string netZoneId { get; set; }
        /// <summary>
        /// createTime and updateTime are kept as raw strings, with no parsing or format applied
        /// here.
        /// </summary>
        public string createTime { get; set; }
        public string updateTime { get; set; }
        public string description { get; set; }
        public string acsReaderVerifyModeAbility { get; set; }
        public string regionName { get; set; }
        public string regionPathName { get; set; }
        public string ip { get; set; }
        public string port { get; set; }
        public string capability { get; set; }
        public string devSerialNum { get; set; }
        public string dataVersion { get; set; }

    }

    public class ISCDoorResult
    {
        /// <summary>
        /// 状态码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public ISCDoorData data { get; set; }

    }

    public class ISCDoorData
    {
        public int total { get; set; }
        public int pageNo { get; set; }
        public int pageSize { get; set; }
        public List<ISCDoorInfo> list { get; set; }
    }

    /// <summary>
    /// Keeps the same code and msg pair as the other results, but data is typed StatusData rather
    /// than one of the paged types declared here.
    /// </summary>
    public class ISCStatus
    {
        public string code { get; set; }
        public string msg { get; set; }
        public StatusData data { get; set; }
    }

    public class StatusInfo
    {
        public string deviceType { get; set; }

        public string deviceIndexCode { get; set; }

        public string regionIndexCode { get; set; }

        public string collectTime { get; set; }

        public string regionName { get; set; }

        public string indexCode { get; set; }

        public string cn { get; set; }

        public string treatyType { get; set; }

        public string manufacturer { get; set; }

        public string ip { get; set; }

        /// <summary>
        /// Unlike ISCDeviceInfo, port here is an int, and online is also an int rather than a bool,
        /// so callers compare it against numbers.
        /// </summary>
        public int port { get; set; }

        public int online { get; set; }
    }

    public class MessageModel
    {
        /// <summary>
        /// success defaults to false, so a new MessageModel reports failure while its status still
        /// reads 200 until success is set.
        /// </summary>
        public bool success { get; set; }

        /// <summary>
        /// 状态码
        /// </summary>
        public int status { get; set; } = 200;

        /// <summary>
        /// 返回信息
        /// </summary>
        public string msg { get; set; } = "";
    }

    public class ISCPersonResult
    {
        public string code { get; set; }
        public string msg { get; set; }
        public ISCPersonList data { get; set; }
    }

    public class ISCPersonList
    {
        public int total { get; set; }
        public int pageNo { get; set; }
        public int pageSize { get; set; }
        public List<HKISCPersonInfo> list { get; set; }
    }

    public class HKISCPersonInfo
    {
        public string personId { get; set; }
        public string personName { get; set; }
        /// <summary>
        /// gender and certificateType are int codes whose meanings are not given here; both read 0
        /// when unset.
        /// </summary>
        public int gender { get; set; }
        public int certificateType { get; set; }
        public string certificateNo { get; set; }

    }
}
