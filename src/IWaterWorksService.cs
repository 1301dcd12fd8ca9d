using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 水厂
    /// </summary>
    public interface IWaterWorksService : IScopedAutoDIable
    {
        /// <summary>
        /// 漏损统计
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        Task<WaterLoss> GetWaterLossStatic( Q_WaterWorks q);
    }
}
