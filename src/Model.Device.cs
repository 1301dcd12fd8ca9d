using System.Collections.Generic;
using Panda.Common;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Device state query; the full constructor fills every filter plus the paging and sort fields
    /// from Q_Base.
    /// </summary>
    public class Q_DeviceState : Q_Base
    {
        public Q_DeviceState()
        {
 
        }

        /// <summary>
        /// Parameter order differs from the assignments; area comes before water here, so swapping
        /// them at a call site passes no compile error.
        /// </summary>
        public Q_DeviceState(string deviceType,int userID, bool userAccess, string queryInfo,string fields, string onlineState, int pageIndex, int pageSize, string sortFieldsAndDirection, bool isAll, string belongArea, string belongWater)
        {
            DeviceType = deviceType;
            UserID = userID;
            UserAccess = userAccess;
            QueryInfo = queryInfo;
            BelongWater = belongWater;
            BelongArea = belongArea;
            this.Fields = fields;
            // Kept as a string so that "true", "false" and null can be told apart.
            OnlineState = onlineState;
            this.pageIndex = pageIndex;
            this.pageSize = pageSize;
            this.sortFieldsAndDirection = sortFieldsAndDirection;
            this.isAll = isAll;
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 账户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 是否账户访问，即账户用户授权
        /// </summary>
        public bool UserAccess { get; set; }

        /// <summary>
        /// 查询条件 （台账）
        /// </summary>
        public string QueryInfo { get; set; }

        /// <summary>
        /// 所属分区
        /// </summary>
        public string BelongArea { get; set; }

        /// <summary>
        /// 所属水司
        /// </summary>
        public string BelongWater { get; set; }

        /// <summary>
        /// 查询字段
        /// </summary>
        public string Fields { get; set; }

        /// <summary>
        /// true:在线 false:离线 null:全部
        /// </summary>
        public string OnlineState { get; set; }
    }

    /// <summary>
    /// 查询分组
    /// </summary>
    public class Q_Group : Q_Base
    {
        /// <summary>
        /// 可视类型
        /// </summary>
        public string visible { get; set; }

        /// <summary>
        /// 分组查询固定条件 1 查询0 log（设备所有日志） 默认1 如果传0 则按传递value查询
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 设备ID 如果为空查询针对当前用户可以操作的所有设备分组
        /// </summary>
        public int? ouid { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public List<int> ouids { get; set; }
        /// <summary>
        /// 总表名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 排除总表名称
        /// </summary>
        public List<string> notEqualNames { get; set; }

        /// <summary>
        /// 包含不包含
        /// </summary>
        public bool Include { get; set; }
        /// <summary>
        /// Whether a query without a user is allowed.
        /// </summary>
        public bool IsUserCanNull { get; set; }

        /// <summary>
        /// 台站ID
        /// </summary>
        public int stationId { get; set; }
        /// <summary>
        /// Token passed with the group query.
        /// </summary>
        public string token { get; set; }
    }
}
