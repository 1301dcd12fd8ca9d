namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 按业务类型统计的检测合格数
    /// </summary>
    public class SampleResultCount
    {
        /// <summary>
        /// 业务类型
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public int TotalCount { get; set; }
        /// <summary>
        /// 合格数
        /// </summary>
        public int GoodCount { get; set; }
    }
}
