/*
 * Data classes for dispatch scheme totals and lists, water intake permits and a flow save request.
 * The scheme and permit classes use nullable doubles, floats and DateTimes, so an absent
 * measurement stays null rather than 0. Among them, only UsedNum and ID are plain ints.
 */
using System;

namespace Panda.Monitor.ApplicationCore
{
    #region 调度运行方案
    public class DeviceRegulationSchemeSum
    {
        public string DeviceGroup { get; set; }
        public double? WaterUsed { get; set; }
        public double? ElectUsed { get; set; }
        public double? TimeRun { get; set; }
        public double? AvgFlow { get; set; }
        public double? DSDH { get; set; }
        public int UsedNum { get; set; }
    }
    /// <summary>
    /// Unlike the sum class, this row keeps its date range as DateFrom and DateTo strings and adds
    /// TotalWater and TotalElect.
    /// </summary>
    public class DeviceRuglationSchemeList
    {
        public string DeviceGroup { get; set; }
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public double? TotalWater { get; set; }
        public double? TotalElect { get; set; }
        public double? TimeRun { get; set; }
        public double? WaterUsed { get; set; }
        public double? ElectUsed { get; set; }
        public double? AvgFlow { get; set; }
        public double? DSDH { get; set; }
    }
    #endregion

    #region 水源取水证
    public class SourcePermit
    {
        public int ID { get; set; }
        public string WaterIntakingName { get; set; }
        public string waterWorksCode { get; set; }
        public string waterSourceCode { get; set; }
        /// <summary>
        /// StartTime and EndTime are nullable and not checked against each other, so a permit may
        /// lack either end or have EndTime before StartTime.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public float? TotalTonnage { get; set; }
        public string PermitPath { get; set; }
        public string Remark { get; set; }
        public DateTime? RecordTime { get; set; }
    }

    public class SourceWaterDtocs
    {
    }
    #endregion

    /// <summary>
    /// Code, Date and Name are all strings, so Date carries no parsing or format check here.
    /// </summary>
    public class SaveFlowRealTimeParam
    {
        public string Code { get; set; }

        public string Date { get; set; }

        public string Name { get; set; }
    }

}
