/*
 * Carries a history-record submission: a type, device type, device code and user ID, plus a list
 * of sensor entries, each holding SensorName, PV, PT and LastPV strings and an IsEdit flag.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class HisRecord
    {
        public string type { get; set; }

        public string deviceType { get; set; }

        public string deviceCode { get; set; }

        public string userID { get; set; }

        public List<DeviceAttribute> Data { get; set; }
    }

    public class DeviceAttribute
    {
        public string SensorName { get; set; }

        public string PV { get; set; }

        public string PT { get; set; }

        public string LastPV { get; set; }

        /// <summary>
        /// 是否做过修改
        /// </summary>
        public bool IsEdit { get; set; }
    }
}
