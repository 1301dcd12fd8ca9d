using Panda.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Paged device report query. [Required] on the DateTime and int members does not reject
    /// missing values, because they bind to their defaults. Only accountName, dateType and nameType
    /// are actually enforced.
    /// </summary>
    public class EquipmentReportSearch
    {
        /// <summary>
        /// 设备台账名称
        /// </summary>
        [Required]
        public string accountName { get; set; }
        /// <summary>
        /// 时间维度
        /// </summary>
        [Required]
        public string dateType { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public DateTime startDate { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public DateTime endDate { get; set; }
        /// <summary>
        /// 统计的设备
        /// </summary>
        [Required]
        public List<NameType> nameType { get; set; }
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
        /// 设备编码，多个用 “；”隔开
        /// </summary>
        public string deviceCode { get; set; }

        /// <summary>
        /// The nullable partFrom and partTo can be left out, unlike startDate and endDate.
        /// </summary>
        public bool userAccess { get; set; }
        public int userID { get; set; }
        public DateTime? partFrom { get; set; }
        public DateTime? partTo { get; set; }
        public string queryInfo { get; set; }
        /// <summary>
        /// 排序字段
        /// </summary>
        public string sortFields { get; set; }
        /// <summary>
        /// 排序方向
        /// </summary>
        public string direction { get; set; }
    }
}
