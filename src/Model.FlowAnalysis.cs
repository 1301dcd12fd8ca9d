/*
 * Holds flow figures. FlowRealTimeResult keeps an average, current, sub and rate value plus a
 * result text for each of three measures: dynamic water, static water and total supply. It also
 * carries a list of per-date FlowData rows, and FlowCodeData adds a device code to such a row.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 实时流量、实时流量结果
    /// </summary>
    public class FlowRealTimeResult
    {
        //动态实时
        public double? Avg_DynamicWater   {get;set;}
        /// <summary>
        /// Nullable doubles let an unset figure stay null instead of reading as 0.
        /// </summary>
        public double? Curr_DynamicWater  {get;set;}
        public double? Sub_DynamicWater   {get;set;}
        public double? Rate_DynamicWater  {get;set;}
        public string  Result_DynamicWater{get;set;}

        //静态实时
        public double? Avg_StaticWater   {get;set;}
        public double? Curr_StaticWater  {get;set;}
        public double? Sub_StaticWater   {get;set;}
        public double? Rate_StaticWater  {get;set;}
        public string Result_StaticWater {get;set;}

        //供水总量
        public double? Avg_SubWater   {get;set;}
        public double? Curr_SubWater  { get; set; }
        public double? Sub_SubWater   { get; set; }
        public double? Rate_SubWater  { get; set; }
        public string  Result_SubWater{get;set;}




        /// <summary>
        /// Starts as an empty list, so rows can be added without a null check.
        /// </summary>
        public List<FlowData> datas {get;set;}=new List<FlowData>();
        
        

    }
    /// <summary>
    /// 流量
    /// </summary>
    public class FlowData
    {
        /// <summary>
        /// 数据上报日期，格式: 年-月-日
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// 动态水量
        /// </summary>
        public double? DynamicWater { get; set; }
        /// <summary>
        /// 静态水量
        /// </summary>
        public double? StaticWater { get; set; }
        /// <summary>
        /// 供水总量
        /// </summary>
        public double? SubWater { get; set; }
    }

    /// <summary>
    /// Carries the same per-date values as FlowData plus the code of the device they belong to.
    /// </summary>
    public class FlowCodeData:FlowData
    {
        /// <summary>
        /// 设备代码
        /// </summary>
        public string Code { get; set; }

    }
}
