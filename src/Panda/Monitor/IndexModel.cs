using System;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    /// <summary>
    /// 泵站日志模型
    /// </summary>
    public class PumpLogModel
    {
        /// <summary>
        /// 泵站标签
        /// </summary>
        public string Lable { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime date { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string deviceName { get; set; }
        /// <summary>
        /// 操作内容
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 操作状态
        /// </summary>
        public string status { get; set; }
    }
    /// <summary>
    /// 泵站日志查询模型
    /// </summary>
    public class PumpLogSearch
    {
        /// <summary>
        /// 当前登录用户ID
        /// </summary>
        [Required]
        public int userID { get; set; }
        /// <summary>
        /// 权限访问规则
        /// </summary>
        public bool userAccess { get; set; }
        /// <summary>
        /// 泵站类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }
        /// <summary>
        /// 当前页数
        /// </summary>
        [Required]
        public int pageIndex { get; set; }
        /// <summary>
        /// 每页显示的数据量
        /// </summary>
        [Required]
        public int pageSize { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? dateFrom { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? dateTo { get; set; }
    }
}
