using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 历史巡检记录查询
    /// </summary>
    public class Q_PatrolRecord
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? dateFrom { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? dateTo { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string schemeName { get; set; }

        /// <summary>
        /// 是否合格
        /// </summary>
        public bool? result { get; set; }

        /// <summary>
        /// 页索引
        /// </summary>
        public int pageIndex { get; set; } = 1;

        /// <summary>
        /// 分页大小
        /// </summary>
        public int pageSize { get; set; } = 20;

    }

    /// <summary>
    /// 历史巡检记录列表
    /// </summary>
    public class PatrolRecord
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int r { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string schemeName { get; set; }

        /// <summary>
        /// 方案Id
        /// </summary>
        public int schemeId { get; set; }

        /// <summary>
        /// 记录时间
        /// </summary>
        public string recordTime { get; set; }

        /// <summary>
        /// 设备总数
        /// </summary>
        public int deviceCount { get; set; }

        /// <summary>
        /// 合格总数
        /// </summary>
        public int passCount { get; set; }

        /// <summary>
        /// 不合格总数
        /// </summary>
        public int notPassCount { get; set; }

        /// <summary>
        /// 合格率
        /// </summary>
        public double? passRate { get; set; }
    }

    /// <summary>
    /// 历史巡检记录详细查询
    /// </summary>
    public class Q_PatrolDetail
    {
        /// <summary>
        /// 方案Id
        /// </summary>
        [Required]
        public int schemeId { get; set; }

        /// <summary>
        /// 巡检时间
        /// </summary>
        [Required]
        public DateTime recordTime { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string deviceName { get; set; }

        /// <summary>
        /// 标签名称
        /// </summary>
        public string sensorName { get; set; }

        /// <summary>
        /// 判断状态：true/false
        /// </summary>
        public bool? result { get; set; }
    }

    /// <summary>
    /// 历史巡检记录详细表格
    /// </summary>
    public class PatrolDetailTm : TagDetail
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        public string deviceName { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        public string deviceCode { get; set; }
    }


    /// <summary>
    /// 历史巡检记录详细
    /// </summary>
    public class PatrolDetail
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        public string deviceName { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        public string deviceCode { get; set; }

        /// <summary>
        /// 采样点（标签）总数
        /// </summary>
        public int total { get; set; }

        /// <summary>
        /// 合格总数
        /// </summary>
        public int passCount { get; set; }

        /// <summary>
        /// 不合格总数
        /// </summary>
        public int notPassCount { get; set; }

        /// <summary>
        /// 设备标签采集值
        /// </summary>
        public List<TagDetail> tags { get; set; } = new List<TagDetail>();
    }

    /// <summary>
    /// 历史巡检记录标签及其采集值
    /// </summary>
    public class TagDetail
    {
        /// <summary>
        /// 传感器Id
        /// </summary>
        public int tagId { get; set; }

        /// <summary>
        /// 标签名称
        /// </summary>
        public string tagName { get; set; }

        /// <summary>
        /// 计算方式：Manual/Auto
        /// </summary>
        public string computeMode { get; set; }

        /// <summary>
        /// 低限值
        /// </summary>
        public float? lowLimit { get; set; }

        /// <summary>
        /// 高限值
        /// </summary>
        public float? highLimit { get; set; }

        /// <summary>
        /// 正常值
        /// </summary>
        public string normalValue { get; set; }

        /// <summary>
        /// 采集值
        /// </summary>
        public string realValue { get; set; }

        /// <summary>
        /// 是否合格
        /// </summary>
        public bool result { get; set; }
    }
}
