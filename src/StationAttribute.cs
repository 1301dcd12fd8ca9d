/*
 * Carries a station attribute submission: sensor names with their values and last values, a ledger
 * code, start time, site code, device type, user ID and an IsAdd flag, all as strings except the
 * flag.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class StationAttribute
    {
        public string SensorNames { get; set; }

        public string Values { get; set; }

        public string LastValues { get; set; }

        public string EquipLedgerCode { get; set; }

        public string StartTime { get; set; }

        public string SiteCode { get; set; }

        public string DeviceType { get; set; }

        public string userID { get; set; }

        /// <summary>
        /// 是否根据属性插入数据
        /// </summary>
        public bool IsAdd { get; set; }
    }
}
