/*
 * Data classes for an access-control device's replies and person queries. Each reply wraps a
 * Response that extends BaseResponse with status fields and adds a typed Data member, covering
 * basic device info, person library lists and person lists. PeopleParam and QueryInfo describe a
 * paged person query. PeopleParamEx carries the request's ip, site code, library and offset with
 * validation attributes. MenJinPerson links a code and IP to a library ID and its person count.
 */
using Panda.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceBasicInfoResult
    {
        public DeviceBasicInfo Response { get; set; }
    }

    /// <summary>
    /// Inherits ResponseURL, StatusCode and StatusString, so a caller checks StatusCode on the same
    /// object that holds Data.
    /// </summary>
    public class DeviceBasicInfo : BaseResponse
    {
        public DeviceBasicData Data { get; set; }
    }

    public class DeviceBasicData
    {
        public string Manufacturer { get; set; }

        public string DeviceModel { get; set; }

        public string SerialNumber { get; set; }

        public string Address { get; set; }
    }

    public class BaseResponseResult
    {
        public BaseResponse Response { get; set; }
    }

    public class BaseResponse
    {
        public string ResponseURL { get; set; }

        public int StatusCode { get; set; }

        public string StatusString { get; set; }
    }

    public class MenJinPerson
    {
        public string Code { get; set; }

        public string IP { get; set; }

        public int LibID { get; set; }

        public int PersonNum { get; set; }
    }

    #region 
    public class PeopleLibInfoResult
    {
        public PeopleLibInfoData Response { get; set; }
    }

    public class PeopleLibInfoData: BaseResponse
    {
        public PeopleLibInfo Data { get; set; }
    }

    public class PeopleLibInfo
    {
        public int Num { get; set; }

        /// <summary>
        /// LibList starts as an empty list, so it can be enumerated even when nothing was assigned.
        /// Num is a separate count and is not kept in step with LibList.Count.
        /// </summary>
        public List<LibListInfo> LibList { get; set; } = new List<LibListInfo>();
    }

    public class LibListInfo
    {
        public int ID { get; set; }
        public int PersonNum { get; set; }
    }
    #endregion

    #region
    public class PeopleInfoResult
    {
        public PeopleInfoResponse Response { get; set; }
    }

    public class PeopleInfoResponse : BaseResponse
    {
        public PeopleInfoData Data { get; set; }
    }

    public class PeopleInfoData
    {
        public UniviewPersonList PersonList { get; set; }
    }

    public class UniviewPersonList
    {
        /// <summary>
        /// Starts empty so an absent list enumerates as zero people. PersonList on PeopleInfoData
        /// has no initializer and can still be null.
        /// </summary>
        public List<UniviewPersonInfo> PersonInfoList { get; set; } = new List<UniviewPersonInfo>();
    }

    public class UniviewPersonInfo
    {
        /// <summary>
        /// PersonID is a long, while the library IDs in this file are ints.
        /// </summary>
        public long PersonID { get; set; }
        public string PersonName { get; set; }
    }
    /// <summary>
    /// Adds Code and gender to the inherited PersonID and PersonName, so it can be used wherever a
    /// UniviewPersonInfo is expected.
    /// </summary>
    public class PersonInfo : UniviewPersonInfo
    {
        public string Code { get; set; }

        public int gender { get; set; }
    }

    public class PeopleParamEx
    {
        /// <summary>
        /// 门禁IP
        /// </summary>
        [Required]
        public string ip { get; set; }

        /// <summary>
        /// 站点编码
        /// </summary>
        [Required]
        public string siteCode { get; set; }

        /// <summary>
        /// 人员库，无为0
        /// </summary>
        [Required]
        public int libID { get; set; }

        /// <summary>
        /// [Required] on a non-nullable int never sees null, so an offset of 0 passes validation.
        /// </summary>
        [Required]
        public int offset { get; set; }
    }
    /// <summary>
    /// Num, Limit and Offset are independent; nothing here checks that Offset plus Limit stays
    /// within Num.
    /// </summary>
    public class PeopleParam
    {   
        /// <summary>
        /// 人员总数
        /// </summary>
        public int Num { get; set; }
        /// <summary>
        /// 拉取人员数目
        /// </summary>
        public int Limit { get; set; }
        /// <summary>
        /// 人员偏移量
        /// </summary>
        public int Offset { get; set; }
        /// <summary>
        /// 查询内容
        /// </summary>
        public List<QueryInfo> QueryInfos { get; set; } = new List<QueryInfo>();
    }

    public class QueryInfo
    {
        /// <summary>
        /// 查询类型
        /// 0-name
        /// 1-电话
        /// 2-编号
        /// 3-性别
        /// 4-生日
        /// 5-职务
        /// 6-自定义字段1
        /// 7-自定义字段2
        /// </summary>
        public int QryType { get; set; }

        public int QryCondition { get; set; }

        /// <summary>
        /// QryData is a string for every QryType, so numeric or date kinds such as gender or
        /// birthday are passed as text.
        /// </summary>
        public string QryData { get; set; }
    }
    #endregion
}
