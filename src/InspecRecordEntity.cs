/*
 * Maps one inspection result to the SqlSugar table 巡检_记录表. Unlike the other SqlSugar entities
 * here, it has no base class. The value is kept as a string, pass or fail as a bool, and the
 * record time as a string rather than a DateTime.
 */
using SqlSugar;

namespace Panda.Monitor.ApplicationCore
{/// <summary>
/// 巡检记录
/// </summary>
    [SugarTable("巡检_记录表")]
    public class InspecRecordEntity
    {
        /// <summary>
        /// IsIdentity lets the database assign ID on insert, so a value set before insert is not
        /// the one stored.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }
        /// <summary>
        /// 方案ID
        /// </summary>
        [SugarColumn(ColumnName = "方案ID")]
        public int SchemeId { get; set; }
        /// <summary>
        /// SensorID has no ColumnName, so SqlSugar maps it to a column named SensorID.
        /// </summary>
        public int SensorID { get; set; }
        /// <summary>
        /// 配置ID
        /// </summary>
        [SugarColumn(ColumnName = "配置ID")]
        public int SettingID { get; set; }
        /// <summary>
        /// Code likewise maps to a column named Code.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 实时值
        /// </summary>
        [SugarColumn(ColumnName = "值")]
        public string Value { get; set; }
        /// <summary>
        /// 巡检结果
        /// </summary>
        [SugarColumn(ColumnName = "结果")]
        public bool Result { get; set; }
        /// <summary>
        /// 记录时间
        /// </summary>
        [SugarColumn(ColumnName = "记录时间")]
        public string RecordTime { get; set; }

    }


}
