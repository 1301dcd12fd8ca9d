/*
 * Carries the inputs of a correction-statistics request as plain strings: device type and code,
 * indicator, statistic type, cycle, date range and user ID, none parsed or checked here.
 */
namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 纠错统计传参
    /// </summary>
    public class CorrectStatModel
    {
        public string deviceType { get; set; }

        public string deviceCode { get; set; }

        public string indicatorName { get; set; }

        public string statType { get; set; }

        public string cycle { get; set; }

        public string dateFrom { get; set; }

        public string dateTo { get; set; }

        public string userID { get; set; }
    }
}
