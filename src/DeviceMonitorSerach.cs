using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备监视参数
    /// </summary>
    public class DeviceMonitorSerach
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        [Required]
        public string DeviceType { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        [Required]
        public string SensorName { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string BTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string ETime { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>

        public string DeviceName { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 条数
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 用户id
        /// </summary>
        public string UserID { get; set; }
    }
    /// <summary>
    /// 设备监视返回实体
    /// </summary>
    public class DeviceMonitorData
	{
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 均值
        /// </summary>
        public double? AvgValue { get; set; }
        /// <summary>
        /// 振幅
        /// </summary>
        public double? AmplitudeValue { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string SensorName { get; set; }
        /// <summary>
        /// 指标单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 指标数据集合
        /// </summary>
        public List<DeviceMonitorSensorData> deviceMonitorSensorDatas { get; set; } = new List<DeviceMonitorSensorData>();

    }
    /// <summary>
    /// DeviceMonitorData字段返回实体
    /// </summary>
    public class DeviceMonitorSensorData
	{
        /// <summary>
        /// 时间
        /// </summary>
        public string SensorTime { get; set; }

        /// <summary>
        /// 均值
        /// </summary>
        public double? AvgValue { get; set; }
        /// <summary>
        /// 最大值
        /// </summary>
        public double? MaxValue { get; set; }
        /// <summary>
        /// 最小值
        /// </summary>
        public double? MinValue { get; set; }
	}
}
