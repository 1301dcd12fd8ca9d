using System;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 压力表实时数据获取模型
    /// </summary>
    public class T_Device_Dto
    {
        /// <summary>
        /// 指标简称
        /// </summary>
        public string 设备简称 { get; set; }

        /// <summary>
        /// 指标名称
        /// </summary>
        public string 设备名称 { get; set; }

        /// <summary>
        /// 指标编码
        /// </summary>
        public string 设备编码 { get; set; }

        /// <summary>
        /// 实时数据
        /// </summary>
        public string 实时数据 { get; set; }

        /// <summary>
        /// 采集时间
        /// </summary>
        public DateTime? 采集时间 { get; set; }

        /// <summary>
        /// 报警状态
        /// </summary>
        public string 是否报警 { get; set; }

        /// <summary>
        /// 离线状态
        /// </summary>
        public string 是否在线 { get; set; }

        /// <summary>
        /// 点位ID
        /// </summary>
        public string StaAttID { get; set; }//点位ID
        /// <summary>
        /// Level is stored as a string, while RealPressure.AlarmCount is an int.
        /// </summary>
        public string Level { get; set; }//报警级别
    }
}
