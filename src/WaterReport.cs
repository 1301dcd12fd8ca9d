using SqlSugar;
using System;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 水质化验报告
    /// </summary>
    [SugarTable("监控_原水_水质化验报告表")]
    public class WaterReport : SugarBaseEntity
    {
        /// <summary>
        /// id
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 采样类型
        /// </summary>
        [SugarColumn(ColumnName = "采样类型")]
        public string Type { get; set; }
        /// <summary>
        /// 采样地点
        /// </summary>
        [SugarColumn(ColumnName = "采样地点")]
        public string Address { get; set; }
        /// <summary>
        /// 报告编码
        /// </summary>
        [SugarColumn(ColumnName = "报告编码")]
        public string Code { get; set; }
        /// <summary>
        /// 报告名称
        /// </summary>
        [SugarColumn(ColumnName = "报告名称")]
        public string Name { get; set; }
        /// <summary>
        /// 检测单位
        /// </summary>
        [SugarColumn(ColumnName = "检测单位")]
        public string Unit { get; set; }
        /// <summary>
        /// 检测结果
        /// </summary>
        [SugarColumn(ColumnName = "检测结果")]
        public string Result { get; set; }

        /// <summary>
        /// 报告文件
        /// </summary>
        [SugarColumn(ColumnName = "报告文件")]
        public string ReportFile { get; set; }
        /// <summary>
        /// 检测月份
        /// </summary>
        [SugarColumn(ColumnName = "检测月份")]
        public string Time { get; set; }

    }


}
