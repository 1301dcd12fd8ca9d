/*
 * Holds one group's name, key value and integer count.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class DeviceGroupNum
    {
        public string Name { get; set; }
        public string KeyValue { get; set; }
        public int Num { get; set; }
    }
}
