/*
 * Base columns for SqlSugar entities: a non-nullable delete flag and a record time set to local
 * time at construction.
 */
using System;
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{
    public class SugarBaseEntity
    {
        [SugarColumn(ColumnName = "是否删除", IsNullable = false)]
        public bool IsDel { get; set; }

        [SugarColumn(ColumnName = "录入时间", IsNullable = false)]
        public DateTime RecordTime { get; set; }=DateTime.Now;
    }
}
