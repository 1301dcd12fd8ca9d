using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 地图及设备数据
    /// </summary>
    public interface IFenmeViaService : IScopedAutoDIable
    {
        /// <summary>
        /// 地图气泡接口
        /// </summary>
        /// <param name="theme">主题</param>
        /// <param name="user">用户</param>
        /// <returns></returns>
        Task<List<DeviceTypeInfo>> GetMapTipInfo(string theme, string user);
        /// <summary>
        /// 设备的采集数据查询
        /// </summary>
        /// <returns></returns>
        Task<ResultDevice> DeviceRealInfoNew(Q_DeviceRealInfo query);
        /// <summary>
        /// 水厂源水和供水量曲线
        /// </summary>
        /// <returns></returns>
        Task<List<PagedList<EquipmentData>>> GetRunLogHistorys(List<Q_DeviceReport> querys);
    }
}
