/*
 * Contract for Flow_Groups data: query with a Q_Group filter and delete a group by its integer id.
 */
using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{


    public interface  IFlowGroupRepository: IBaseRepository<Flow_Groups>, IScopedAutoDIable
    {
        /// <summary>
        /// 根据条件查询 权限组信息
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        Task<List<Flow_Groups>> GetListAsync(Q_Group @where);

        /// <summary>
        /// Reports its outcome as a bool.
        /// </summary>
        Task<bool> DeleteGroup(int groupId);
    }
}
