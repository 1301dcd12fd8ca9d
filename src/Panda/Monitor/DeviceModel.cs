/*
 * Groups the shapes used around devices: a history query, basic device details, lifecycle events,
 * sensor readings, indicator values, the indicator mapping, and a paged, sortable equipment list
 * query. The classes do not reference each other and carry data only; nullable members mark values
 * that may be missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// Pairs a device code with a point address id, both kept as strings.
    /// </summary>
    public class DeivceAddressModel
    {
        public string DeviceCode { get; set; }
        public string PointAddressId { get; set; }
    }

    /// <summary>
    /// 历史数据查询参数
    /// </summary>
    public class DeviceHisSearch
    {
        [Required]
        public string deviceType { get; set; }

        [Required]
        public string deviceCode { get; set; }

        [Required]
        public string sensorName { get; set; }

        /// <summary>
        /// Unlike the nullable bounds of the alarm history search, these are plain DateTime values,
        /// so an unbound one holds DateTime.MinValue.
        /// </summary>
        [Required]
        public DateTime startDate { get; set; }

        [Required]
        public DateTime endDate { get; set; }
    }

    public class DeviceInfoModel
    {
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public string Supplier { get; set; }
        public string Version { get; set; }
        public int? TankNum { get; set; }
        public string Address { get; set; }
        public string PicImage { get; set; }
    }

    public class DeviceLifeCycle
    {
        public string OptionContent { get; set; }
        public DateTime OptionDate { get; set; }
        public string OptionUser { get; set; }
        public string OptionType { get; set; }
        public bool Status { get; set; }
    }

    public class DeviceSensorValue
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        public double? Value { get; set; }
        /// <summary>
        /// DecimalPoint is a nullable double here, unlike the int-typed decimal counts in other
        /// classes, so using it as a digit count needs a conversion to int.
        /// </summary>
        public double? DecimalPoint { get; set; }
    }

    /// <summary>
    /// 指标模型
    /// </summary>
    public class IndexStatSum
    {
        public string indexName { get; set; }
        public double? value { get; set; }
        public DateTime? HappenTime { get; set; }
    }

    /// <summary>
    /// 指标映射
    /// </summary>
    public class IndicatorResult
    {
        /// <summary>
        /// 前端
        /// </summary>
        public string deviceType { get; set; }

        /// <summary>
        /// 后台
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string name { get; set; }

        /// <summary>
        /// sensors starts as an empty list, and because name is marked JsonIgnore, System.Text.Json
        /// reads and writes only deviceType and sensors.
        /// </summary>
        public List<string> sensors { get; set; } = new List<string>();
    }

    /// <summary>
    /// 设备信息列表查询参数
    /// </summary>
    public class EquipmentInfoSearch
    {
        [Required]
        public string deviceTypes { get; set; }

        [Required]
        public int pageIndex { get; set; }

        [Required]
        public int pageSize { get; set; }

        public string queryInfo { get; set; }

        public bool getChild { get; set; }
        public int userID { get; set; }
        public bool userAccess { get; set; }

        /// <summary>
        /// sortFields and direction are plain strings; nothing in this class checks their content.
        /// </summary>
        public string sortFields { get; set; }
        public string direction { get; set; }

        public string customerName { get; set; }

        public string classField { get; set; }
    }
}
