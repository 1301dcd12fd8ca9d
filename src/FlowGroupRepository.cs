using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 权限组仓储（FLOW_GROUPS）
    /// </summary>
    public class FlowGroupRepository : BaseRepository<Flow_Groups>, IFlowGroupRepository, IScopedAutoDIable
    {
        private readonly IDapperService _dapperService;

        public FlowGroupRepository(ISqlSugarClient db, IDapperService dapperService) : base(db)
        {
            _dapperService = dapperService;
        }

        /// <summary>
        /// Nothing in this program calls it.
        /// </summary>
        public Task<List<Flow_Groups>> GetListAsync(Q_Group where)
        {
            throw new NotSupportedException("IFlowGroupRepository.GetListAsync(Q_Group): nothing in this program calls it");
        }

        /// <summary>
        /// Deletes the group with its user, device and device-type relations; false when there is
        /// no such group.
        /// </summary>
        public async Task<bool> DeleteGroup(int groupId)
        {
            var deleted = await _dapperService.ExecuteAsync("delete from FLOW_GROUPS where 机构ID = @groupId", new { groupId });
            if (deleted > 0)
            {
                await _dapperService.ExecuteTransactionAsync(@"delete from FLOW_USER_ROLE where 机构ID = @groupId;
                    delete from 配置_设备分组关系表 where 机构ID = @groupId;
                    delete from 配置_设备类型权限关系表 where 机构ID = @groupId;", new { groupId });
            }
            return deleted > 0;
        }
    }
}
