/*
 * Stores named images as binary data in the resource table through SqlSugar, with an
 * auto-increment ID and a soft-delete flag.
 */
using Panda.Common;
using SqlSugar;
using System;

namespace Panda.Monitor.ApplicationCore
{
    [SugarTable("组态_资源表")]
    public class Resource : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// 图片和指标名称
        /// </summary>
        [SugarColumn(ColumnName = "图片名称", IsNullable = false)]
        public string Name { get; set; }

        /// <summary>
        /// 数据以二进制流存储到数据库中
        /// </summary>
        [SugarColumn(ColumnName = "图片二进制流", IsNullable = false)]
        public byte[] Image { get; set; }

        /// <summary>
        /// 是否删除，0表示未删除，1表示删除
        /// </summary>
        [SugarColumn(ColumnName = "是否删除")]
        public bool IsDelete { get; set; }

        /// <summary>
        /// IsOnlyIgnoreUpdate keeps SqlSugar from writing Created on updates, so the time stored at
        /// insert survives later edits. Both timestamps default to the local clock at construction,
        /// so Updated must be reset on each edit to change.
        /// </summary>
        [SugarColumn(ColumnName = "创建时间", IsOnlyIgnoreUpdate = true)]
        public DateTime Created { get; set; } = DateTime.Now;

        [SugarColumn(ColumnName = "编辑时间")]
        public DateTime Updated { get; set; } = DateTime.Now;
    }
}
