using System.Collections.Generic;
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频
    /// </summary>
    public interface IVideoService:IScopedAutoDIable
    {
        /// <summary>
        /// 保存视频关注到数据库
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task SaveVideoAttentionInfo(SaveVideoAttentionParam param);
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
        /// <summary>
        /// 根据设备类型获取设备列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<DeviceTreeResult>> GetVideoDeviceListByDeviceType(QueryVideoDeviceRelationshipParam param);
        /// <summary>
        /// 根据设备code获取播放通道列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<VideoPlayChannelListResult>> GetVideoPlayListByDeviceCode(QueryPlayParam param);
        /// <summary>
        /// 根据编码获取播放通道列表
        /// </summary>
        /// <returns></returns>
        Task<List<VideoNumResult>>GetVideoNumList(QueryVideoNumParam param);
        /// <summary>
        /// 获取关注视频列表
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        Task<List<BandVideoResult>>GetVideoBandList(string Code);
        /// <summary>
        /// 获取视频列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<VideoListResult>> GetVideoList(QueryVideoParam param);
    }
}
