using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 点位方案条目接口
    /// </summary>
    public interface IPointAddressEntryService
    {
        /// <summary>
        /// 点位方案条目查询服务
        /// 根据传入的方案ID、设备类型ID和方案状态查询数据集
        /// </summary>
        /// <param name="versionId">方案ID</param>
        /// <param name="id"> ID</param>
        /// <param name="deviceType">设备类型名称，多个以英文逗号分割</param>
        /// <returns></returns>
        Task<IEnumerable<PointAddressEntryModel>> GetPointAddressEntryModelAsync(int versionId,int id,string deviceType);

        /// <summary>
        /// 点位方案查询服务
        /// </summary>
        /// <param name="code">设备编号</param>
        /// <param name="id"> ID</param>
        /// <returns></returns>
        Task<IEnumerable<PointAddressModel>> GetPointAddressModelAsync(string  code,int id);
    }
}
