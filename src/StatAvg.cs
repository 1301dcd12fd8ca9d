namespace Panda.Monitor.ApplicationCore
{
    public class StatAvgModel
    {
        public long ID { get; set; }

        public string StatisticTime { get; set; }

        public string StatisticType { get; set; }

        /// <summary>
        /// A float keeps about seven significant digits. StatAvgLog stores its old and new values
        /// as float too.
        /// </summary>
        public float StatisticValue { get; set; }
    }

    /// <summary>
    /// TailModel stays null and LossCount stays 0 until set.
    /// </summary>
    public class LossStat
    {
        public StatAvgModel TailModel { get; set; }

        public int LossCount { get; set; }
    }

    /// <summary>
    /// 统计记录修改日志
    /// </summary>
    public class StatAvgLog
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// 指标名称
        /// </summary>
        public string IndicatorName { get; set; }

        /// <summary>
        /// 统计周期
        /// </summary>
        public string StatisticPeriod { get; set; }

        /// <summary>
        /// 统计类型
        /// </summary>
        public string StatisticType { get; set; }

        /// <summary>
        /// 统计时间
        /// </summary>
        public string StatisticTime { get; set; }

        /// <summary>
        /// 修改前统计值
        /// </summary>
        public float OldStatisticValue { get; set; }

        /// <summary>
        /// 修改后统计值
        /// </summary>
        public float NewStatisticValue { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public string ModifyPerson { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public string ModifiedOn { get; set; }
    }
}
