namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Indicator settings for a point on one device type. DecimalPoint gives the number of decimal
    /// places to show, and Format holds the unit.
    /// </summary>
    public class DeviceIndicatorType
    {
        /// <summary>
        /// 点位ID
        /// </summary>
        public int AddrSchemeId { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 指标ID
        /// </summary>
        public int PAID { get; set; }
        /// <summary>
        /// 类别ID
        /// </summary>
        public int TypeID { get; set; }
        /// <summary>
        /// 数据来源说明
        /// </summary>
        public string IndicatorName { get; set; }
        /// <summary>
        /// 小数点位
        /// </summary>
        public int DecimalPoint { get; set; }//小数点位
        /// <summary>
        /// 数据来源说明
        /// </summary>
        public string FVersion { get; set; }
        /// <summary>
        /// 指标名称，标识
        /// </summary>
        public string FName { get; set; }
        /// <summary>
        /// 基础模型中指标名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Format { get; set; }
    }
}
