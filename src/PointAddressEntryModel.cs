namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Entry in a point address table. Rate is the collection frequency, IsWrite allows cyclic
    /// writes, and InTable controls whether values are stored.
    /// </summary>
    public class PointAddressEntryModel
    {
        /// <summary>
        /// 点位ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// VersionID has no description of its own.
        /// </summary>
        public int VersionID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 数据来源
        /// </summary>
        public string DataSource { get; set; }
        /// <summary>
        /// 采集频率
        /// </summary>
        public double Rate { get; set; }
        /// <summary>
        /// 是否可循环写值
        /// </summary>
        public bool IsWrite { get; set; }
        /// <summary>
        /// 是否入库
        /// </summary>
        public bool InTable { get; set; }
        public string ValDesc { get; set; }
        public int SensorTypeID { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }
        public string GroupName { get; set; }
        public string StatusName { get; set; }
    }
}
