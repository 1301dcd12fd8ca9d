using Newtonsoft.Json;
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 站点
    /// </summary>
    public interface IStationService : IScopedAutoDIable
    {
        /// <summary>
        /// 示数查询
        /// </summary>
        /// <returns></returns>
        Task<ScadaStation> GetStationByCode(string deviceCode);
    }
}
