using SqlSugar;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor
{
    /// <summary>
    /// 远程操作日志
    /// </summary>
    public class RemoteOperationLog
    {
        /// <summary>
        /// 操作名称
        /// </summary>
        [SugarColumn(ColumnName = "FOperationName")]
        public string OpreationName { get; set; }
        /// <summary>
        /// 操作命令
        /// </summary>
        [SugarColumn(ColumnName = "FOPERATIONCODE")]
        public string OpreationCode { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [SugarColumn(ColumnName = "FLogTime")]
        public string OpreationTime { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        [SugarColumn(ColumnName = "FSTATIONCODE")]
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        [SugarColumn(ColumnName = "FSTATIONNAME")]
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        [SugarColumn(ColumnName = "FSTATIONTYPE")]
        public string DeviceType { get; set; }
        /// <summary>
        /// 控制点
        /// </summary>
        [SugarColumn(ColumnName = "FCONTROLPOINT")]
        public string ControlPoint { get; set; }
        /// <summary>
        /// 控制结果
        /// </summary>
        [SugarColumn(ColumnName = "FExecuteState")]
        public string ControlResult { get; set; }
        /// <summary>
        /// 控制等待时间
        /// </summary>
        [SugarColumn(ColumnName = "FDelaySec")]
        public int ControlWatiTime { get; set; }
        /// <summary>
        /// 初始状态
        /// </summary>
        [SugarColumn(ColumnName = "FINITSTATUS")]
        public string InitStatus { get; set; }
        /// <summary>
        /// 目标状态
        /// </summary>
        [SugarColumn(ColumnName = "FTARGETSTATUS")]
        public string TargetStatus { get; set; }
        /// <summary>
        /// 真正典型变化
        /// </summary>
        [SugarColumn(ColumnName = "FREALSTATUS")]
        public string RealStatus { get; set; }
        /// <summary>
        /// 服务类型
        /// </summary>
        [SugarColumn(ColumnName = "FSERVICETYPE")]
        public string ServiceType { get; set; }
        /// <summary>
        /// 响应内容
        /// </summary>
        [SugarColumn(ColumnName = "FBackContent")]
        public string BackContent { get; set; }
    }
}
