/*
 * Groups a device type string with an integer group ID and user ID.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class DeviceTypeAccess
    {
        public string DeviceType { get; set; }

        public int GroupID { get; set; }

        public int UserID { get; set; }
    }
}
