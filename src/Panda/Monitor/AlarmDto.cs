/*
 * Carries one alarm record as a flat set of properties, joining the alarm log and rule
 * identifiers, the station and its parent station, the sensor, the configured notification and any
 * feedback entered against the alarm. Values that may be absent use nullable types, such as
 * EndDate, AttenID, DecimalPoint and the feedback fields. Non-nullable members like AlertLevel,
 * senID and staID read zero when unset.
 */
using System;

namespace Panda.Monitor
{
    public class AlarmDto
    {
        public int AlertlogID { get; set; }
        public int AlertProID { get; set; }
        public int ConfigId { get; set; }

        public string StationCode { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// AlarmValue and AlertReferValue are strings, so any numeric comparison, or rounding with
        /// DecimalPoint, needs a parse wherever they are read.
        /// </summary>
        public string AlarmValue { get; set; }
        public string AlertReferValue { get; set; }
        public string AlertContent { get; set; }
        public string AlertProName { get; set; }
        public string computeMode { get; set; }
        public string DeviceType { get; set; }
        public int AlertLevel { get; set; }
        public string AlertNotify { get; set; }
        public string AlertPerson { get; set; }
        public string CombiRules { get; set; }
        public int staID { get; set; }
        public string PStationCode { get; set; }
        public string StationName { get; set; }
        public string PStationName { get; set; }
        public int? AttenID { get; set; }
        public int senID { get; set; }
        public string senName { get; set; }
        public string customerContent { get; set; }
        public int? DecimalPoint { get; set; }
        public string unit { get; set; }
        public int? AlertFeedBackID { get; set; }
        public string AlertFeedBackMan { get; set; }
        public DateTime? AlertFeedBackTime { get; set; }
        public string AlertFeedBackInfo { get; set; }
        public string PDeviceType { get; set; }
        public int? IsTransWorkOrder { get; set; }
        public string senMarks { get; set; }
        public string DeviceAddress { get; set; }
        public string EventType { get; set; }
    }
}
