using System.ComponentModel;
namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 台账同步异常状态
    /// 缺失或采集不一致
    /// </summary>
    public enum AbnormalStatus
    {
        /// <summary>
        /// 物联未同步
        /// </summary>
        [Description("物联未同步")] NoStation,

        /// <summary>
        /// 采集信息不一致
        /// </summary>
        [Description("采集信息不一致")] InfoConflict,

        /// <summary>
        /// 父设备信息不一致
        /// </summary>
        [Description("父设备信息不一致")] ParentConflict,

        /// <summary>
        /// 缺少关键信息
        /// </summary>
        [Description("缺少关键信息")] InfoLoss
    }
}
