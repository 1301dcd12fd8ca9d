/*
 * Contract for one async call that preloads common caches once the configuration center connects.
 */
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public interface ICacheService : IScopedAutoDIable
    {
        /// <summary>
        /// 配置中心链接成功加载常用缓存
        /// </summary>
        /// <returns></returns>
        Task CommonCache();
    }
}
