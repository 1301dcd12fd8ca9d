/*
 * Pairs a sensor ID with its sensor name and a code.
 */
namespace Panda.Monitor
{
    public class AlarmTempM
    {
        public int sensorID { get; set; }
        public string SensorName { get; set; }
        public string Code { get; set; }
    }
}
