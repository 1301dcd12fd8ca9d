/*
 * Per-device pressure history summary: reading count, average, and extreme values kept as strings,
 * each paired with its time.
 */
using System;

namespace Panda.Monitor.ApplicationCore
{
    public class HisM
    {
        public string DeviceCode { get; set; }
        public string AvgPressure { get; set; }

        public int HistoryCount { get; set; }

        public DateTime MaxTime { get; set; }

        public string MaxValue { get; set; }

        public DateTime MinTime { get; set; }

        public string MinValue { get; set; }
    }
}
