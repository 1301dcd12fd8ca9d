using System.Collections.Generic;
using System.Linq;

namespace Panda.Common
{
    /// <summary>
    /// One page of a list, with the page's place in the whole.
    /// </summary>
    public class PagedList<T>
    {
        public PagedList()
        {
            list = new List<T>();
        }

        /// <summary>
        /// Takes page pageIndex (from 1) of the whole list.
        /// </summary>
        public PagedList(IList<T> source, int pageIndex, int pageSize)
            : this(source.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList(), pageIndex, pageSize, source.Count)
        {
        }

        /// <summary>
        /// Wraps a page already taken. isAll says the list is everything, one page however
        /// large; message is not kept.
        /// </summary>
        public PagedList(IList<T> list, int pageIndex, int pageSize, int totalCount, bool isAll = false, string message = "")
        {
            this.list = list == null ? new List<T>() : new List<T>(list);
            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalCount = totalCount;
            if (isAll)
            {
                TotalPages = 1;
            }
        }

        public List<T> list { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TotalCount { get; set; }

        private int? totalPages;

        /// <summary>
        /// As set, else the pages TotalCount fills at PageSize.
        /// </summary>
        public int TotalPages
        {
            get => totalPages ?? (PageSize > 0 ? (TotalCount + PageSize - 1) / PageSize : 0);
            set => totalPages = value;
        }
    }

    public static class PagedListExtensions
    {
        /// <summary>
        /// Page pageIndex (from 1) of an in-memory sequence.
        /// </summary>
        public static PagedList<T> Page<T>(this IEnumerable<T> source, int pageIndex, int pageSize)
        {
            return new PagedList<T>(source.ToList(), pageIndex, pageSize);
        }
    }
}
