namespace Panda.ConfCenter
{
    /// <summary>
    /// The parts of a connection string that callers read.
    /// </summary>
    public class ResolvedConnection
    {
        /// <summary>
        /// 数据库名
        /// </summary>
        public string dbName { get; set; }
    }
}
