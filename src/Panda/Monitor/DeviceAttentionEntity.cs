using SqlSugar;

namespace Panda.Monitor
{
    /// <summary>
    /// 站点关注信息
    /// </summary>
    [SugarTable("SCADA_StationAttention")]
    public class DeviceAttentionEntity
    {
        /// <summary>
        /// 站点唯一标识
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 站点ID
        /// </summary>
        public int StationID { get; set; }

        /// <summary>
        /// 配置人员ID
        /// </summary>
        public int UserID { get; set; }
    }
}
