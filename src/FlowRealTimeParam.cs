namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 流量实时数据查询
    /// </summary>
    public class FlowRealTimeParam
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 指标名称，默认液位
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string DateFrom { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string DateTo { get; set; }
    }
}
