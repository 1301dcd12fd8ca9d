using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 供水单耗
    /// </summary>
    public interface IWaterElecUsedService : IScopedAutoDIable
    {
        /// <summary>
        /// 供水单耗统计
        /// </summary>
        /// <param name="deviceType">所属类型</param>
        /// <param name="dateType">时间类型</param>
        /// <param name="dateFrom">开始时间</param>
        /// <param name="dateTo">结束时间</param>
        /// <param name="userID">用戶ID</param>
        /// <param name="userAccess">权限</param>
        /// <param name="querys">设备code</param>
        /// <param name="names">查询字段</param>
        /// <returns></returns>
        Task<DeviceDataSum> GetWaterElectUsedSum(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys,string names);
        /// <summary>
        /// 供水单耗趋势
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="energyType">范围</param>
        /// <param name="dateType">时间类型</param>
        /// <param name="dateFrom">开始时间</param>
        /// <param name="dateTo">结束时间</param>
        /// <param name="userID">用戶ID</param>
        /// <param name="userAccess">权限</param>
        /// <param name="querys">设备code</param>
        /// <param name="names">查询字段</param>
        /// <returns></returns>
        Task<List<EnergySection>> GetDeviceEnergyType(string deviceType, float[] energyType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names);
        /// <summary>
        /// 单耗排行
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="dateType">时间类型</param>
        /// <param name="dateFrom">开始时间</param>
        /// <param name="dateTo">结束时间</param>
        /// <param name="userID">用戶ID</param>
        /// <param name="userAccess">权限</param>
        /// <param name="deviceCode">设备code</param>
        /// <param name="queryInfo">查询范围</param>
        /// <param name="sortInfo">排序</param>
        /// <param name="fields">排序字段</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="names">查询字段</param>
        /// <returns></returns>
        Task<PagedList<WaterElectUsedInfo>> GetWaterElectRankReport(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string sortInfo, string fields, int pageIndex, int pageSize , string names);
        /// <summary>
        /// 单耗列表
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="dateType">时间类型</param>
        /// <param name="dateFrom">开始时间</param>
        /// <param name="dateTo">结束时间</param>
        /// <param name="userID">用戶ID</param>
        /// <param name="userAccess">权限</param>
        /// <param name="deviceCode">设备code</param>
        /// <param name="queryInfo">查询范围</param>
        /// <param name="names">查询字段</param>
        /// <returns></returns>
        Task<List<WaterElectUsedInfo>> WaterElectUsedInfos(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo,string names= "出水累计流量,累计电量");
        /// <summary>
        /// 加药
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<RunSituation>> GetRunSituationInfo(RunSituationParam param);
        /// <summary>
        /// 加药统计
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<RunSituationStaticResult>> GetRunSituationStaticResult(RunSituationStaticParam param);
    }
}
