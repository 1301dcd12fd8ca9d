using System;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Takes DateTime bounds, unlike the string dates used by the alarm statistic queries.
    /// </summary>
    public interface IBIService : IScopedAutoDIable
    {
        /// <summary>
        /// 夜间最小流量
        /// </summary>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        Task<MinDatas> GetNigitMinDatas(string deviceType, string sensorName, DateTime dateFrom, DateTime dateTo, int userID, bool userAccess);
    }
}
