using SqlSugar;
using System;

namespace Panda.Monitor
{
    /// <summary>
    /// SCADA_远程控制_控制权限配置表
    /// </summary>
    [SugarTable("SCADA_远程控制_控制权限配置表")]
    public class ControlPermissionConfig
    {
        /// <summary>
        /// Identity key assigned by the database; leave it at 0 on insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 控制编码
        /// </summary>
        [SugarColumn(ColumnName = "编码")]
        public string Code { get; set; }
        /// <summary>
        /// 权限说明
        /// </summary>
        [SugarColumn(ColumnName = "权限说明")]
        public string Mark { get; set; }
        /// <summary>
        /// 设备Code
        /// </summary>
        [SugarColumn(ColumnName = "设备编码")]
        public string DeviceCode { get; set; }
        /// <summary>
        /// 控制点位
        /// </summary>
        [SugarColumn(ColumnName = "控制点位")]
        public string PointAddressId { get; set; }
        /// <summary>
        /// 控制人员
        /// </summary>
        [SugarColumn(ColumnName = "控制人员")]
        public int? Controller { get; set; }
        /// <summary>
        /// 控制角色
        /// </summary>
        [SugarColumn(ColumnName = "控制角色")]
        public int? ControlRole { get; set; }
        /// <summary>
        /// 控制口令
        /// </summary>
        [SugarColumn(ColumnName = "控制口令")]
        public string Password { get; set; }
        /// <summary>
        /// 开启验证
        /// </summary>
        [SugarColumn(ColumnName = "开启身份验证")]
        public int IsAuth { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        [SugarColumn(ColumnName = "是否启用")]
        public int IsEnable { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        [SugarColumn(ColumnName = "创建人")]
        public string Creator { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [SugarColumn(ColumnName = "创建时间")]
        public DateTime CDate { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        [SugarColumn(ColumnName = "修改人")]
        public string Modifier { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        [SugarColumn(ColumnName = "修改时间")]
        public DateTime ChangeTime { get; set; }
    }
}
