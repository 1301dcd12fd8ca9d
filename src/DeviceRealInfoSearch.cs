using Panda.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Paged request for real-time device data. pageIndex, pageSize and param carry [Required], but
    /// the two ints are value types, so an omitted page number binds as 0 and still passes
    /// validation.
    /// </summary>
    public class DeviceRealInfoSearch
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int userID { get; set; }
        /// <summary>
        /// A plain bool, so it is false whenever the request leaves it out.
        /// </summary>
        public bool userAccess { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [Required]
        public int pageIndex { get; set; }
        /// <summary>
        /// 每页个数
        /// </summary>
        [Required]
        public int pageSize { get; set; }
        /// <summary>
        /// 查询信息
        /// </summary>
        public string queryInfo { get; set; }
        /// <summary>
        /// 查询字段
        /// </summary>
        public string queryFields { get; set; }
        /// <summary>
        /// 设备状态（正常、离线、报警、其他）
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 是否是关注的设备
        /// </summary>
        public bool isFocus { get; set; }
        /// <summary>
        /// 是否是按照设备类型分类的设备
        /// </summary>
        public bool isTileDeviceType { get; set; }
        /// <summary>
        /// 参数信息
        /// </summary>
        [Required]
        public List<DeviceFieldParam> param { get; set; }
    }
}
