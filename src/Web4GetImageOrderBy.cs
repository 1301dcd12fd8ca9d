/*
 * A text label with a list of text/value children, the same shape as PathFiles.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class Web4GetImageOrderByFileItem
    {
        /// <summary>
        /// 目录名
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 目录列表
        /// </summary>
        public List<Web4GetImageOrderByFileChildrenItem> list { get; set; }
        /// <summary>
        /// The constructor creates the list, so a new item has an empty list rather than null,
        /// though the public setter can still replace it.
        /// </summary>
        public Web4GetImageOrderByFileItem()
        {
            this.list = new List<Web4GetImageOrderByFileChildrenItem>();
        }
    }

    public class Web4GetImageOrderByFileChildrenItem
    {
        public string text { get; set; }
        public string value { get; set; }
    }
}
