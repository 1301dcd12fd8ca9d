namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// One aggregated row for an indicator over a thinning period. Every statistic is nullable so
    /// an empty period can leave it unset, while 是否异常 is a plain int and reads 0 when not filled.
    /// Only 1 and 0 are described for it, with 1 marking an outlier.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// 指标分组名称
        /// </summary>
        public string 指标名称 { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string 设备编码 { get; set; }
        /// <summary>
        /// 抽稀周期
        /// </summary>
        public string 抽稀周期 { get; set; }
        /// <summary>
        /// 抽稀时间
        /// </summary>
        public string 抽稀时间 { get; set; }
        /// <summary>
        /// 指标最大值
        /// </summary>
        public double? 最大值 { get; set; }
        /// <summary>
        /// 指标均值
        /// </summary>
        public double? 平均值 { get; set; }
        /// <summary>
        /// 指标首值
        /// </summary>
        public double? 首值 { get; set; }
        /// <summary>
        /// 指标末值
        /// </summary>
        public double? 尾值 { get; set; }
        /// <summary>
        /// 指标最小值
        /// </summary>
        public double? 最小值 { get; set; }
        /// <summary>
        /// 指标标准差
        /// </summary>
        public double? 标准差值 { get; set; }
        /// <summary>
        /// 指标和值
        /// </summary>
        public double? 和值 { get; set; }
        /// <summary>
        /// 指标末差值
        /// </summary>
        public double? 尾差值 { get; set; }
        /// <summary>
        /// 指标首差值
        /// </summary>
        public double? 首差值 { get; set; }
        /// <summary>
        /// 指标异常值
        /// </summary>
        public double? 离群值 { get; set; }
        /// <summary>
        /// 异常状态 1表示离群值 0表示正常数据
        /// </summary>
        public int 是否异常 { get; set; }
    }
}
