using Panda.Common;
using Panda.Monitor.ApplicationCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 水源
    /// </summary>
    public interface ISourceWaterService : IScopedAutoDIable
    {
        /// <summary>
        /// 水源调度统计查询
        /// </summary>
        /// <param name="deviceType">水源类型</param>
        /// <param name="status">运行状态</param>
        /// <param name="field">要素 1表字段名称 单要素统计 多要素统计 差值</param>
        /// <param name="field1">要素 2合数据库字段</param>
        /// <param name="field2">多要素统计字段</param>
        /// <param name="deviceCode">设备编号</param>
        /// <param name="deviceNum">设备数量</param>
        /// <param name="dateFrom">开始时间</param>
        /// <param name="dateTo">结束时间</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="userID">用户id</param>
        /// <param name="userAccess">是否有权限 所有用户</param>
        /// <returns></returns>
        Task<PagedList<DeviceRegulationSchemeSum>> GetDeviceRegulationSchemeReport(string deviceType, string status, string field, string field1, string field2, string deviceCode, int deviceNum, string dateFrom, string dateTo, int pageIndex, int pageSize, int userID, bool userAccess);
        /// <summary>
        /// 调度方案列表
        /// </summary>
        /// <param name="deviceType">水源类型</param>
        /// <param name="status">运行状态</param>
        /// <param name="field">要素</param>
        /// <param name="targetNames">字段名称</param>
        /// <param name="deviceCode">设备编号</param>
        /// <param name="dateFrom">开始时间</param>
        /// <param name="dateTo">结束时间</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="userID">用户id</param>
        /// <param name="userAccess">是否有权限 所有用户</param>
        /// <returns></returns>
        Task<PagedList<DeviceRuglationSchemeList>> GetDeviceRegulationSchemeList(string deviceType, string status, string field, string[] targetNames, string deviceCode,string dateFrom, string dateTo,string minFlow,string maxFlow, int pageIndex, int pageSize, int userID, bool userAccess);
        /// <summary>
        /// 获取水源设备信息
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        Task<SourceDeviceInfoModel> GetSourceDeviceInfo(string deviceCode);
        /// <summary>
        /// 获取流量实时监控
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<FlowRealTimeResult> GetFlowRealTimeResult(FlowRealTimeParam param);
        /// <summary>
        /// 设置流量实时监控参数
        /// </summary>
        /// <param name="param"></param>
        Task SaveFlowRealTimeData(SaveFlowRealTimeParam param);

        /// <summary>
        /// 取水许可证上传信息管理
        /// </summary>
        /// <param name="name">取水证名称</param>
        /// <param name="waterWorksCode">水厂code</param>
        /// <param name="waterSourceCode">水源code</param>
        /// <param name="year">年份</param>
        /// <returns></returns>
        Task<IEnumerable<SourcePermit>> GetPermit(string name,string waterWorksCode,string waterSourceCode,int year);
    }
}
