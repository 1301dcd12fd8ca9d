using Panda.Common;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备用户关系表
    /// </summary>
    [Table("配置_设备用户关系表")]
    public class DeviceUserAccess : BaseEntity
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [Column(name: "设备编码")]
        public string DeviceCode { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        [Column(name: "用户ID")]
        public int UserID { get; set; }
    }
}
