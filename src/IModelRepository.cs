using Microsoft.AspNetCore.Http;
using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Repository for 3D models. It saves both the model file at a path and its database row.
    /// </summary>
    public interface IModelRepository : IBaseRepository<Model>, IScopedAutoDIable
    {
        /// <summary>
        /// 查询模型列表
        /// </summary>
        /// <param name="dimension">模型维度, null代表全部</param>
        /// <param name="type">模型类别, null代表所有类别</param>
        /// <param name="name">模型名称, null代表不进行筛选, 或模糊查询</param>
        /// <returns></returns>
        Task<List<ModelQueryDTO>> QueryModelList(string dimension, string type, string name);

        /// <summary>
        /// 查询子模型列表
        /// </summary>
        /// <returns></returns>
        Task<List<ModelQueryDTO>> QueryChildModelList();

        /// <summary>
        /// 通过名称查询模型
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        Task<Model> QueryModelByName(string name, string type, string dimension);

        /// <summary>
        /// 通过ids批量查询模型
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        Task<IEnumerable<ExportModel>> QueryModelByIds(string ids);

        /// <summary>
        /// 查询几种模型类型
        /// </summary>
        /// <returns></returns>
        IEnumerable<ModelType> QueryModelTypeList();


        /// <summary>
        /// 保存模型文件与数据库数据
        /// </summary>
        /// <param name="modelUpload"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        Task AddModel(ModelUpload modelUpload,string path);

        /// <summary>
        /// Overload that saves only the model row, with no file upload or path.
        /// </summary>
        Task AddModel(Model model);

        /// <summary>
        /// 更新模型
        /// </summary>
        /// <param name="modelUpload"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        Task UpdateModel(Model model,ModelUpload modelUpload, string path);

        /// <summary>
        /// 删除模型
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        Task DeleteModel(string ids);

        /// <summary>
        /// 通过Path来查询字节
        /// </summary>
        /// <param name="storePath"></param>
        /// <returns></returns>
        Task<byte[]> QueryModelImageByPath(string storePath);

        
    }
}
