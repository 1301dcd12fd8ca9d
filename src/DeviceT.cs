namespace Panda.Monitor.ApplicationCore
{
	/// <summary>
	/// Row bound by Chinese column names. Renaming a property breaks the binding.
	/// </summary>
	public class DeviceT
	{
		/// <summary>
		/// 设备名称
		/// </summary>
		public string 设备名称 { get; set; }
		/// <summary>
		/// 设备编码
		/// </summary>
		public string 编码 { get; set; }
	}
}
