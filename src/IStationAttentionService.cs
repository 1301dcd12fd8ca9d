using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 站点关注
    /// </summary>
    public interface IStationAttentionService : IScopedAutoDIable
    {
        /// <summary>
        /// 关注
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<bool> AddAttention(int userId, string deviceCode);
        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<bool> CancelAttention(int userId, string deviceCode);
    }
}
