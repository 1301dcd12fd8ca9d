using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备页签数据
    /// </summary>
    public class DeviceSensorData
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public int StaID { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; } = "";
        /// <summary>
        /// guid
        /// </summary>
        public string GUID { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }= "";
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }= "";
        /// <summary>
        /// 设备简称
        /// </summary>
        public string SName { get; set; }= "";
        /// <summary>
        /// 设备参数（进口直径）
        /// </summary>
        public string PT { get; set; }
        /// <summary>
        /// 在线状态
        /// </summary>
        public string Status { get; set; } = "";
        /// <summary>
        /// 是否关注
        /// </summary>
        public bool IsFocus { get; set; }


        /// <summary>
        /// 指标数据集合
        /// </summary>
        public List<MultiSensorData> DataList { get; set; } = new List<MultiSensorData>();
    }


    /// <summary>
    /// 指标数据
    /// </summary>
    public class MultiSensorData
    {
        /// <summary>
        /// 指标类型名称
        /// </summary>
        public string DName { get; set; }

        /// <summary>
        /// 指标数据
        /// </summary>
        public string Pv { get; set; }
        /// <summary>
        /// 指标单位
        /// </summary>
        public string Unit { get; set; }
    }
}
