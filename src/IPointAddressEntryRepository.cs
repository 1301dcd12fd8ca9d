/*
 * Read-only contract returning point address entries for a version id and an id, both passed as
 * strings.
 */
using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Unlike the other repositories here, it does not extend IBaseRepository.
    /// </summary>
    public interface IPointAddressEntryRepository:IScopedAutoDIable
    {
        /// <summary>
        /// 查询组态画面下地址条目
        /// </summary>
        /// <param name="versionId"></param>
        /// <returns></returns>
        Task<IEnumerable<PointAddressEntryModel>> QueryPointAddressAsync(string versionId, string id);
    }
}
