using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 工单配置库表-[工单台账模型配置表]
    /// </summary>	
    [SugarTable("工单台账模型配置表")]
    [Table("工单台账模型配置表")]
    public class AccountModelConfig : BaseEntity
    {
        /// <summary>
        /// Primary key without IsIdentity, so SqlSugar expects Id to be set before insert. It is
        /// long, where the other entities here use int. The remaining properties carry no column
        /// attribute, so their Chinese names are the column names and renaming one changes the
        /// mapping. 顺序 and 是否删除 are nullable, so null is stored apart from 0.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        public string 业务类型 { get; set; }

        /// <summary>
        /// 台账名称
        /// </summary>
        public string 台账名称 { get; set; }

        /// <summary>
        /// 台账表名
        /// </summary>
        public string 台账表名 { get; set; }

        /// <summary>
        /// 台账字段集
        /// </summary>
        public string 台账字段集 { get; set; }

        /// <summary>
        /// 台账添加字段集
        /// </summary>
        public string 台账添加字段集 { get; set; }

        /// <summary>
        /// 台账编辑字段集
        /// </summary>
        public string 台账编辑字段集 { get; set; }

        /// <summary>
        /// 前端显示字段集
        /// </summary>
        public string 前端显示字段集 { get; set; }

        /// <summary>
        /// 手持显示字段集
        /// </summary>
        public string 手持显示字段集 { get; set; }

        /// <summary>
        /// 接口配置
        /// </summary>
        public string 接口配置 { get; set; }

        /// <summary>
        /// 顺序
        /// </summary>
        public Nullable<int> 顺序 { get; set; }

        /// <summary>
        /// 检索字段集
        /// </summary>
        public string 检索字段集 { get; set; }

        /// <summary>
        /// 台账类型
        /// </summary>
        public string 台账类型 { get; set; }

        /// <summary>
        /// 父台账名称
        /// </summary>
        public string 父台账名称 { get; set; }

        /// <summary>
        /// Gis图层
        /// </summary>
        public string Gis图层 { get; set; }

        /// <summary>
        /// 业务反馈名称
        /// </summary>
        public string 业务反馈名称 { get; set; }

        /// <summary>
        /// Scada反馈名称
        /// </summary>
        public string Scada反馈名称 { get; set; }

        /// <summary>
        /// 设备图标
        /// </summary>
        public string 设备图标 { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public Nullable<int> 是否删除 { get; set; }
    }
}
