using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 台站接口服务类
    /// </summary>
    public interface IStationService
    {
        /// <summary>
        /// 通过code查询台站信息
        /// </summary>
        /// <param name="deviceCode">站点编码</param>
        /// <returns></returns>
        Task<ScadaStation> GetStationByCode(string deviceCode);
    }
}
