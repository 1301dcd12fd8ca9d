/*
 * Models an organization group with its device list and user list, plus flat per-row fields.
 * Properties map to Chinese column names through Column attributes, and the fields marked
 * JsonIgnore stay out of JSON output, so a response shows the group with its Devices and UserList
 * entries but not the single device or user values a row held. Both lists start empty, so entries
 * can be appended directly.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
namespace Panda.Monitor.ApplicationCore
{
    public class GroupInfo
    {
        /// <summary>
        /// Sets every string to empty and GroupId to 0, so an unfilled group holds empty values
        /// instead of nulls.
        /// </summary>
        public GroupInfo()
        {
            this.GroupId = 0;
            this.Name = "";
            this.Type = "";
            this.Code = "";
            this.Description = "";
            this.Remark = "";
            this.Level = "";
        }
        /// <summary>
        /// 机构ID
        /// </summary>
        [Column("机构ID")]
        public int GroupId { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [Column("名称")]
        public string Name { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [Column("类型")]
        public string Type { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        [Column("编码")]
        public string Code { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        [Column("描述")]
        public string Description { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [Column("备注")]
        public string Remark { get; set; }
        /// <summary>
        /// 级别
        /// </summary>
        [Column("级别")]
        public string Level { get; set; }
        /// <summary>
        /// Hidden from JSON; holds one device's code, type and ledger table name for a single row,
        /// while DeviceLists holds the device entries that appear in output.
        /// </summary>
        [JsonIgnore]
        public string DeviceCode { get; set; }//设备编码
        [JsonIgnore]
        public string DeviceType { get; set; }//设备类型
        [JsonIgnore]
        public string LedgerTable { get; set; }//台账表名
        /// <summary>
        /// 设备列表
        /// </summary>
        [Column("设备列表")]
        public List<Devices> DeviceLists { get; set; } = new List<Devices>();

        /// <summary>
        /// 用户列表
        /// </summary>
        [Column("用户列表")]
        public List<UserList> UserLists { get; set; } = new List<UserList>();
        /// <summary>
        /// The user fields on the group are hidden from JSON as well; UserLists is the form that
        /// appears in output.
        /// </summary>
        [JsonIgnore]
        public string UserName { get; set; }//用户名
        [JsonIgnore]
        public string DeptName { get; set; }//部门名称
        [JsonIgnore]
        public string DeptID { get; set; }//部门ID  
        [JsonIgnore]
        public string UserId { get; set; }//用户ID  
    }

    /// <summary>
    /// 设备列表
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// 编码
        /// </summary>
        [Column("编码")]
        public string Code { get; set; }
        /// <summary>
        /// Only Code has a column mapping; Type, Name and ShortName keep their property names.
        /// </summary>
        public string Type { get; set; }//设备类型
        public string Name { get; set; }//设备名称
        public string ShortName { get; set; }//设备简称
    }

    public class UserList
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [Column("用户ID")]
        public string UserId { get; set; }
        /// <summary>
        /// As in Devices, only UserId is mapped to a column name; the name and department fields
        /// are not.
        /// </summary>
        public string UserName { get; set; }//用户名称

        public string DeptID { get; set; }//部门ID

        public string DeptName { get; set; }//部门名称

    }
}
