/*
 * Maps rows of the device indicator configuration table, linking a device type of up to 50
 * characters to a business indicator short name and a full indicator name of up to 100 each.
 */
using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 各设备的指标配置信息
    /// </summary>
    [Table("配置_设备指标配置表")]
    public class DeviceIndicatorConfig : BaseEntity
    {
        /// <summary>
        /// Id has no Column attribute, unlike the other properties, so mappers that read these
        /// annotations use the property name as its column name.
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Column("设备类型")]
        [StringLength(maximumLength: 50)]
        public string DeviceType { get; set; }

        /// <summary>
        /// 指标业务简称
        /// </summary>
        [Column("业务指标")]
        [StringLength(maximumLength: 100)]
        public string BusinessIndicator { get; set; }

        /// <summary>
        /// 指标具体名称
        /// </summary>
        [Column("指标名称")]
        [StringLength(maximumLength: 100)]
        public string IndicatorName { get; set; }
    }
}
