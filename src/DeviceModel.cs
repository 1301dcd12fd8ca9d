/*
 * Plain data holders for device indicator readings. NData pairs an indicator id and description
 * with a numeric value, a type and an alarm list, and DeviceInfo.DataList holds NData items. The
 * other types carry device-target pairs, code/parent/order rows and a single column name.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceTarget
    {
        /// <summary>
        /// format: CODE-targetName
        /// </summary>
        public string device { get; set; }
        public string target { get; set; }
    }

    public class NData
    {
        /// <summary>
        /// Every member gets a default here, so a new reading has an empty description, zeros and
        /// an empty alarm list instead of nulls.
        /// </summary>
        public NData()
        {
            PAID = 0;
            DName = "";
            PV = 0;
            TypeID = 0;
            Alarm = new List<int>();
        }
        /// <summary>
        /// 基础指标ID
        /// </summary>
        public int PAID { get; set; }
        /// <summary>
        /// 数据描述
        /// </summary>
        public string DName { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public double PV { get; set; }
        /// <summary>
        /// 设备数据类型
        /// </summary>
        public int TypeID { get; set; }
        /// <summary>
        /// 报警指标
        /// </summary>
        public List<int> Alarm { get; set; }
    }
    public class DeviceCodeTemp
    {
        public string 编码 { get; set; }
        public string 父设备编码 { get; set; }
        public string 顺序 { get; set; }
    }
    public class TableColumnTemp
    {
        public string name { get; set; }
    }
}
