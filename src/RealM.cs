/*
 * Single device reading: device code, float sensor value and its time as text.
 */
namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 历史压力值
    /// </summary>
    public class RealM
    {
        public string Code { get; set; }

        public float SensorValue { get; set; }

        public string Time { get; set; }
    }
}
