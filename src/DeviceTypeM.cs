using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 扩展：设备类型实体
    /// </summary>
    public class DeviceTypeM : IotDeviceTypeConfig
    {
        /// <summary>
        /// 最大保留年限
        /// </summary>
        public double HistSaveSet { get; set; }
        /// <summary>
        /// 设备前缀SN-Pie
        /// </summary>
        public string SnPiex { get; set; }
        /// <summary>
        /// 台账名称
        /// </summary>
        public string AccountName { get; set; }
    }
}
