using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Field display settings for one user and table; the status filter uses the same wording as
    /// Q_DeviceRealInfo.
    /// </summary>
    public class AccountFieldParamData
    {
        /// <summary>
        /// 用户id
        /// </summary>
        [Required]
        public int userID { get; set; }
        /// <summary>
        /// 账户访问
        /// </summary>
        [Required]
        public bool userAccess { get; set; }
        /// <summary>
        /// 表名
        /// </summary>
        [Required]
        public string tableName { get; set; }
        /// <summary>
        /// 状态筛选 正常 正常和低、正常和高、正常高低、低 、高、 低和高
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 按用户设置的显示字段进行设置 
        /// </summary>
        [Required]
        public List<AccountFieldParam> fieldParams { get; set; }

    }

    /// <summary>
    /// 按用户设置显示字段
    /// </summary>
    public class AccountFieldParam
    {
        /// <summary>
        /// 配置名 （如：泵站基本信息）
        /// </summary>
        public string AName { get; set; }

        /// <summary>
        /// 配置主题（如：主要参数）
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// 需要展示的字段，多个字段使用英文逗号分隔
        /// </summary>
        public string Fields { get; set; }

        /// <summary>
        /// 字段筛选条件
        /// </summary>
        public List<QueryWhereParam> QueryWhereParams { get; set; }
    }

    /// <summary>
    /// A single field with an optional filter expression such as "&gt; 0.1".
    /// </summary>
    public class FiledParam
    {
        /// <summary>
        /// 表名
        /// </summary>
        [Required]
        public string tableName { get; set; }
        /// <summary>
        /// 字段名
        /// </summary>
        [Required]
        public string fieldName { get; set; }

        /// <summary>
        /// 筛选表达式 例如： > 0.1
        /// </summary>
        public string filter { get; set; }
    }

    /// <summary>
    /// 设备展示信息查询条件
    /// </summary>
    public class Q_DeviceRealInfo : Q_Base
    {
        /// <summary>
        /// 按用户设置显示字段， 用户ID必填
        /// </summary>
        public List<AccountFieldParam> accountFieldParams { get; set; }
        /// <summary>
        /// 设备名称编码
        /// </summary>
        public string equipmentName { get; set; }
        /// <summary>
        /// Used for the query and kept apart from the display name and the code.
        /// </summary>
        public string equipmentID { get; set; }//查询使用
        public string equipmentCode { get; set; }

        /// <summary>
        /// 用户ID 必填
        /// </summary>
        public int userID { get; set; }
        /// <summary>
        /// 查询条件
        /// </summary>
        public string queryInfo { get; set; }

        /// <summary>
        /// 查询字段，多个用英文逗号隔开
        /// </summary>
        public string queryFields { get; set; }

        /// <summary>
        /// 是否只查询常用KPI点
        /// </summary>
        public bool isFocus { get; set; }

        /// <summary>
        /// 状态筛选 正常 正常和低、正常和高、正常高低、低 、高、 低和高
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// 是否账户访问
        /// </summary>
        public bool userAccess { get; set; }
        /// <summary>
        /// 筛选条件表达式 例如：设备报警 != 正常
        /// </summary>
        public string queryWhere { get; set; }

        /// <summary>
        /// 排序字段
        /// </summary>
        public string sortFields { get; set; }

        /// <summary>
        /// 排序方向 desc 、asc
        /// </summary>
        public string direction { get; set; }

        /// <summary>
        /// 是否需要返回显示字段
        /// </summary>
        public bool isFields { get; set; }
        /// <summary>
        /// 命名空间，例如 国家2000 ，一页园 使用0  表格数据，坐标系
        /// </summary>
        public string outSR { get; set; }
        /// <summary>
        /// 树查询 列
        /// </summary>
        public string childSortFields { get; set; }
        /// <summary>
        /// 排序方向
        /// </summary>
        public string childDirection { get; set; }
    }


   

    /// <summary>
    /// 传感器实时数据查询参数
    /// </summary>
    public class Q_RealDataBySensor : Q_Base
    {
        /// <summary>
        /// 传感器类型
        /// </summary>
        public string SensorType { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int userID { get; set; }
        /// <summary>
        /// 仅查询KPI字段
        /// </summary>
        public bool isFocus { get; set; }
        /// <summary>
        /// 账户访问
        /// </summary>
        public bool userAccess { get; set; }
        /// <summary>
        /// 台账查询
        /// </summary>
        public string queryInfo { get; set; }
        /// <summary>
        /// 晴雨、流量专用，状态筛选
        /// </summary>
        public string status { get; set; }
    }
}
