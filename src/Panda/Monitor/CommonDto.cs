/*
 * Two small pairs: a name with a string value, and a key with a nullable double.
 */
namespace Panda.Monitor
{
    public class ValueName
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class KeyValue
    {
        public string Key { get; set; }
        public double? Value { get; set; }
    }
}
