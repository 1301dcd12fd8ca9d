namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 报警详情
    /// </summary>
    public class AlarmInfo
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备地址
        /// </summary>
        public string DeviceAddr { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 报警开始时间
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// 报警结束时间
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// 设备图片
        /// </summary>
        public string PicImage { get; set; }
        /// <summary>
        /// 反馈人
        /// </summary>
        public string FeedbackMan { get; set; }
        /// <summary>
        /// 反馈时间
        /// </summary>
        public string FeedbackDate { get; set; }
        /// <summary>
        /// 反馈内容
        /// </summary>
        public string FeedbackContent { get; set; }
        /// <summary>
        /// 报警方案名称
        /// </summary>
        public string SchemeName { get; set; }
        /// <summary>
        /// 报警等级：普通、紧急
        /// </summary>
        public string AlarmLevel { get; set; }
        /// <summary>
        /// 报警类型
        /// </summary>
        public string AlarmType { get; set; }
        /// <summary>
        /// 报警值
        /// </summary>
        public string AlarmValue { get; set; }
        /// <summary>
        /// 报警内容
        /// </summary>
        public string AlarmContent { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string SensorName { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 是否在线
        /// </summary>
        public int IsOnline { get; set; }
        /// <summary>
        /// 小数位数
        /// </summary>
        public int? DecimalPoint { get; set; }
        /// <summary>
        /// 是否已转工单
        /// </summary>
        public bool IsTurnSingle { get; set; }
        /// <summary>
        /// 报警规则，如 10&lt;&lt;20&lt;指标取值&lt;80&lt;&lt;90
        /// </summary>
        public string AlarmRule { get; set; }
        /// <summary>
        /// 推送人名称，逗号分隔
        /// </summary>
        public string PushPerson { get; set; }
    }

    /// <summary>
    /// Row of the alarm detail query (DeviceService.GetAlarmInfo).
    /// </summary>
    public class AlarmInfoDto
    {
        public string DeviceCode { get; set; }

        public string DeviceName { get; set; }

        public string PicImage { get; set; }

        public string DeviceAddr { get; set; }

        public int IsOnline { get; set; }

        public int AlarmLevel { get; set; }

        public string FeedbackMan { get; set; }

        public string FeedbackDate { get; set; }

        public string FeedbackContent { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public string SchemeName { get; set; }

        public string AlarmType { get; set; }

        /// <summary>
        /// 推送人ID，逗号分隔
        /// </summary>
        public string PushPerson { get; set; }

        /// <summary>
        /// 取值方式
        /// </summary>
        public string ComputeMode { get; set; }

        public double? AlarmLLimit { get; set; }

        public double? AlarmHLimit { get; set; }

        public double? AlarmLLLimit { get; set; }

        public double? AlarmHHLimit { get; set; }

        public string FixedLimit { get; set; }

        public string AlarmValue { get; set; }

        public string AlarmContent { get; set; }

        public string SensorName { get; set; }

        public string Unit { get; set; }

        public int? DecimalPoint { get; set; }

        /// <summary>
        /// 报警事件表
        /// </summary>
        public string EventTable { get; set; }

        public int IsTransWorkOrder { get; set; }
    }
}
