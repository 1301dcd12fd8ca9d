using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 数据清洗参数
    /// </summary>
    public class SensorsStationCleanSearch
    {
        /// <summary>
        /// 数据取值范围配置(缩放数)
        /// </summary>
        public string zoom { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 调整数据(数据稀释)
        /// </summary>
        public bool isDilute { get; set; } = true;
        /// <summary>
        /// 忽略异常值
        /// </summary>
        public bool ignoreOutliers { get; set; }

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

        #region 新增参数
        /// <summary>
        /// 跨表查询传的表集合
        /// </summary>
        public List<AcrossCleanTable> acrossTables { get; set; }
        /// <summary>
        /// 预测库名称
        /// </summary>
        public string dataBaseName { get; set; }
        /// <summary>
        /// 算法名称
        /// </summary>
        public string algorithmName { get; set; }
        /// <summary>
        /// 算法类型
        /// </summary>
        public string algorithmType { get; set; }
        /// <summary>
        /// 阈值
        /// </summary>
        public double? algorithmValue { get; set; } = 2;
        #endregion
    }

    /// <summary>
    /// One device-sensor pair for a query that spans several tables. All three fields are required,
    /// so a pair cannot be resolved without them.
    /// </summary>
    public class AcrossCleanTable
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [Required]
        public string deviceCode { get; set; }

        /// <summary>
        /// 指标编码
        /// </summary>
        [Required]
        public string sensors { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }
    }
}
