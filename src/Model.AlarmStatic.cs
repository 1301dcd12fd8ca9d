using System;
using System.ComponentModel.DataAnnotations;
using Panda.Common;


namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 报警统计(当前报警/历史报警)
    /// </summary>
    public class Q_AlarmStatic : Q_Base
    {
        /// <summary>
        /// 时间--From
        /// </summary>
        [Required]
        public DateTime DateFrom { get; set; }

        /// <summary>
        /// 时间--To
        /// </summary>
        [Required]
        public DateTime DateTo { get; set; }

        /// <summary>
        /// 多个类型使用逗号分隔
        /// </summary>
        [Required]
        public string DeviceTypes { get; set; }
        /// <summary>
        /// 站点
        /// </summary>
        public string queryInfo { get; set; }

        /// <summary>
        /// 设备编号
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// 用户id
        /// </summary>
        public int userID { get; set; }
        /// <summary>
        /// 账户访问
        /// </summary>
        public bool userAccess { get; set; }
    }

    /// <summary>
    /// 设备树
    /// </summary>
    public class Q_DeviceTree : Q_Base
    {
        /// <summary>
        /// 设备类型，多个使用逗号分隔
        /// </summary>
        [Required]
        public string DeviceTypes { get; set; }
        /// <summary>
        /// 是否查询下级
        /// </summary>
        public bool GetChild { get; set; }
        /// <summary>
        /// 用户id
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 账户访问
        /// </summary>
        public bool UserAccess { get; set; }

        /// <summary>
        /// 查询条件
        /// </summary>
        public string QueryInfo { get; set; }


        /// <summary>
        /// 排序字段
        /// </summary>
        public string SortFields { get; set; }
        /// <summary>
        /// 厂家
        /// </summary>
        public string Factory { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// 材质：塑料 ，铸铁
        /// </summary>
        public string Lift { get; set; }

        /// <summary>
        /// 是否顶级
        /// </summary>
        public bool IsTop { get; set; } = true;

    }
}
