using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// Carries the same members and defaults as SensorsStationSearch, in a different order:
    /// isInterpolation and isDilute start true and limitSize starts at 10000. A member added to one
    /// class does not appear in the other, so any mapping between them must be kept in step. Both
    /// classes share AcrossTable, whose three members are all Required.
    /// </summary>
    public class IotSensorsStationSearch
    {
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string dataBaseName { get; set; }
        /// <summary>
        /// 行转列算法名称
        /// </summary>
        public string algorithmName { get; set; }
        /// <summary>
        /// 行转列算法值
        /// </summary>
        public double? algorithmValue { get; set; }
        /// <summary>
        /// 行转列算法类型
        /// </summary>
        public string algorithmType { get; set; }
        /// <summary>
        /// 是否填充数据
        /// </summary>
        public bool isFill { get; set; }
        /// <summary>
        /// 数据最大填充值
        /// </summary>
        public string zoom { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 忽略异常数据
        /// </summary>
        public bool ignoreOutliers { get; set; }

        /// <summary>
        /// 是否插值
        /// </summary>
        public bool isInterpolation { get; set; } = true;

        /// <summary>
        /// 大于此数量则进行抽样
        /// </summary>
        public int limitSize { get; set; } = 10000;
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public DateTime dateFrom { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public DateTime dateTo { get; set; }
        /// <summary>
        /// 历史数据开始时间
        /// </summary>
        public string HourPartFrom { get; set; }
        /// <summary>
        /// 历史数据结束时间
        /// </summary>
        public string HourPartTo { get; set; }
        /// <summary>
        /// 是否箱型图数据
        /// </summary>
        public bool isBoxPlots { get; set; }
        /// <summary>
        /// 查询表集合
        /// </summary>
        public List<AcrossTable> acrossTables { get; set; }
        /// <summary>
        /// 是否稀释采样
        /// </summary>
        public bool isDilute { get; set; } = true;
    }
}
