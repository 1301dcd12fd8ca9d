using System.IO;

namespace Panda.Monitor.ApplicationCore
{
	/// <summary>
	/// File contents for upload or download. fileName holds the suffix, not a full name.
	/// </summary>
	public class FileStreamInfo
	{
        /// <summary>
        /// 文件后缀
        /// </summary>
			public string fileName { set; get; }
        /// <summary>
        /// 文件流
        /// </summary>
			public Stream stream { set; get; }
	}
}
