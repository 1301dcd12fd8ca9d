using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 门禁设备表
    /// </summary>
    [Table("安防_门禁设备表")]
    public class DoorEntity : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [Key]
        [Column("ID")]
        public int ID { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        [Column("编码")]
        [StringLength(50)]
        public string Code { get; set; }

        /// <summary>
        /// 父设备编码
        /// </summary>
        [Column("父设备编码")]
        [StringLength(50)]
        public string ParentCode { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        [Column("设备名称")]
        [StringLength(50)]
        public string Name { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        [Column("序列号")]
        [StringLength(100)]
        public string Serial { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Column("设备类型")]
        [StringLength(50)]
        public string Type { get; set; }

        /// <summary>
        /// 门禁品牌
        /// </summary>
        [Column("门禁品牌")]
        [StringLength(50)]
        public string Brand { get; set; }

        /// <summary>
        /// 设备型号
        /// </summary>
        [Column("设备型号")]
        [StringLength(100)]
        public string Model { get; set; }

        /// <summary>
        /// 接入协议
        /// </summary>
        [Column("接入协议")]
        [StringLength(50)]
        public string Protocol { get; set; }

        /// <summary>
        /// 门禁IP
        /// </summary>
        [Column("门禁IP")]
        [StringLength(50)]
        public string IP { get; set; }

        /// <summary>
        /// 门禁端口
        /// </summary>
        [Column("门禁端口")]
        public int? Port { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        [Column("用户名")]
        [StringLength(100)]
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [Column("密码")]
        [StringLength(100)]
        public string Password { get; set; }

        /// <summary>
        /// 订阅主题
        /// </summary>
        [Column("订阅主题")]
        [StringLength(255)]
        public string SubscribeTopic { get; set; }

        /// <summary>
        /// 发布主题
        /// </summary>
        [Column("发布主题")]
        [StringLength(255)]
        public string PublishTopic { get; set; }


        /// <summary>
        /// 平台地址
        /// </summary>
        [Column("平台地址")]
        [StringLength(50)]
        public string HostUrl { get; set; }

        /// <summary>
        /// 连接Url
        /// </summary>
        [Column("连接Url")]
        [StringLength(255)]
        public string Url { get; set; }

        /// <summary>
        /// 连接ClientID
        /// </summary>
        [Column("连接ClientID")]
        [StringLength(255)]
        public string ClientID { get; set; }



        /// <summary>
        /// 接收端IP
        /// </summary>
        [Column("接收端IP")]
        [StringLength(50)]
        public string ReceiveIP { get; set; }

        /// <summary>
        /// 接收端Port
        /// </summary>
        [Column("接收端Port")]
        public int? ReceivePort { get; set; }

        /// <summary>
        /// IndexCode
        /// </summary>
        [Column("IndexCode")]
        [StringLength(100)]
        public string IndexCode { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        [Column("录入时间")]
        public DateTime? InputTime { get; set; }

        /// <summary>
        /// 状态
        /// 1：正常，0禁用
        /// </summary>
        [Column("状态")]
        public int? Status { get; set; } = 1;

        /// <summary>
        /// 在线判断方式
        /// 0：默认，1:主机类设备，等同于在线
        /// </summary>
        [Column("在线判断方式")]
        public int? OnlineMode { get; set; } = 0;

        /// <summary>
        /// 开关状态
        /// 0：门关，1：门开，-1：未知
        /// </summary>
        [Column("开关状态")]
        public int? OpenStatus { get; set; } = 0;

        /// <summary>
        /// 支持布防
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持布防")]
        public int? SupportDefence { get; set; } = 0;

        /// <summary>
        /// 布防状态:0-撤防,1-布防,-1-未知
        /// </summary>
        [Column("布防状态")]
        public int? DefenceStatus { get; set; } = 0;

        /// <summary>
        /// 支持开关门控制
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持开关门控制")]
        public int? SupportBasicControl { get; set; } = 1;

        /// <summary>
        /// 支持密码开门
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持密码开门")]
        public int? SupportPassword { get; set; } = 0;

        /// <summary>
        /// 支持刷卡开门
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持刷卡开门")]
        public int? SupportCard { get; set; } = 0;

        /// <summary>
        /// 支持按钮开门
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持按钮开门")]
        public int? SupportButton { get; set; } = 0;

        /// <summary>
        /// 支持人脸开门
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持人脸开门")]
        public int? SupportFace { get; set; } = 0;

        /// <summary>
        /// 支持指纹开门
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持指纹开门")]
        public int? SupportFinger { get; set; } = 0;

        /// <summary>
        /// 支持常开常关控制
        /// 0：不支持，1：支持
        /// </summary>
        [Column("支持常开常关控制")]
        public int? SupportNormallyControl { get; set; } = 0;

        /// <summary>
        /// 是否删除
        /// 0：未删除，1：已删除
        /// </summary>
        [Column("是否删除")]
        public int? IsDelete { get; set; } = 0;
    }
}
