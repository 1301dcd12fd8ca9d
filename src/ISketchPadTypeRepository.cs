using System.Linq;
using System.Threading.Tasks;
using Gridify;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 示意图类型
    /// </summary>
    public interface ISketchPadTypeRepository : IBaseRepository<SketchPadType>
    {

        /// <summary>
        /// 查询编辑列表
        /// </summary>
        /// <returns></returns>
        IQueryable<SketchPadType> QuerySketchPadTypeList();


        /// <summary>
        /// 添加或编辑类型
        /// </summary>
        /// <param name="sketchPadType"></param>
        /// <returns></returns>
        Task AddOrUpdateSketchPadType(SketchPadType sketchPadType);
    }
}
