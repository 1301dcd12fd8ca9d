namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Request of the IoT platform's manual statistics (Statistic/ManualStatistic).
    /// </summary>
    public class StatisticModel
    {
        public string deviceType { get; set; }

        /// <summary>
        /// 设备编码，逗号分隔
        /// </summary>
        public string deviceCodeList { get; set; }

        public string startTime { get; set; }

        public string endTime { get; set; }
    }
}
