namespace Panda.Monitor
{
    /// <summary>
    /// 采集项的最新值
    /// </summary>
    public class SensorValueModel
    {
        /// <summary>
        /// 采集项名称
        /// </summary>
        public string sensorName { get; set; }
        /// <summary>
        /// 最新值
        /// </summary>
        public double? sensorValue { get; set; }
    }
}
