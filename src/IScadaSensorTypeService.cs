using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 传感器类型接口服务类
    /// </summary>
    public interface IScadaSensorTypeService
    {
        /// <summary>
        /// 传感器类型服务方法
        /// </summary>
        /// <param name="id">传感器类型ID</param>
        /// <returns></returns>
        Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id);
    }
}
