namespace Panda.Common
{
    /// <summary>
    /// Paging and sorting of a query.
    /// </summary>
    public class Q_Base
    {
        /// <summary>
        /// 页码, from 1
        /// </summary>
        public int pageIndex { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int pageSize { get; set; }

        /// <summary>
        /// 排序, e.g. "编码 desc"
        /// </summary>
        public string sortFieldsAndDirection { get; set; }

        /// <summary>
        /// 是否返回全部 (unpaged)
        /// </summary>
        public bool isAll { get; set; }
    }
}
