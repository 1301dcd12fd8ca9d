using Panda.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Per-device-type query settings. deviceCode holds several codes in one string separated by
    /// ";", and direction is described as desc or asc.
    /// </summary>
    public class DeviceFieldParam
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 设备编码集合（以";"分割）
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// 是否获取下面所有子集设备
        /// </summary>
        public bool getChild { get; set; }
        /// <summary>
        /// 指标名称（即所要获取的字段）
        /// </summary>
        public string normName { get; set; }
        /// <summary>
        /// 是否添加父级名称
        /// </summary>
        public bool IsAddParentName { get; set; }
        /// <summary>
        /// 所需设备的多种指标（例如：SiteList IN('a','b',...)）
        /// </summary>
        public string otherNorms { get; set; }
        /// <summary>
        /// 排序字段
        /// </summary>
        public string sortFields { get; set; }
        /// <summary>
        /// 排序方式（desc，asc）
        /// </summary>
        public string direction { get; set; }
        /// <summary>
        /// 查询条件参数集合
        /// </summary>
        public List<QueryWhereParam> queryWhereParams { get; set; }
    }

    /// <summary>
    /// A lighter device and indicator pair. deviceCode uses the same ";" separated form as
    /// DeviceFieldParam.deviceCode.
    /// </summary>
    public class DeviceNorm
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 设备编号（以";"分割）
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string normName { get; set; }
        /// <summary>
        /// 其他multi指标
        /// </summary>
        public string otherNorm { get; set; }
        /// <summary>
        /// 是否获取下面所有子集设备
        /// </summary>
        public bool getChild { get; set; }
    }
}
