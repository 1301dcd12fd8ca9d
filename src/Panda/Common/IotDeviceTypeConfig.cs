namespace Panda.Common
{
    /// <summary>
    /// A row of 配置_物联设备类型配置表: the tables that hold one device type's data.
    /// </summary>
    public class IotDeviceTypeConfig
    {
        public int Id { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 父类型名称; blank for a top-level type
        /// </summary>
        public string ParentDeviceType { get; set; }

        /// <summary>
        /// 分组名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 台账表名
        /// </summary>
        public string AccountTableName { get; set; }

        /// <summary>
        /// 实时数据表名
        /// </summary>
        public string RealTimeTableName { get; set; }

        /// <summary>
        /// 历史数据表名
        /// </summary>
        public string HistoryTableName { get; set; }

        /// <summary>
        /// 统计数据表名
        /// </summary>
        public string StatisticTableName { get; set; }
    }
}
