using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备监控点配置服务
    /// </summary>
    public interface IDeviceMonitorConfigService:IScopedAutoDIable
    {
        /// <summary>
        /// 根据设备类型获取监控点配置
        /// </summary>
        /// <param name="deviceTypeArray"></param>
        /// <returns></returns>
        Task<IEnumerable<DeviceMonitorConfig>> GetConfigsByDeviceTypeListAsync(string[] deviceTypeArray,string theme, string user,bool showAll);


        /// <summary>
        /// 添加或修改监控设定值
        /// </summary>
        /// <param name="deviceMonitorConfig"></param>
        Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig);
        /// <summary>
        /// 删除监控设定值
        /// </summary>
        /// <param name="deviceType"></param>
        ///  <param name="type"></param>
        /// <param name="condition"></param>
        Task DeleteMonitorConf(string deviceType, string type, string condition);

        /// <summary>
        ///  根据theme和设备类型查询定义列表
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        Task<IEnumerable<string>> GetThemeConfigList(string deviceType);
        /// <summary>
        /// 多设备 设备类型下的要素信息
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="addrSchemeId"></param>
        /// <param name="ifFilter"></param>
        /// <returns></returns>
        Task<IEnumerable<Quota>> GetQuotaListByAccountNameAsync(string accountName, string addrSchemeId, bool ifFilter);


        /// <summary>
        /// 获取基建绩效配置表
        /// </summary>
        /// <returns></returns>
        Task<List<BussinessConf>> GetBussinessConf(string product);

        /// <summary>
        /// Saves the list of business configuration rows and returns an int, which is presumably
        /// the number of rows written.
        /// </summary>
        Task<int> SaveBussinessConfList(List<BussinessConf> data);
    }
}
