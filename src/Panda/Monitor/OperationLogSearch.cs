/*
 * Carries the filters and paging of an operation-log query: an optional device code, user name and
 * item name, plus a required date range and page position.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// 操作日志查询参数
    /// </summary>
    public class OperationLogSearch
    {
        public string deviceCode { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        [Required]
        public DateTime dateFrom { get; set; }

        /// <summary>
        /// 结束日志
        /// </summary>
        [Required]
        public DateTime dateTo { get; set; }

        /// <summary>
        /// 操作人员
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 操作事项
        /// </summary>
        public string userTName { get; set; }

        /// <summary>
        /// pageIndex and pageSize are plain ints, so an unbound value reads zero.
        /// </summary>
        [Required]
        public int pageIndex { get; set; }

        [Required]
        public int pageSize { get; set; }
    }
}
