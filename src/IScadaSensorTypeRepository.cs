/*
 * Read-only contract for ScadaSensorType records: decimal settings for an array of sensor names,
 * and a list looked up by a nullable id.
 */
using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// It extends only IScopedAutoDIable, not IBaseRepository.
    /// </summary>
    public interface IScadaSensorTypeRepository:IScopedAutoDIable
    {
        /// <summary>
        /// 查询传感器类别对应驱动精度
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<ScadaSensorType>> QuerySensorDecimalAsync(string[] sensorNames);

        /// <summary>
        /// 获取传感器名称下拉列表
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<ScadaSensorType>> QuerySensorTypeListAsync(int? id);
    }
}
