/*
 * Declares data access for ScadaStation records: the shared base repository plus fetching one
 * station by code.
 */
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public interface IStationRepository : IBaseRepository<ScadaStation>
    {
        /// <summary>
        /// 示数查询
        /// </summary>
        /// <returns></returns>
        Task<ScadaStation> GetStationByCode(string code);
    }
}
