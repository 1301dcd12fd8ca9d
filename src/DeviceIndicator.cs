/*
 * Defines two data shapes: a device indicator row that links a point address, a scheme ID, a type
 * and names, and a device-type node that forms a tree through its own child list.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceIndicator
    {
        public int PAID { get; set; }//点位地址
        public int AddrSchemeId { get; set; }//点位ID
        public string FName { get; set; }//指标名称
        public string FVersion { get; set; }//点位地址说明
        public int typeID { get; set; }
        public string deviceType { get; set; }
        public string normName { get; set; }
    }
    public class DeviceRelationship
    {
        public DeviceRelationship()
        {
            // Starting with an empty list lets code add children or walk the tree without a null
            // check; a leaf is a node whose list stays empty.
            Childs = new List<DeviceRelationship>();
        }
        /// <summary>
        /// 传感器名称
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 传感器父名称
        /// </summary>
        public string PDeviceType { get; set; }
        /// <summary>
        /// 传感器对应数据表
        /// </summary>
        public string AccountTableName { get; set; }
        /// <summary>
        /// 传感器分组
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 子节点
        /// </summary>
        public List<DeviceRelationship> Childs { get; set; }
    }
}
