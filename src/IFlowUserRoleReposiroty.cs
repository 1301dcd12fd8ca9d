/*
 * Repository contract for Flow_User_Role rows, adding GroupRelateUsers, which takes one UserGroup.
 */
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public interface IFlowUserRoleReposiroty : IBaseRepository<Flow_User_Role>, IScopedAutoDIable
    {
        Task GroupRelateUsers(UserGroup userGroup);
    }
}
