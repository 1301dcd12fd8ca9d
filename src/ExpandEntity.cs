using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 带数据表名称参数的通用方法参数
    /// </summary>
    public class TableInfo
    {
        /// <summary>
        /// 表名
        /// </summary>
        [Required]
        public string tableName { get; set; }
        /// <summary>
        /// 表字段名列表，与表值列表一一对应
        /// </summary>
        [Required]
        public List<TableValue> tableValues { get; set; }
    }

    /// <summary>
    /// Like TableInfo, plus a key and a value. For the strings, [Required] also rejects empty text.
    /// An empty tableValues list still passes; only null fails.
    /// </summary>
    public class UpdateTableInfo
    {
        /// <summary>
        /// 表名
        /// </summary>
        [Required]
        public string tableName { get; set; }
        /// <summary>
        /// 待修改的KEY
        /// </summary>
        [Required]
        public string key { get; set; }
        /// <summary>
        /// 待修改的Value
        /// </summary>
        [Required]
        public string value { get; set; }
        /// <summary>
        /// 表字段名列表，与表值列表一一对应
        /// </summary>
        [Required]
        public List<TableValue> tableValues { get; set; }
    }

    /// <summary>
    /// 数据表新增记录字段名和值
    /// </summary>
    public class TableValue
    {
        public TableValue()
        {
            // Empty strings rather than null, so an unset pair never holds null.
            FieldName = "";
            FieldValue = "";
        }

        public TableValue(string fieldName, string fieldValue)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
        }

        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// 字段值
        /// </summary>
        public string FieldValue { get; set; }
    }
}
