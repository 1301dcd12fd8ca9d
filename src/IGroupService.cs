using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Service for groups and the users and devices linked to them. Group ids are passed as strings
    /// holding one or more ids.
    /// </summary>
    public interface IGroupService : IScopedAutoDIable
    {
        /// <summary>
        /// 分页获取分组
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        Task<PagedList<GroupInfo>> GetGroupsInfo(string groupIDs, string queryInfo, int pageIndex, int pageSize);

        /// <summary>
        /// 删除分组
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        Task<bool> DeleteGroup(int groupId);

        /// <summary>
        /// 获取分组详情
        /// </summary>
        /// <param name="groupsID"></param>
        /// <returns></returns>
        Task<List<GroupInfo>> GetDeviceByGroup(string groupsID, bool getInfo);
        /// <summary>
        /// Returns the users in the given groups.
        /// </summary>
        Task<List<GroupInfo>> GetUsersByGroup(string groupIds);

        /// <summary>
        /// 获取用户详情
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<List<DeviceModel>> GetDevicesByUser(int userId,string deviceTypes);


        /// <summary>
        /// 设置用户分组相关分组
        /// </summary>
        Task GroupRelateUsers(UserGroup userList);

        /// <summary>
        /// Relates a set of devices to a group.
        /// </summary>
        Task GroupRelateDevices(DeviceGroup groupList);


    }
}
