using Panda.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{


    /// <summary>
    /// 设备报表
    /// </summary>
    public class Q_DeviceReport : Q_Base
    {
        /// <summary>
        /// 账户名称
        /// </summary>
        public string AccountName { get; set; }

       /// <summary>
       /// 日期类型
       /// </summary>
        public string DateType { get; set; }

        /// <summary>
        /// 起始日期
        /// </summary>
        public string DateFrom { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string DateTo { get; set; }

        /// <summary>
        /// 设备编号
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

       
        /// <summary>
        /// 账户访问
        /// </summary>
        public bool UserAccess { get; set; }
        
        /// <summary>
        /// 指标名称
        /// </summary>
        public List<NameType> NameTypeList { get; set; }= new List<NameType>();
        
        /// <summary>
        ///小时起始
        /// </summary>
        public string PartFrom { get; set; }

        /// <summary>
        /// 小时结束
        /// </summary>
        public string PartTo { get; set; }

        /// <summary>
        /// 水位级别
        /// </summary>
        public string Level { get; set; }
       
        /// <summary>
        /// Free-text search condition.
        /// </summary>
        public string QueryInfo { get; set; }

        /// <summary>
        /// Sort fields for the report rows.
        /// </summary>
        public string SortFields { get; set; }

        public string AllType { get; set; }
        public string AllName { get; set; }
    }

    /// <summary>
    /// 设备报表【多】
    /// </summary>
    public class Q_DeviceReports : Q_Base
    {
        /// <summary>
        /// One report request per device; date type and user apply to all of them.
        /// </summary>
        public List<Q_DeviceReport> q_DeviceReports { get; set; }
        public string DateType { get; set; }
        public int UserID { get; set; }
        public bool userAccess { get; set; }
    }


    /// <summary>
    /// An indicator given by name and type; both are required.
    /// </summary>
    public class NameType
    {
        [Required]
        public string Name{ get; set; }
        [Required]
        public string Type{ get; set; }
    }


   /// <summary>
   /// 设备历史报表统计
   /// </summary>
    public class Q_DeviceHisReport : Q_Base
    {
        /// <summary>
        /// One history request per device, sharing a single date type.
        /// </summary>
        public List<Q_DeviceHis> q_DeviceReport { get; set; }
        public string DateType { get; set; }
    }

    public class Q_DeviceHis
    {
        /// <summary>
        /// 账户名称
        /// </summary>
        [Required]
        public string AccountName { get; set; }

        /// <summary>
        /// 起始日期
        /// </summary>
        public string DateFrom { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string DateTo { get; set; }

        /// <summary>
        /// 设备编号
        /// </summary>
        [Required]
        public string DeviceCode { get; set; }


        /// <summary>
        /// 指标名称
        /// </summary>
        public List<string> NameTypeList { get; set; } = new List<string>();
    }

    /// <summary>
    /// Run log query with quotas, device code, start and end time strings.
    /// </summary>
    public class Q_RunLog : Q_Base
    {
        public string quotas { get; set; }
        public string deviceCode { get; set; }
        public string sTime { get; set; }
        public string eTime { get; set; }
        public string FName { get; set; }


    }


    /// <summary>
    /// 水厂运行工况
    /// </summary>
    public class Q_RunSituation : Q_Base
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 指标名称数组
        /// </summary>
        public string names { get; set; }

        /// <summary>
        /// 日期类型
        /// </summary>
        public string dateType { get; set; }
        /// <summary>
        /// 时间--From
        /// </summary>
        public string dateFrom { get; set; }

        /// <summary>
        /// 时间--To
        /// </summary>
        public string dateTo { get; set; }
        /// <summary>
        /// 条件
        /// </summary>
        public string queryInfo { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string userID { get; set; }
        /// <summary>
        /// 分类
        /// </summary>
        public string sortFields { get; set; }

        /// <summary>
        /// 方向
        /// </summary>
        public string direction { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        public string deviceCode { get; set; }

    }
    /// <summary>
    /// Status defaults to null, meaning no status filter.
    /// </summary>
    public class Q_DevicesStatisAnalysis
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 状态 正常 报警 正常和报警
        /// </summary>
        public string Status { get; set; } = null;
        /// <summary>
        /// 账户访问，是否使用账户权限
        /// </summary>
        public bool UserAccess { get; set; }
       
        /// <summary>
        /// 字段 sql.concat('a.系统名称','a.编码')
        /// </summary>
        public string QueryFields { get; set; }

        /// <summary>
        /// 查询条件模糊查询
        /// </summary>
        public string QueryInfo { get; set; }

        /// <summary>
        /// 是否有数据
        /// </summary>
        public bool HasData { get; set; } 

        /// <summary>
        /// 按字典排序字段和方向
        /// 例如 水厂类型.FWorkMode.sorted.desc:泵站类型.FWorkMode.sorted.desc
        /// </summary>
        public string SortFields { get; set; }


        /// <summary>
        /// 查询where条件
        /// </summary>
        public List<QueryWhereParam> QueryWhereParams { get; set; }
    }   

    /// <summary>
    /// 查询where条件参数
    /// </summary>
    public class QueryWhereParam
    {
        /// <summary>
        /// 字段
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// 字段值
        /// </summary>
        public string ColumnValue { get; set; }

        /// <summary>
        /// 是否字符串
        /// </summary>
        public bool IsString { get; set; } = true;

        /// <summary>
        /// 匹配规则
        /// </summary>
        public string MatchingRule { get; set; } = "等于";
    }
 
}
