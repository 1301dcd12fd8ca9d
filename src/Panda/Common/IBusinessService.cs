using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Common
{
    /// <summary>
    /// Business configuration: device-type configs, system settings, the dictionary, the
    /// devices a user may see and the addresses of the other servers. connectionString names
    /// another database; null or "" means the workflow database.
    /// </summary>
    public interface IBusinessService
    {
        /// <summary>
        /// Every row of 配置_物联设备类型配置表.
        /// </summary>
        Task<List<IotDeviceTypeConfig>> GetDeviceTypeConfigList(string connectionString = null);

        /// <summary>
        /// The config of one device type, or null when there is none.
        /// </summary>
        Task<IotDeviceTypeConfig> GetSelfDeviceTypeConfig(string deviceType, string connectionString = null);

        /// <summary>
        /// The configs of a comma list of device types; empty, never null, when none is known.
        /// </summary>
        Task<List<IotDeviceTypeConfig>> GetSelfDeviceTypeConfigByDeviceTypes(string deviceTypes, string connectionString = null);

        /// <summary>
        /// The value of an enabled 配置_系统信息表 item, or "".
        /// </summary>
        Task<string> GetSysConfigurateValue(string name, string connectionString = null);

        /// <summary>
        /// SQL of one column 设备编码: the devices the user may see; "" when the user sees all.
        /// </summary>
        Task<string> GetPermissionSql(int userId, string connectionString = null, int? mode = null);

        /// <summary>
        /// Base address of the IoT platform, or of its service name.
        /// </summary>
        Task<string> GetIotPlatformUrl(string name = null);

        /// <summary>
        /// Base address of a service behind the gateway, or of the gateway itself.
        /// </summary>
        Task<string> GetOcelotDownUrl(string name = null);

        /// <summary>
        /// The children of the dictionary node nodeName, or only the one named childName.
        /// </summary>
        Task<IEnumerable<AccountModel>> GetDictionaryInfoAll(string nodeName, string childName = null);

        /// <summary>
        /// The codes of the devices of the given types (comma list) that the user may see.
        /// </summary>
        Task<IEnumerable<string>> GetPermissionCodes(int userId, string deviceType);

        /// <summary>
        /// The configs of the given types (comma list) that have no parent type.
        /// </summary>
        Task<List<IotDeviceTypeConfig>> GetTopLevelDeviceConfigs(string deviceTypes);

        /// <summary>
        /// The configs of the given types (comma list) and of the types whose parent they are.
        /// </summary>
        Task<List<IotDeviceTypeConfig>> GetParentAndSelfDeviceTypeConfig(string deviceType, string connectionString = null);
    }
}
