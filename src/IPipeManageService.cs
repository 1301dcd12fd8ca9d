using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 管网模块
    /// </summary>
    public interface IPipeManageService : IScopedAutoDIable
    {
        /// <summary>
        /// 获取管网压力监测
        /// </summary>
        /// <returns></returns>
        Task<PagedList<RealPressure>> GetRealPressureInfo(Q_Pressure query);

        /// <summary>
        /// 获取实时压力监测-实时监测页面上方统计model
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Task<List<PressureStaticResult>> GetRealPressureStaticResult(RealPressureParam query);

        /// <summary>
        /// 获取管网压力动态清单
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        Task<PagedList<PressureStaticM>> GetPressureStaticList(Q_PressureStatic q);
    }
}
