using Panda.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Device management service for ordinary, non-template devices. It is registered with scoped
    /// lifetime through IScopedAutoDIable, so each request gets its own instance.
    /// </summary>
    public interface IDeviceManageService : IScopedAutoDIable
    {
        /// <summary>
        /// 添加或修改基础设备
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<string> AddOrUpdatePandaDevice(DeviceParam model);

        /// <summary>
        /// 导出基本设备信息
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="info"></param>
        /// <param name="fieldGroup"></param>
        /// <param name="dateGroup"></param>
        /// <param name="timeFrom"></param>
        /// <param name="timeTo"></param>
        /// <param name="ids"></param>
        /// <param name="userID"></param>
        /// <param name="IsData"></param>
        /// <param name="userAccess"></param>
        /// <param name="exportAll"></param>
        /// <returns></returns>
        Task<FileStreamInfo> ExportDeviceInfos(string accountName, string info, string fieldGroup, string dateGroup, DateTime? timeFrom, DateTime? timeTo, string ids, int userID, bool IsData, bool userAccess, bool exportAll = false);
        /// <summary>
        /// 导入基本设备信息
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="file"></param>
        /// <param name="userID"></param>
        /// <param name="userName"></param>
        /// <param name="importGroup"></param>
        /// <param name="isCheck"></param>
        /// <returns></returns>
        Task<string> ImportDeviceInfos(string deviceType, string accountName, Stream file, string userID, string userName, string importGroup, bool isCheck);

        /// <summary>
        /// 获取基础设备列表(非模版设备)
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="sorts"></param>
        /// <param name="fields"></param>
        /// <param name="dataSource"></param>
        /// <param name="query"></param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        Task<PagedList<DeviceManageModel>> GetDeviceList(string device, int pageSize, int pageIndex, string sorts, string fields, string dataSource, string query, int userID, bool userAccess);
        /// <summary>
        /// 获取异常设备模版维护
        /// </summary>
        /// <param name="device"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        Task<List<AbnormalDevice>> CheckDeviceList(string device, string fields);
        /// <summary>
        /// 修正设备
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task FixDeviceInfo(List<AbnormalDevice> data);

        /// <summary>
        /// 获取基础设备详细信息
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="deviceType"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        Task<List<DeviceDetailInfo>> GetDeviceDetailInfo(string accountName, string deviceType, string deviceName);

        /// <summary>
        /// 获取基础设备通用统计信息
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="fields"></param>
        /// <param name="querys"></param>
        /// <returns></returns>
        Task<List<FieldValues>> GetDeviceFieldGroup(string accountName, string fields, string querys);
        /// <summary>
        /// Sets the account type. It takes no arguments and returns nothing, so callers only see
        /// whether it completes or throws.
        /// </summary>
        Task SetAccoutType();

        /// <summary>
        /// Returns the distinct values of the requested fields from the named table. Both names are
        /// passed as plain strings.
        /// </summary>
        Task<List<FieldValues>> GetAccountFieldValues(string tableName, string fields);

        /// <summary>
        /// Returns the rolling station display data. The search object carries the IoT station
        /// filter.
        /// </summary>
        Task<List<SensorsDataModel>> GetSensorsDataForStation(IotSensorsStationSearch search);

        /// <summary>
        /// 是否为influxdbapi
        /// </summary>
        /// <returns></returns>
        Task<bool> IsInfluxdbApiStr();
        /// <summary>
        /// Returns cleaned sensor readings for the station display. The cleaned-data search object
        /// keeps it apart from the raw reading path above.
        /// </summary>
        Task<List<SensorsCleanDataModel>> GetSensorsCleanDataForStation(SensorsStationCleanSearch search);

        /// <summary>
        /// Returns paged cleaned history for devices. The same signature appears on IDeviceService,
        /// so changes to the search type affect both contracts.
        /// </summary>
        Task<PagedList<DeviceMonitorData>> GetDevicesCleanHisotryDatas(DeviceMonitorSerach search);
    }
}
