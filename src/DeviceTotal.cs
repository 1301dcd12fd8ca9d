namespace Panda.Monitor.ApplicationCore
{
	/// <summary>
	/// Device counts by status for the overview. Sum is the total count. Focus counts only the
	/// devices the user follows and can overlap the other counts.
	/// </summary>
	public class DeviceTotal
	{
		/// <summary>
		/// 正常
		/// </summary>
		public int Normal { get; set; }
		/// <summary>
		/// 离线
		/// </summary>
		public int Offline { get; set; }
		/// <summary>
		/// 报警
		/// </summary>
		public int Alarm { get; set; }
		/// <summary>
		/// 关注
		/// </summary>
		public int Focus { get; set; }
		/// <summary>
		/// 数量
		/// </summary>
		public int Sum { get; set; }

	}
}
