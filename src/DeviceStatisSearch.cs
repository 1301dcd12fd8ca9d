/*
 * Describes a device statistics query: the user, an access flag, free text with the fields it
 * targets, and a required list of per-device-type field parameters.
 */
using Panda.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceStatisSearch
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [Required]
        public int userID { get; set; }
        /// <summary>
        /// Reads as false when not sent; unlike userID it has no Required attribute.
        /// </summary>
        public bool userAccess { get; set; }
        /// <summary>
        /// 查询信息
        /// </summary>
        public string queryInfo { get; set; }
        /// <summary>
        /// 查询字段
        /// </summary>
        public string queryFields { get; set; }
        /// <summary>
        /// 参数列表
        /// </summary>
        [Required]
        public List<DeviceFieldParam> param { get; set; }
    }
}
