using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;
namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Dates are passed as strings, so their format is left to the implementation.
    /// GetAlarmRealTimeV3 repeats GetAlarmRealTime's filters and adds focus, marks, name, feedback,
    /// paging and sort arguments.
    /// </summary>
    public interface IAlarmRepository : IBaseRepository<AlarmSchemeConfig>
    {
        /// <summary>
        /// 获取告警方案
        /// </summary>
        /// <param name="deviceTypeList"></param>
        /// <param name="alarmType"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        Task<IEnumerable<AlarmSchemeConfig>> GetAlarmSchemeConfigListAsync(List<string> deviceTypeList, string alarmType, string name);

        /// <summary>
        /// 即席查询告警信息
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="level"></param>
        /// <param name="type"></param>
        /// <param name="userID"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="code"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        Task<List<AlarmRecord>> GetAlarmRealTime(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess);

        /// <summary>
        /// 即席查询告警信息(分页)
        /// </summary>
        /// <returns></returns>
        Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess, bool isFocus, int pageIndex, int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack);
    }
}
