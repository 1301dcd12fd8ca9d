/*
 * Holds the query and result shapes for water-plant statistics and water-volume balance.
 * Q_WaterWorks carries the filter, and its defaults turn an empty request into a one-day query
 * ending now. WaterLoss nests WaterLossDetail, reservoir and WaterLossQuxian lists, which in turn
 * hold detailM or PT entries, so one object carries per-source figures, totals and time series
 * together. No type here computes anything; callers fill every value.
 */
using System;
using System.Collections.Generic;
using SqlSugar;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore
{
    #region 水厂


    public class Q_WaterWorks
    {

        /// <summary>
        /// The initializer gives the field a value, so an omitted field keeps this default and
        /// passes Required. Only an explicit null or empty string fails it.
        /// </summary>
        [Required]
        public string waterWorksType {get;set;} = "水厂";

        /// <summary>
        /// 取水设备编码
        /// </summary>
        public string code {get;set;} = "SC00000002";

        /// <summary>
        /// day/hour
        /// </summary>
        public string dateType {get;set;} = "day";

        /// <summary>
        /// 时间从
        /// </summary>
        public DateTime dateFrom {get;set;} = DateTime.Now.AddDays(-1);

        /// <summary>
        /// 时间到
        /// </summary>
        public DateTime dateTo {get;set;} = DateTime.Now;

        /// <summary>
        /// Both type fields have no default, so they stay null when the request leaves them out.
        /// </summary>
        public string waterIntakingType {get;set;}

        public string waterSupplyType {get;set;}
    }


    /// <summary>
    /// 水厂指标
    /// </summary>
    public class IndicatorM
    {
        //统计指标对应的设备类型
        public string deviceType { get; set; }

        //统计指标对应的传感器标签名称
        public string name { get; set; }

        //不同数据指标对应的标签编号
        public string sensors { get; set; }
    }


    public class SensorType
    {
        //传感器名称
        public string name { get; set; }

        //小数位数
        public int DecimalPoint { get; set; }

        //单位
        public string Unit { get; set; }
    }
    /// <summary>
    /// The statistics are nullable doubles, so a missing figure stays null instead of reading as 0.
    /// </summary>
    public class WaterWorksRetrun
    {
        public string 编码 { get; set; }
        public string 设备名称 { get; set; }
        public string 统计时间 { get; set; }
        public double? 总液位 { get; set; }
        public double? 总体积 { get; set; }
        public string 指标名称 { get; set; }
        public double? 统计值 { get; set; }
        public string Type { get; set; }
    }
    #endregion


    #region 水量
    /// <summary>
    /// Totals, year-on-year figures and the loss rate are set separately from the lists. Nothing
    /// here keeps them consistent with the list contents.
    /// </summary>
    public class WaterLoss
    {
        //取水量
        public List<WaterLossDetail> waterIntakingList { get; set; } = new List<WaterLossDetail>();
        //总取水量
        public double? totalWaterIntak { get; set; }
        //取水量同比增移
        public double? intakYOY { get; set; }

        //供水量
        public List<WaterLossDetail> waterSupplyList { get; set; } = new List<WaterLossDetail>();
        //总供水量
        public double? totalWaterSupply { get; set; }
        //供水量同比增移
        public double? supplyYOY { get; set; }

        //蓄水池液位
        public List<reservoir> reservoirList { get; set; } = new List<reservoir>();
        //蓄水池液变化量
        public double? reservoirChange { get; set; }

        //漏损量
        public double? totalLoss { get; set; }
        //漏损同比增移
        public double? lossYOY { get; set; }
        //漏损率
        public double? lossRate { get; set; }

        //取水趋势图
        public List<WaterLossQuxian> curveDatas { get; set; } = new List<WaterLossQuxian>();
    }
    /// <summary>
    /// Each entry pairs one time string with the detailM values for that time. Together the entries
    /// form the trend series.
    /// </summary>
    public class WaterLossQuxian
    {
        public string time { get; set; }
        public List<detailM> datas { get; set; } = new List<detailM>();
    }
    /// <summary>
    /// The level and retain figures sit beside the values series and are not derived from it here.
    /// </summary>
    public class reservoir
    {
        public string name { get; set; }
        public List<PT> values { get; set; } = new List<PT>();

        public double? level { get; set; }
        public double? retain { get; set; }
    }
    public class PT
    {
        public string pt { get; set; }
        public double? pv { get; set; }
    }
    /// <summary>
    /// Groups detailM rows under one source code. The list starts empty, so a source with no data
    /// serializes as an empty list rather than null.
    /// </summary>
    public class WaterLossDetail
    {
        public string code { get; set; }
        public string name { get; set; }
        public double? rate { get; set; }
        public List<detailM> details { get; set; } = new List<detailM>();
    }
    public class detailM
    {
        public string name { get; set; }
        public double? value { get; set; }
        public string unit { get; set; }
    }
    #endregion
}
