namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Status codes are listed in the summary below; level is a double even though only 0, 1 and 2
    /// are named.
    /// </summary>
    public class StatusLevelData
    {
        /// <summary>
        /// 状态:1正常2低警3高警4低报5高报6恢复
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 水位级别0,1,2
        /// </summary>
        public double Level { get; set; }
    }


    /// <summary>
    /// 首页动态
    /// </summary>
    public class HomePageModel
    {
        /// <summary>
        /// The user the home page parts belong to.
        /// </summary>
        public int UserID{get;set;}

       
        /// <summary>
        /// 动态名称
        /// </summary>
        public string PartName { get; set; }
      
        /// <summary>
        /// 动态路径
        /// </summary>
        public string PartUrl { get; set; }

        /// <summary>
        /// 页面ID
        /// </summary>
        public string PartID { get; set; }

        /// <summary>
        /// 图标地址
        /// </summary>
        public string icon { get; set; }

        /// <summary>
        /// Background picture address for the part.
        /// </summary>
        public string BgPicUrl { get; set; }
    }

    /// <summary>
    /// 天气实时数据
    /// </summary>
    public class WeatherData
    {
        /// <summary>
        /// 省份
        /// </summary>
        public string province { get; set; }
        /// <summary>
        /// 城市名称
        /// </summary>
        public string cityName { get; set; }
        /// <summary>
        /// 城市编码
        /// </summary>
        public string cityCode { get; set; }
        /// <summary>
        /// 城市图片
        /// </summary>
        public string cityPicture { get; set; }
        /// <summary>
        /// 发布时间
        /// </summary>
        public string realtime { get; set; }
        /// <summary>
        /// 当前温度
        /// </summary>
        public string currentTemperature { get; set; }
        /// <summary>
        /// 最高/最低气温
        /// </summary>
        public string temperatureFirst { get; set; }
        /// <summary>
        /// 现在天气
        /// </summary>
        public string forcastFirst { get; set; }
        /// <summary>
        /// 实时风向
        /// </summary>
        public string windDescripFirst { get; set; }
        /// <summary>
        /// 现在天气图片
        /// </summary>
        public string presentPictureFirst { get; set; }
        /// <summary>
        /// 预报天气图片
        /// </summary>
        public string futurePictureFirst { get; set; }



        /// <summary>
        /// 最高/最低气温2
        /// </summary>
        public string temperatureSecond { get; set; }
        /// <summary>
        /// 现在天气2
        /// </summary>
        public string forcastSecond { get; set; }
        /// <summary>
        /// 实时风向2
        /// </summary>
        public string windDescripSecond { get; set; }
        /// <summary>
        /// 现在天气图片2
        /// </summary>
        public string presentPictureSecond { get; set; }
        /// <summary>
        /// 预报天气图片2
        /// </summary>
        public string futurePictureSecond { get; set; }



        /// <summary>
        /// 最高/最低气温3
        /// </summary>
        public string temperatureThird { get; set; }
        /// <summary>
        /// 现在天气3
        /// </summary>
        public string forcastThird { get; set; }
        /// <summary>
        /// 实时风向3
        /// </summary>
        public string windDescripThird { get; set; }
        /// <summary>
        /// 现在天气图片3
        /// </summary>
        public string presentPictureThird { get; set; }
        /// <summary>
        /// 预报天气图片3
        /// </summary>
        public string futurePictureThird { get; set; }

    }
}
