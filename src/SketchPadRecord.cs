/*
 * Logs operations on sketchpads through SqlSugar. Each record requires an order number, work
 * number, board name and operation type, and adds an optional remark and a delete flag.
 */
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    [SugarTable("组态_画板操作记录表")]
    public class SketchPadRecord
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        [SugarColumn(ColumnName = "订单编号")]
        [Required]
        public string OrderNo { get; set; }

        [SugarColumn(ColumnName = "工号")]
        [Required]
        public string WorkNo { get; set; }

        [SugarColumn(ColumnName = "画板名称")]
        [Required]
        public string SketchpadName { get; set; }

        [SugarColumn(ColumnName = "操作类型")]
        [Required]
        public string OperationType { get; set; }

        [SugarColumn(ColumnName = "描述")]
        public string Remark { get; set; }

        [SugarColumn(ColumnName = "是否删除")]
        public bool IsDelete { get; set; }

        /// <summary>
        /// The operation time defaults to the local clock when the object is constructed, not when
        /// it is saved.
        /// </summary>
        [SugarColumn(ColumnName = "操作时间")]
        public DateTime CreateTime { get; set; } = DateTime.Now;
    }
}
