namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Sensor point definition. CODE and PointAddressEntryID identify the same point.
    /// HistoryTableName names the table that stores the history of this point.
    /// </summary>
    public class PointAddress1
    {
        /// <summary>
        /// 指标编码 RTU+znshuiw采集地址
        /// </summary>
        public string CODE { get; set; }
        /// <summary>
        /// 小数点
        /// </summary>
        public int DecimalPoint { get; set; }
        /// <summary>
        /// 指标编码 RTU+znshuiw采集地址
        /// </summary>
        public int PointAddressEntryID { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 指标名称 ai01(物联返回)
        /// </summary>
        public string SensorName { get; set; }

        /// <summary>
        /// 指标描述
        /// </summary>
        public string ValueDes { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 指标描述
        /// </summary>
        public string Name { get; set; }
        ///<summary>
        ///指标简称
        ///</summary>
        public string ShortName { get; set; }
        ///<summary>
        ///采集频率
        ///</summary>
        public decimal? CollectFrequency { get; set; }
        ///<summary>
        ///历史表名
        ///</summary>
        public string HistoryTableName { get; set; }
    }
}
