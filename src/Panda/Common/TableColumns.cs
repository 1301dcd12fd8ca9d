namespace Panda.Common
{
    /// <summary>
    /// A column of a table, as IDapperService.GetColumns lists it.
    /// </summary>
    public class TableColumns
    {
        /// <summary>
        /// 列名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 数据类型, e.g. varchar, geometry
        /// </summary>
        public string type { get; set; }
    }
}
