using Panda.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 历史数据查询参数
    /// </summary>
    public class Q_SensorsData
    {
        /// <summary>
        /// 参数数组，并带有多个请求条件参数
        /// </summary>
        [Required]
        public List<AcrossTableAbout> stream { set; get; }

        /// <summary>
        /// 时间单位
        /// </summary>
        public string zoom { get; set; }

        /// <summary>
        /// 输出单位
        /// </summary>
        public string unit { get;set; }

        /// <summary>
        /// 是否忽略异常值
        /// </summary>
        public bool ignoreOutliers { get; set; }

        /// <summary>
        /// 是否竖放
        /// </summary>
        public bool isVertical { get; set; }
    }

    /// <summary>
    /// 历史曲线参数定义
    /// </summary>
    [Description("历史曲线参数定义")]
    public class AcrossTableAbout
    {
        /// <summary>
        /// 分区编码
        /// </summary>
        [Description("分区编码")]
        public string areaCode { get; set; }

        /// <summary>
        /// 分区级别
        /// </summary>
        [Description("分区级别")]
        public string areaLevel { get; set; }

        /// <summary>
        /// 设备编号
        /// </summary>
        [Description("设备编号")]
        public string stationCode { get; set; }
        /// <summary>
        /// 指标集合
        /// </summary>
        [Description("指标集合")]
        public string sensors { get; set; }
        /// <summary>
        /// 地址方案集合
        /// </summary>
        [Description("地址方案集合")]
        public string pointVersions { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [Description("开始时间")]
        public string dateFrom { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Description("结束时间")]
        public string dateTo { get; set; }

        /// <summary>
        /// 起始小时部分
        /// </summary>
        [Description("起始小时部分")]
        public string HourPartFrom { get; set; }

        /// <summary>
        /// 结束小时部分
        /// </summary>
        [Description("结束小时部分")]
        public string HourPartTo { get; set; }
    }
}
