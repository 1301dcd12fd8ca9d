using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Service for inspection patrol schemes, their jobs and their records.
    /// </summary>
    public interface IPatrolService : IScopedAutoDIable
    {
        /// <summary>
        /// 添加巡查方案
        /// </summary>
        /// <param name="edit"></param>
        /// <returns></returns>
        Task AddInspectionScheme(SchemeAdd edit);

        /// <summary>
        /// 更新巡查方案
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task EditInspectionScheme(SchemeInfo info);

        /// <summary>
        /// 获取单个方案下的设备
        /// </summary>
        /// <param name="schemeId"></param>
        /// <returns></returns>
        Task<PatrolDevices> GetSchemeDevices(int schemeId);

        /// <summary>
        /// 根据名称获取方案列表
        /// </summary>
        /// <param name="schemeName"></param>
        /// <returns></returns>
        Task<List<SchemeListResult>> GetInspectionSchemeList(string schemeName);

        /// <summary>
        /// 删除一个巡查方案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task DelInspectionScheme(int id);

        /// <summary>
        /// 查看巡查方案详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<SchemeInfo> GetInspectionSchemeInfo(int id);

        /// <summary>
        /// 设置巡查方案状态
        /// </summary>
        /// <returns></returns>
        Task SettingInspectionSchemeState(int id);

        /// <summary>
        /// 手动执行Job
        /// </summary>
        /// <param name="schemeId"></param>
        /// <returns></returns>
        Task ExcutePatrolJob(int schemeId, bool isAuto = true);

        /// <summary>
        /// 获取巡查job日志
        /// </summary>
        /// <param name="schemeIds"></param>
        /// <returns></returns>
        Task<IEnumerable<PatrolJobLog>> GetPatrolJobLogs(string schemeIds);

        /// <summary>
        /// 获取巡查记录列表
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        Task<PagedList<PatrolRecord>> GetPartrolRecordList(Q_PatrolRecord q);

        /// <summary>
        /// 导出巡查记录
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        Task<FileStreamInfo> ExportPartrolRecordList(Q_PatrolRecord q);

        /// <summary>
        /// 巡查记录详情
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        Task<List<PatrolDetail>> GetPatrolRecordDetail(Q_PatrolDetail q);
    }
}
