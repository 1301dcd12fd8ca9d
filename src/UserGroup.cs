/*
 * Pairs a group ID with user IDs or device codes held as single strings.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class UserGroup
    {
        public int GroupID { get; set; }
        public string UserIds { get; set; }
    }
    public class DeviceGroup
    {
        public int GroupID { get; set; }
        public string Codes { get; set; }
    }
}
