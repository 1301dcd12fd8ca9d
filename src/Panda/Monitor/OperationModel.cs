/*
 * Declares plain data shapes for alarm events, indicator queries, operation statistics, sensor
 * readings and alarm date ranges. None of them holds logic, so each value is whatever its producer
 * assigns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// Carries the same two values as AlarmEvent, plus FieldName.
    /// </summary>
    public class AlarmEventDto
    {
        public string EventName { get; set; }
        public string EventTable { get; set; }
        public string FieldName { get; set; }
    }

    public class AlarmEvent
    {
        public string EventName { get; set; }
        public string EventTable { get; set; }
    }

    public class IndecatorM
    {
        /// <summary>
        /// Required is enforced only when data-annotation validation runs, such as during model
        /// binding. It is not checked when the property is set.
        /// </summary>
        [Required]
        public string type { get; set; }
        [Required]
        public List<string> query { get; set; }
        public string keyWord { get; set; }
    }

    public class OperationalAnalysis
    {
        public int RealDay { get; set; }
        public int FailureDay { get; set; }
        /// <summary>
        /// SuccessRate is a double, while the day counts and totals are whole numbers.
        /// </summary>
        public double SuccessRate { get; set; }
        public int FailureTotal { get; set; }
        public int AlarmTotal { get; set; }
        public int PumpSSTotal { get; set; }
        public int InspectionTotal { get; set; }
        public int RepairTotal { get; set; }
        public int MaintainTotal { get; set; }
        public int TankCleaningTotal { get; set; }
    }

    public class OperatingCondition
    {
        /// <summary>
        /// date is kept as text, and the three counts beside it are decimals.
        /// </summary>
        public string date { get; set; }
        public decimal Online { get; set; }
        public decimal Offline { get; set; }
        public decimal Alarm { get; set; }
    }

    public class OperationMonitor
    {
        public string sensorName { get; set; }
        public string unit { get; set; }
        public decimal? value { get; set; }
    }

    public class SensorInfo
    {
        public string sensorName { get; set; }
        public string unit { get; set; }
    }

    public class AlarmDate
    {
        /// <summary>
        /// Nothing here checks that startDate comes before endDate.
        /// </summary>
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }
}
