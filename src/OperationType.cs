namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// 换表
        /// </summary>
        换表 = 0,
        /// <summary>
        /// 修改 历史数据
        /// </summary>
        修改历史数据 = 1,
        /// <summary>
        /// 修改统计数据
        /// </summary>
        修改统计数据 = 2

    }
}
