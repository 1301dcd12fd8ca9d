using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// GetDeviceSensors takes deviceTypes as one comma-separated string, as its example shows, not
    /// a list. Add and update work on whole lists at once. Delete removes a single configuration by
    /// id.
    /// </summary>
    public interface IDeviceIndicatorConfigService : IScopedAutoDIable
    {
        /// <summary>
        /// 设备指标配置
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页数据数</param>
        /// <returns></returns>
        Task<PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigs(string deviceType, int pageIndex, int pageSize);

        /// <summary>
        /// 新增设备指标配置
        /// </summary>
        /// <param name="deviceIndicatorConfigs">指标配置对象</param>
        /// <returns></returns>
        Task AddRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs);

        /// <summary>
        /// 更新设备指标配置
        /// </summary>
        /// <param name="deviceIndicatorConfigs">指标配置对象</param> 
        Task UpdateRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs);

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task DeleteDeviceIndicatorConfig(int id);
        /// <summary>
        /// 查询设备指标
        /// </summary>
        /// <param name="keyWord">设备名称查询</param>
        /// <param name="deviceTypes"> "产销,排水,二次供水" </param>
        /// <returns></returns>
        Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes, string keyWord);
    }
}
