using Microsoft.AspNetCore.Http;
using Panda.Common;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Service for models and model types, covering uploads, zip import and export, and image
    /// bytes.
    /// </summary>
    public interface IModelService : IScopedAutoDIable
    {

        /// <summary>
        /// 分页查询模型类型
        /// </summary>
        /// <returns></returns>
        Task<PagedList<ModelTypeDTO>> GetModelTypeList(string name,int  pageIndex,int pageSize);

        /// <summary>
        /// 通过名称获取
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Task<ModelType> GetModelTypeByName(string name);

        /// <summary>
        /// 新增模型类型
        /// </summary>
        /// <returns></returns>
        Task AddModelType(string  name, string creator);

        /// <summary>
        /// 修改模型类型
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="editor"></param>
        /// <returns></returns>
        Task UpdateModelType(int id, string name,string editor);


        /// <summary>
        /// 删除模型类型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task DeleteModelType(int id);


        /// <summary>
        /// 获取模型列表
        /// </summary>
        /// <returns></returns>
        Task<List<ModelListDTO>> GetModelList(string dimension,string type,string name);

        /// <summary>
        /// 保存模型
        /// </summary>
        /// <param name="modelUpload"></param>
        /// <returns></returns>
        Task SaveModel(ModelUpload modelUpload);
        
        /// <summary>
        /// 批量保存模型
        /// </summary>
        /// <returns></returns>
        Task BatchSaveModel(string type, string dimension, List<IFormFile> files);

        /// <summary>
        /// 删除模型
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        Task DeleteModel(string ids);

        /// <summary>
        /// 导出模型
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        Task<Stream> Export(string ids);

        /// <summary>
        /// 导入模型
        /// </summary>
        /// <param name="zipFile"></param>
        /// <returns></returns>
        Task Import(IFormFile zipFile);

        /// <summary>
        /// 通过名称获取模型图片字节
        /// </summary>
        /// <param name="dimension">维度</param>
        /// <param name="fileName">图片名称</param>
        /// <returns></returns>
        Task<byte[]> GetModelAsBytes(string dimension, string type, string fileName);

        /// <summary>
        /// 通过Id获取模型图片字节
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<(string fileName,byte[] bts)> GetModelAsId(int id);
    }
}
