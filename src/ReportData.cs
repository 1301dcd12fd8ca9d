/*
 * Data shapes for reporting: patrol job run logs, leakage figures, and queries and results for
 * water and electricity usage. The parameter classes carry query inputs checked with Required,
 * plus defaults for sorting and for which names to read. The result and aggregate classes mostly
 * use nullable numbers, so a missing figure stays null rather than becoming zero, though a few
 * aggregates start at 0. Some properties carry NotMapped or Column attributes, which steer any
 * column mapping that honours those attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    // 巡检定时任务记录
    public class PatrolJobLog
    {
        public string schemeName { get; set; }
        public int schemeId { get; set; }

        /// <summary>
        /// The run times are kept as strings, so any ordering or date arithmetic on them depends on
        /// the text format that callers write.
        /// </summary>
        public string lastExcuteTime { get; set; }
        public string nextExcuteTime { get; set; }


        /// <summary>
        /// total, passCount and notPassCount are independent fields, and nothing here makes total
        /// equal the sum of the other two.
        /// </summary>
        public int total { get; set; }
        public int passCount { get; set; }
        public int notPassCount { get; set; }
        public string remark { get; set; }
        public bool isAuto { get; set; }

        public string recordTime { get; set; }
    }

    public class LeakageData
    {
        public String Code { get; set; }
        public String Name { get; set; }
        public String ShortName { get; set; }


        public Double? TotalWater { get; set; }
        public Double? TotalLeakage { get; set; }
        public Double? LeakageRate { get; set; }
        public Double? LeakageIncrease { get; set; }
        public Double? NightFlow { get; set; }
        public Double? MinFlow { get; set; }
        public Double? MaxFlow { get; set; }
        public Double? NightFlowIncrease { get; set; }
    }

    public class TotalLeakage
    {
        public Decimal? LeakageSum { get; set; }
        public Decimal? WaterSum { get; set; }
        /// <summary>
        /// Unlike the two sums, the rate is marked NotMapped, so it is not backed by a column. It
        /// is left null unless something sets it.
        /// </summary>
        [NotMapped]
        public Decimal? LeakageRate { get; set; }
    }
    public class CompareModel
    {
        public Double TBData { get; set; }
        public Double HBData { get; set; }
    }

    public class DeviceDataSum 
    {
        /// <summary>
        /// These sums start at 0 rather than null, so a fresh instance reports zero usage. DSDH
        /// also starts at 0, as any int or double does by default.
        /// </summary>
        public Double? WaterSum { get; set; } = 0;
        public Double? ElectSum { get; set; } = 0;
        public Double DSDH { get; set; }
        

    }

    public class EnergySection
    {
        public String Section { get; set; }
        public int Num { get; set; }
        public Double AvgEnergy { get; set; }
    }

    public class RunSituationParam
    {
        [Required]
        public String deviceType { get; set; }
        [Required]
        public String dateType { get; set; }
        [Required]
        public String dateFrom { get; set; }
        [Required]
        public String dateTo { get; set; }
        public String queryInfo { get; set; }
        /// <summary>
        /// The default sort is a property name followed by a direction, here waterUsed in
        /// descending order.
        /// </summary>
        public String sortInfo { get; set; } = "waterUsed desc";
        /// <summary>
        /// The default is one string holding two names separated by a comma: cumulative outlet flow
        /// and cumulative electricity.
        /// </summary>
        public String names { get; set; } = "出水累计流量,累计电量";

        public int userID { get; set; }
        public bool userAccess { get; set; }




        /// <summary>
        /// 页码
        /// </summary>
        public int pageIndex { get; set; }
        /// <summary>
        /// 分页数
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 运行时间指标
        /// </summary>
        public String runTimeIndic { get; set; }

    }
    public class RunSituationStaticParam
    {
        [Required]
        public String deviceType { get; set; }
        [Required]
        public String dateType { get; set; }
        [Required]
        public String dateFrom { get; set; }
        [Required]
        public String dateTo { get; set; }
        /// <summary>
        /// The list is initialised empty. Required only rejects null, so an empty list still passes
        /// validation.
        /// </summary>
        [Required]
        public List<String> codes { get; set; } = new List<string>();

        /// <summary>
        /// These decimal counts have no default, so an unset value is 0.
        /// </summary>
        public int waterDecimal { get; set; }
        public int elecDecimal { get; set; }
   
        public String names { get; set; } = "出水累计流量,累计电量";


    }
    public class RunSituation
    {
        public String DeviceCode { get; set; }
        public String DeviceName { get; set; }
        public String DeviceShortName { get; set; }
        public Double? RunTime { get; set; }
        public Double? WaterUsed { get; set; }
        public Double? ElectUsed { get; set; }
        public Double? DSDH { get; set; }

        public int? AlarmNum { get; set; }
    }

    public class RunSituationStaticResult
    {

        public String DeviceCode { get; set; }

        public List<NameData> WaterList { get; set; } = new List<NameData>();
        public List<NameData> ElectList { get; set; } = new List<NameData>();


    }

    public class SensorTypeM
    {
        public String Name { get; set; }
        public int DecimalPoint { get; set; }
        public String Unit { get; set; }
    }

    public class WaterElecStatic
    {
     
        public String DeviceCode { get; set; }
        public Double? WaterUsed { get; set; } = 0;
        public Double? ElecUsed { get; set; } = 0;

        /// <summary>
        /// DSDH is marked NotMapped and starts at 0, while the two usage values are the mapped
        /// ones.
        /// </summary>
        [NotMapped]
        public Double? DSDH { get; set; } = 0;


   

    }

    public class WaterElectM
    {
        public String DeviceCode { get; set; }
        public String DeviceName { get; set; }
        public String ShortName { get; set; }
        public String Producer { get; set; }
        public Double? Water { get; set; }
        public Double? Elect { get; set; }
        /// <summary>
        /// Energy is a Decimal, unlike the Double water and electricity values, so combining it
        /// with them needs an explicit conversion.
        /// </summary>
        public Decimal? Energy { get; set; }
    }

    public class WaterElectUsedInfo
    {
        public String DeviceCode { get; set; }
        public String Producer { get; set; }
        public String DeviceName { get; set; }
        public String DeviceShortName { get; set; }
        /// <summary>
        /// Info has no initialiser, so it stays null until assigned, unlike the two lists below,
        /// which start empty.
        /// </summary>
        public Dictionary<String, String> Info { get; set; }

        public Double? WaterUsed { get; set; }
        public Double? ElectUsed { get; set; }
        public Double? DSDH { get; set; }

        public List<NameData> WaterList { get; set; } = new List<NameData>();
        public List<NameData> ElectList { get; set; } = new List<NameData>();

        public int WaterDecimal { get; set; }
        public int ElectDecimal { get; set; }

    }

    public class WaterElectUsedM
    {
        /// <summary>
        /// The Column attributes give each property a column name different from its property name.
        /// Water and Elect have no such attribute, so they map by their own names.
        /// </summary>
        [Column("日期")]
        public String Date { get; set; }
        [Column("编码")]
        public String DeviceCode { get; set; }
        [Column("设备名称")]
        public String DeviceName { get; set; }
        [Column("设备简称")]
        public String ShortName { get; set; }
        [Column("厂家")]
        public String Producer { get; set; }
        [Column("统计时间")]
        public String StatisticDate { get; set; }
        public Double? Water { get; set; }
        public Double? Elect { get; set; }
    }
}
