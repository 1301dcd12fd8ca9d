using Gridify;
using Panda.Common;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Several queries take userID, loginUserId and userAccess as separate arguments of the same
    /// types, so callers must not swap them. GetDeiceTypeStatistic takes the same filters as
    /// GetGroupDevicesInfo except state and paging. Keep the two aligned, or the per-type counts
    /// will not match the listed devices. ExportAccessDeviceList takes neither loginUserId nor
    /// userAccess, and it is not paged. ImportAccessDevice reads a raw Stream and returns its
    /// result as a string. Paged methods pass pageIndex and pageSize straight through to a
    /// PagedList.
    /// </summary>
    public interface IDeviceAccessService:IScopedAutoDIable
    {
        /// <summary>
        /// 组信息
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="userID"></param>
        /// <param name="loginUserId"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        Task<PagedList<DeviceAccessGroup>> GetGroupsInfo(string groupName, int userID, int loginUserId, bool userAccess, string deviceCode, int pageIndex, int pageSize);

        /// <summary>
        /// 获取分组下的用户列表
        /// </summary>
        /// <returns></returns>
        Task<PagedList<UserList>> GetGroupUsersInfo(int groupID, string deviceCode, int deptID, string query, int pageIndex, int pageSize);

        /// <summary>
        /// 查询设备分组对应的设备关系
        /// </summary>
        /// <returns></returns>
        Task<GroupDeviceInfoAll> GetGroupDevicesInfo(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, int pageIndex, int pageSize, string state, string queryField);

        /// <summary>
        /// 删除分组
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        Task<bool> DeleteGroup(int groupId, int userID);

        /// <summary>
        /// 设备设备关系
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<int> SaveAccessInfo(int userID, bool userAccess, DeviceAccessGroup data);

        /// <summary>
        /// 按指定账户获取账户分页下所有的设备信息
        /// </summary>
        /// <returns></returns>
        Task<PagedList<GroupDeviceInfo>> GetUserAllDevices(int userID, string deviceType, string query, int pageIndex, int pageSize);

        /// <summary>
        /// 获取设备的所有用户
        /// </summary>
        /// <returns></returns>
        Task<PagedList<UserList>> GetDeviceAllUsers(string deviceCode, string deptName, string query, int pageIndex, int pageSize);

        /// <summary>
        /// 设备分组分配情况统计
        /// </summary>
        /// <returns></returns>
        Task<List<DeviceGroupNum>> GetAccessStatistic(string groupKey, string groupType, string statisticType, string query);

        /// <summary>
        /// 分配设备分组各类型的设备数量
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <param name="loginUserId"></param>
        /// <param name="userAccess"></param>
        /// <param name="deviceType"></param>
        /// <param name="query"></param>
        /// <param name="queryField"></param>
        /// <returns></returns>
        Task<List<DeviceTypeNum>> GetDeiceTypeStatistic(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, string queryField);

        /// <summary>
        /// 导出设备分组的设备关系表
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <param name="deviceType"></param>
        /// <param name="query"></param>
        /// <param name="state"></param>
        /// <param name="queryField"></param>
        /// <returns></returns>
        Task<FileStreamInfo> ExportAccessDeviceList(int groupID, int userID, string deviceType, string query, string state, string queryField);

        /// <summary>
        /// 导入设备分组与设备关系excell
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        Task<string> ImportAccessDevice(int groupID, int userID, Stream file);
    }
}
