using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频设备关系
    /// </summary>
    public interface IVideoDeviceRelationshipRepository : IBaseRepository<VideoDeviceRelationshipEntity>
    {
        /// <summary>
        /// 更新设备关联视频
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task SaveDeviceVideoRelationship(SaveDeviceVideoRelationshipParam param);
        /// <summary>
        /// 更新区域关联视频
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task SaveDeviceVideoMenJin(SaveDeviceVideoMenJinParam param);
        /// <summary>
        /// 删除设备视频关系
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task DeleteDeviceVideoRelationship(string id);
    }
}
