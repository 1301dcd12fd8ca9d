namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 目录下文件信息实体
    /// </summary>
    public class GetFileListByDirectoryItem
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public string size { get; set; }
        /// <summary>
        /// 文件修改时间
        /// </summary>
        public string lastWriteTime { get; set; }
        /// <summary>
        /// 文件全名，相对路径下
        /// </summary>
        public string fullName { get; set; }
        /// <summary>
        /// 文件大小（字节）
        /// </summary>
        public long sizeOrgin { get; set; }
    }
}
