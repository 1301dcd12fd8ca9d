namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Header record for a point address scheme, with its version and note.
    /// </summary>
    public class PointAddressModel
    {
        public string Code { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
    }
}
