namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 夜间最小流量分析
    /// </summary>
    public class MinDatas
    {
        /// <summary>
        /// 最小值
        /// </summary>
        public double? minValue { get; set; }
        /// <summary>
        /// 最小值环比
        /// </summary>
        public double? minRate { get; set; }
        /// <summary>
        /// 最小值与均值之比
        /// </summary>
        public double kl { get; set; }
        /// <summary>
        /// 最小值与均值之比的环比
        /// </summary>
        public double? klRate { get; set; }
    }

    /// <summary>
    /// Statistic value of one type ('Min'/'Avg') for one period (num 0 = the chosen period, 1 = the
    /// one before).
    /// </summary>
    public class StaticModel
    {
        public int num { get; set; }

        public string type { get; set; }

        public double? value { get; set; }
    }
}
