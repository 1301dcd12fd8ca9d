using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Service for SCADA address entries. It takes int ids and a device type.
    /// </summary>
    public interface IPointAddressEntryService: IScopedAutoDIable
    {
        /// <summary>
        /// 获取组态图中地址条目
        /// </summary>
        /// <param name="versionId"></param>
        /// <param name="id"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        Task<IEnumerable<PointAddressEntryModel>> GetPointAddressEntryModelAsync(int versionId,int id, string deviceType);


        /// <summary>
        /// 通过地址条目获取对应的参数字段设定点
        /// </summary>
        /// <param name="code"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<IEnumerable<PointAddressModel>> GetPointAddressModelAsync(string code, int id);
    }
}
