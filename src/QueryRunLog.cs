/*
 * Carries a run-log query: device type and code, quotas, start and end times as strings, and
 * paging.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class QueryRunLog
    {
        public string DeviceType { get; set; }
        public string DeviceCode { get; set; }
        public string Quotas { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
