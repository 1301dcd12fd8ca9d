/*
 * Contract for IoT calls: IotInternalcall returns a Status and takes optional extra string pairs,
 * while IotInternalCallInfluxdb returns a plain string.
 */
using Panda.Common;
using Panda.Common.JSONResult;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public interface IIotService : IScopedAutoDIable
    {
        /// <summary>
        /// 发送三次Iot请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        Task<Status> IotInternalcall(string url, string content, Dictionary<string, string> cus = null);

        /// <summary>
        /// Unlike IotInternalcall, it takes no extra dictionary argument.
        /// </summary>
        Task<string> IotInternalCallInfluxdb( string url, string content);
    }
}
