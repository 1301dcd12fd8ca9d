using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// History of one sensor for one device, together with its range band, prediction, alarms and
    /// summary statistics. Lists start empty, not null, so callers can append directly.
    /// </summary>
    public class HisSensorValue
    {
        /// <summary>
        /// 指标编码
        /// </summary>
        public string sensorID { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string sensorName { get; set; } = "";
        // 单位
        public string unit { get; set; } = "";
        /// <summary>
        /// 小数位数
        /// </summary>
        public int decimalPoint { get; set; } = 3;

        /// <summary>
        /// 采集频率(min)
        /// </summary>
        public int frequency { get; set; }
        /// <summary>
        /// 定数
        /// </summary>
        public double fixData { get; set; } = 0;
        /// <summary>
        /// 上传频率
        /// </summary>
        public int upFrequency { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string stationName { get; set; } = "";
        /// <summary>
        /// 设备编码
        /// </summary>
        public string stationCode { get; set; } = "";
        /// <summary>
        /// 历史指标数据
        /// </summary>
        public List<HisSensorItem> sensorValue { get; set; } = new List<HisSensorItem>();
        /// <summary>
        /// 指标取值范围
        /// </summary>
        public List<HisSensorRange> sensorValRange { get; set; } = new List<HisSensorRange>();
        /// <summary>
        /// 预测数据
        /// </summary>
        public List<HisSensorItem> sensorPredict { get; set; } = new List<HisSensorItem>();

        // 报警信息
        /// <summary>
        /// 报警记录列表
        /// </summary>
        public List<AlarmHisList> alarmHisLists { get; set; } = new List<AlarmHisList>();
        /// <summary>
        /// 诊断异常数据
        /// </summary>
        public List<HisSensorItem> sensorAbnormal { get; set; } = new List<HisSensorItem>();

        /// <summary>
        /// 均值
        /// </summary>
        public double AVGData { get; set; } = 0;

        /// <summary>
        /// 四分之一位数
        /// </summary>
        public double QuarterData { get; set; } = 0;
        /// <summary>
        /// 四分之三位数
        /// </summary>
        public double HQuarterData { get; set; } = 0;

        /// <summary>
        /// 均方差
        /// </summary>
        public double StandardDeviationData { get; set; } = 0;
    }

    /// <summary>
    /// 历史数据值
    /// </summary>
    public class HisSensorItem
    {
        /// <summary>
        /// 数据值
        /// </summary>
        public double? PV { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public string PT { get; set; }
        // 服务器计算最晚上传时间
        /// <summary>
        /// 弃用
        /// </summary>
        public string UploadPT { get; set; }
    }

    /// <summary>
    /// 曲线范围数据
    /// </summary>
    public class HisSensorRange
    {
        /// <summary>
        /// 数据上下线时间，采集频率间隔
        /// </summary>
        public string PT { get; set; }

        /// <summary>
        /// 数据上限
        /// </summary>
        public double Max { get; set; }
        /// <summary>
        /// 数据下限
        /// </summary>
        public double Min { get; set; }
    }

    /// <summary>
    /// 阈值修改传的类
    /// </summary>
    public class SensorTemp
    {
        /// <summary>
        /// 接入方式id
        /// </summary>
        public int AddrSchemeID { get; set; }
        /// <summary>
        /// 上限阈值
        /// </summary>
        public double? UpValue { get; set; }
        /// <summary>
        /// 下限阈值
        /// </summary>
        public double? LowValue { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 小数点位数
        /// </summary>
        public int DecimalPoint { get; set; }
        /// <summary>
        /// Name of the sensor whose threshold, unit or decimal places are being changed.
        /// </summary>
        public string SensorName { get; set; }


    }

    /// <summary>
    /// Flat row shape for a historical statistic. It stays a plain carrier so rows can be bound by
    /// column name. The SataticType spelling must be kept, because it is the bound name.
    /// </summary>
    public class HisDataTemp
    {
        public string Code { get; set; }
        public string SensorName { get; set; }
        public double? Value { get; set; }
        public string SataticType { get; set; }
        public string DeviceType { get; set; }
        public string Time { get; set; }
        public string Date { get; set; }
    }
}
