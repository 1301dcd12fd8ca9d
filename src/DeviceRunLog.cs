/*
 * Holds the shapes for device run logs: a filter of one device type with its indicator names, one
 * logged row with push time, pusher, device and real-time value, and a paged search request with
 * date range, ordering and user access fields. The search dates are kept as strings, so parsing
 * and range checks fall to whoever reads them.
 */
using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceRunLog
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 指标类别
        /// </summary>
        public List<string> Indicator { get; set; }
    }
    public class DeviceRunLogs {
        public DateTime PushTime { get; set; }
        public string Pusher { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string DeviceIndicator { get; set; }
        public string DeviceType { get; set; }
        /// <summary>
        /// RealTimeValue is a non-nullable double, so a row always carries a number; if it is never
        /// set it reads as 0.
        /// </summary>
        public double RealTimeValue { get; set; }
        public string ValueDescription { get; set; }
    }

    public class DeviceRunLogSearch {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string dateFrom { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string dateTo { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string indicator { get; set; }
        /// <summary>
        /// 排序关键字及排序方式
        /// </summary>
        public string orderbyAndSort { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string deviceName { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int pageIndex { get; set; }
        /// <summary>
        /// 每页个数
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// These two have no initializer, so they read as 0 and false until the caller fills them.
        /// </summary>
        public int userID { get; set; }
        public bool userAccess { get; set; }

    }
}
