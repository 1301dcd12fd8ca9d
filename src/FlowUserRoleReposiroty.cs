using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 用户角色仓储（FLOW_USER_ROLE）
    /// </summary>
    public class FlowUserRoleReposiroty : BaseRepository<Flow_User_Role>, IFlowUserRoleReposiroty, IScopedAutoDIable
    {
        private readonly IDapperService _dapperService;

        public FlowUserRoleReposiroty(ISqlSugarClient db, IDapperService dapperService) : base(db)
        {
            _dapperService = dapperService;
        }

        /// <summary>
        /// Makes the users of UserIds (comma separated) the members of the group: the group's other
        /// members leave it, memberships in other groups stay.
        /// </summary>
        public async Task GroupRelateUsers(UserGroup userGroup)
        {
            var sql = "delete from FLOW_USER_ROLE where 机构ID = @group;";
            var parameters = new Dictionary<string, object> { ["group"] = userGroup.GroupID };
            var index = 0;
            foreach (var userId in DBTool.ToStringArray(userGroup.UserIds).Where(x => !string.IsNullOrWhiteSpace(x)).Select(int.Parse).Distinct())
            {
                var name = "user" + index++;
                parameters[name] = userId;
                sql += $" insert into FLOW_USER_ROLE (用户ID,机构ID) values (@{name},@group);";
            }
            await _dapperService.ExecuteTransactionAsync(sql, parameters);
        }
    }
}
