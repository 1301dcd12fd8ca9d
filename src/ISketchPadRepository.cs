using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gridify;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 示意
    /// </summary>
    public interface ISketchPadRepository : IBaseRepository<SketchPad>
    {
        /// <summary>
        /// 查询示意图列表
        /// </summary>
        /// <param name="dimension">维度</param>
        /// <param name="name">示意图名称</param>
        /// <param name="queryInfo">查询信息 名称-厂点-code 或后台添加版本</param>
        /// <param name="isTemplate">是否是模板</param>
        /// <param name="siteCode">所属厂点code</param>
        /// <param name="siteInfo">厂点信息 厂点名-版本</param>
        /// <param name="typeID">所属类型id</param>
        /// <param name="version">历史版本</param>
        /// <returns></returns>
        IQueryable<SketchPadQueryModel> QuerySketchPadList(string dimension,string name,string queryInfo,bool? isTemplate, string siteCode, string siteInfo, int typeID, string version);

        /// <summary>
        /// 获取关联器件
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<SketchpadDetailListDTO>> GetPointDetails();
        /// <summary>
        /// 获取设备类型
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<DeviceTypeDTO>> GetDeviceType();

        /// <summary>
        /// 添加或者更新三维图
        /// </summary>
        /// <returns></returns>
        Task<string> AddOrUpdateSketchPad(SketchPadSaveDTO sketchPadDTO, string pngPath);

        /// <summary>
        /// 物理删除三维图
        /// </summary>
        /// <returns></returns>
        Task DeleteById(int id);

        /// <summary>
        /// 查询示意图导出模型
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<ExportSketchPadModel>> QueryExportModelByIds(string ids);

        /// <summary>
        /// 批量添加
        /// </summary>
        /// <returns></returns>
        Task BatchAddSketchPad(string[] jsonFiles, string siteCode);

        /// <summary>
        /// 标记模板
        /// </summary>
        /// <returns></returns>
        Task CaseTemplate(int id);

        /// <summary>
        /// 编辑示意图
        /// </summary>
        /// <returns></returns>
        Task Edit(int id,string name, string dimension, string threeName,string typeId,string panoramicModel);
        /// <summary>
        /// 获取图片
        /// </summary>
        /// <returns></returns>
        Task<SketchPadImage> QuerySketchImage(string thumbnailUrl);
        /// <summary>
        /// 获取json
        /// </summary>
        /// <returns></returns>
        Task<SketchPadJson> QuerySketchJson(string cinfigUrl);

        /// <summary>
        /// 更新热度
        /// </summary>
        /// <returns></returns>
        Task UpdateHeat(int id, int heat);
        /// <summary>
        /// 获取示意图管理数据
        /// </summary>
        /// <returns></returns>
        Task<List<SketchpadManageDataDto>> GetSketchpadManageDataByName(string name);
    }
}
