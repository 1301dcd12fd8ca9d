using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    //站点
    [SugarTable(TableName = "SCADA_Station")]
    [Table("SCADA_Station")]
    public class ScadaStation: BaseEntity
    {
        /// <summary>
        /// Primary key without IsIdentity, so the caller sets Id, and Guid is a separate string.
        /// ReadMode holds coded strings such as "01" and "03", so compare them as text with the
        /// leading zero. The PointAddress property is a string stored in 坐标位置 and has no type link
        /// to the PointAddress class; the scheme is referenced through AddrSchemeID. LedgerID and
        /// LedgerTable together name a ledger row. Online holds 1 or 2 per its summary and is
        /// nullable, so null is a third case. MQTTAddress is capped at 32 characters and
        /// CollectType at 16.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// 唯一编码
        /// </summary>  
        public string Guid { get; set; }
        /// <summary>
        /// 站点名称
        /// </summary> 
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
        /// <summary>
        /// 父级ID
        /// </summary>    
        public int? PId { get; set; }
        /// <summary>
        /// 行政区划
        /// </summary>    
        public int? DivisionID { get; set; }
        /// <summary>
        /// 站点类型
        /// </summary>    
        public int? StationTypeID { get; set; }
        /// <summary>
        /// 站点编号
        /// </summary> 
        [StringLength(50)]
        public string StationNo { get; set; }
        /// <summary>
        /// 监测量程最小值
        /// </summary>    
        public float? MinScale { get; set; }
        /// <summary>
        /// 监测量程最大值
        /// </summary>    
        public float? MaxScale { get; set; }
        /// <summary>
        /// 地址
        /// </summary>    
        [StringLength(200)]
        public string Address { get; set; }
        /// <summary>
        /// 点位地址
        /// </summary> 
        [Column("坐标位置")]
        public string PointAddress { get; set; }
        /// <summary>
        /// 应用模式，01爬屏，02OPC，03智能物联网，04PHONE
        /// </summary>    
        [StringLength(50)]
        public string ReadMode { get; set; }
        /// <summary>
        /// 是否删除
        /// </summary>    
        [Column("是否删除")]
        public int? IsDelete { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        [StringLength(50)]
        public string AreaName { get; set; }

        /// <summary>
        /// OPC服务器名称
        /// </summary>
        [StringLength(50)]
        public string FOPCServerName { get; set; }

        /// <summary>
        /// PLC地址
        /// </summary>
        [StringLength(50)]
        public string FPLCIP { get; set; }

        /// <summary>
        /// 端口简写
        /// </summary>
        [StringLength(50)]
        public string ShortName { get; set; }

        /// <summary>
        /// 暂无 CDMA，无线，GPRS，LORA，固网，继电器，OPC，PLC
        /// </summary>
        [StringLength(50)]
        public string ControlType { get; set; }

        /// <summary>
        /// 暂无
        /// </summary>
        [StringLength(100)]
        public string FOPCDeviceName { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        [Column("录入时间")]
        public DateTime? InputTime { get; set; }

        /// <summary>
        /// 采集频度
        /// </summary>
        [Column("采集频度")]
        [StringLength(20)]
        public string CollectRate { get; set; }
        /// <summary>
        /// 通讯区域
        /// </summary>
        [StringLength(100)]
        public string Code { get; set; }

        /// <summary>
        /// 台账表主键
        /// </summary>
        public int? LedgerID { get; set; }
        /// <summary>
        /// 台账表名称
        /// </summary>
        [StringLength(100)]
        public string LedgerTable { get; set; }
        /// <summary>
        /// 寻址方案ID
        /// </summary>
        public int? AddrSchemeID { get; set; }

        /// <summary>
        /// 在线判断方式 1：数据刷新方式 2：字段方式
        /// </summary>
        [Column("在线判断方式")]
        public int? Online { get; set; }
        /// <summary>
        /// 采集类型
        /// </summary>
        [Column("采集类型")]
        [StringLength(16)]
        public string CollectType { get; set; }

        /// <summary>
        /// MQTT服务地址
        /// </summary>
        [Column("MQTT服务地址")]
        [StringLength(32)]
        public string MQTTAddress { get; set; }
    }
}
