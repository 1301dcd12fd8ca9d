namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Camera channel of the video platform list (VideoService.GetVideoList).
    /// </summary>
    public class VideoListResult
    {
        public string id { get; set; }

        public string name { get; set; }

        /// <summary>
        /// 通道号
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// 通道名称
        /// </summary>
        public string ChannelName { get; set; }

        /// <summary>
        /// 厂家
        /// </summary>
        public string Factory { get; set; }

        /// <summary>
        /// 设备类型：IPC、NVR、GROUP
        /// </summary>
        public string DeviceType { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        public string address { get; set; }

        public string protocol { get; set; }
    }

    /// <summary>
    /// Playable channel of a camera bound to a device, with the user's follow flag.
    /// </summary>
    public class VideoPlayChannelListResult
    {
        /// <summary>
        /// 视频平台设备ID
        /// </summary>
        public string VMS_DeviceID { get; set; }

        /// <summary>
        /// 通道号
        /// </summary>
        public string ChannelID { get; set; }

        /// <summary>
        /// 通道名称
        /// </summary>
        public string ChannelName { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        public string address { get; set; }

        public string protocol { get; set; }

        /// <summary>
        /// 1已关注，0未关注
        /// </summary>
        public int IsConverned { get; set; }
    }
}
