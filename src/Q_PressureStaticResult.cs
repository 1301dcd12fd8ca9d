/*
 * Holds per-device pressure statistics, the max, min and average with the times of the extremes,
 * plus a list of history points.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class PressureStaticResult
    {
        public string Code { get; set; }
        public int HistoryCount { get; set; }
        public decimal MaxPressure { get; set; }
        public string MaxPressureTime { get; set; }
        public decimal MinPressure { get; set; }
        public decimal AvgPressure { get; set; }
        public string MinPressureTime { get; set; }
        /// <summary>
        /// Starts empty, so a device with no history gives an empty list.
        /// </summary>
        public List<HistoryInfo> HistoryInfo { get; set; } = new List<HistoryInfo>();
    }

    public class HistoryInfo
    {
        /// <summary>
        /// PT starts as an empty string; PV is not set here and reads as 0.
        /// </summary>
        public HistoryInfo()
        {
            PT = "";
        }
        public string PT { get; set; }
        public double PV { get; set; }
    }
}
