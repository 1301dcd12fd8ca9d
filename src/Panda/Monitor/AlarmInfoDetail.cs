/*
 * Describes one alarm configuration: its notification settings and validity window, plus the
 * targets and thresholds it applies to. Targets are split into a list of device codes and three
 * rule lists, for device types, address-scheme points and single sensors. The three rule classes
 * share the same level, hour-window, compute-mode and threshold fields and differ in how they name
 * their target. SchemeT pairs a type string with an id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// 报警配置详情
    /// </summary>
    public class AlarmInfoDetail
    {
        /// <summary>
        /// Starts every list empty so a new instance can be filled or enumerated without null
        /// checks; the setters are public, so assigned values, including null, replace these lists.
        /// </summary>
        public AlarmInfoDetail()
        {
            DeviceCodes = new List<string>();
            DeviceTypeAlarms = new List<DeviceTypeAlarm>();
            AddressSchemeAlarms = new List<AddressSchemeAlarm>();
            SensorAlarms = new List<SensorAlarm>();
        }

        [Required]
        public int ID { get; set; }

        [Required]
        public string name { get; set; }

        [Required]
        public string InfoType { get; set; }

        public string Rule { get; set; }

        public string NotifyWay { get; set; }

        public string Users { get; set; }

        public string Groups { get; set; }

        /// <summary>
        /// IsPopup, IsVideoPopup and IsAutoWork are ints rather than bools, so callers compare them
        /// with numbers.
        /// </summary>
        public int IsPopup { get; set; }

        public int IsVideoPopup { get; set; }

        /// <summary>
        /// StartDate and ExpiryDate are kept as strings; any date parsing or range check happens
        /// wherever they are read.
        /// </summary>
        public string StartDate { get; set; }

        public string ExpiryDate { get; set; }

        public int AddressSchemeID { get; set; }
        /// <summary>
        /// DelaySeconds is nullable, so an absent delay stays distinct from zero, whereas
        /// AddressSchemeID reads 0 when unset.
        /// </summary>
        public int? DelaySeconds { get; set; }

        public string SmartWork { get; set; }

        public int IsAutoWork { get; set; }


        public string EventTable { get; set; }
        public string EventType { get; set; }
        public int isFault { get; set; }
        public string Suggestions { get; set; }
        public string CustomizeAlarmContent { get; set; }

        public List<string> DeviceCodes { get; set; }

        public List<DeviceTypeAlarm> DeviceTypeAlarms { get; set; }

        public List<AddressSchemeAlarm> AddressSchemeAlarms { get; set; }

        public List<SensorAlarm> SensorAlarms { get; set; }
    }

    public class DeviceTypeAlarm
    {
        public int ID { get; set; }
        public string TagName { get; set; }
        public int Level { get; set; }
        public string HourFrom { get; set; }
        public string HourTo { get; set; }

        public string ComputeMode { get; set; }
        /// <summary>
        /// Each threshold is a nullable double, so an unset limit stays null rather than reading as
        /// a limit of zero.
        /// </summary>
        public double? Lower { get; set; }
        public double? LLower { get; set; }
        public double? Higher { get; set; }
        public double? HHigher { get; set; }
        public double? Fix { get; set; }
        public int Type { get; set; }

        public int IsForceEnd { get; set; }
    }

    public class AddressSchemeAlarm
    {
        public int ID { get; set; }

        public string TagName { get; set; }

        /// <summary>
        /// Names its target point by PointAddressEntryID.
        /// </summary>
        public int PointAddressEntryID { get; set; }
        public int Level { get; set; }
        public string HourFrom { get; set; }
        public string HourTo { get; set; }

        public string ComputeMode { get; set; }
        public double? Lower { get; set; }
        public double? LLower { get; set; }
        public double? Higher { get; set; }
        public double? HHigher { get; set; }
        public double? Fix { get; set; }
        public int Type { get; set; }
        public int IsForceEnd { get; set; }
    }

    public class SensorAlarm
    {
        public int ID { get; set; }
        public string TagName { get; set; }

        /// <summary>
        /// Names its target by SensorID and StationCode, and alone among the rule classes carries
        /// IsDelete and a Key.
        /// </summary>
        public int SensorID { get; set; }
        public string StationCode { get; set; }
        public int Level { get; set; }
        public string HourFrom { get; set; }
        public string HourTo { get; set; }

        public string ComputeMode { get; set; }
        public double? Lower { get; set; }
        public double? LLower { get; set; }
        public double? Higher { get; set; }
        public double? HHigher { get; set; }
        public double? Fix { get; set; }
        public int IsDelete { get; set; }

        public int Type { get; set; }
        public int IsForceEnd { get; set; }

        public string Key { get; set; }
    }

    /// <summary>
    /// 方案类型
    /// </summary>
    public class SchemeT
    {
        public string type { get; set; }
        public int id { get; set; }
    }
}
