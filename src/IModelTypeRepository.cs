using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Repository for model types. Name lookups allow duplicate names to be checked before adding
    /// or renaming a type.
    /// </summary>
    public interface IModelTypeRepository : IBaseRepository<ModelType>, IScopedAutoDIable
    {
        /// <summary>
        /// 通过名称查询模型类型
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Task<ModelType> QueryModelTypeByName(string name);

        /// <summary>
        /// 查询模型类别是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool ModelTypeExistsByName(string name);

        /// <summary>
        /// 保存模型类型
        /// </summary>
        /// <param name="name"></param>
        /// <param name="creator"></param>
        /// <returns></returns>
        Task AddModelType(string name, string creator);

        /// <summary>
        /// 修改模型类型
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="editor"></param>
        /// <returns></returns>
        Task UpdateModelType(int id,string name, string editor);

        /// <summary>
        /// 删除模型类型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task DeleteModelType(int id);
    }
}
