using Panda.Common;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备分组关系表
    /// </summary>
    [Table("配置_设备分组关系表")]
    public class DeviceGroupAccess : BaseEntity
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [Column(name: "设备编码")]
        public string DeviceCode { get; set; }

        /// <summary>
        /// 机构ID
        /// </summary>
        [Column(name: "机构ID")]
        public string GroupID { get; set; }
    }
}
