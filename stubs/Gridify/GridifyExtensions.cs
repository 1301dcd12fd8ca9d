// Stand-in for the Gridify package (not served here): ApplyOrdering, the one member its callers use.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Gridify
{
    /// <summary>
    /// Maps query names to members. Callers pass none; the ordering names properties directly.
    /// </summary>
    public interface IGridifyMapper<T>
    {
    }

    public static class GridifyExtensions
    {
        /// <summary>
        /// Orders by "name [asc|desc], …": property names, case-insensitive, ascending when no direction is given.
        /// </summary>
        public static IQueryable<T> ApplyOrdering<T>(this IQueryable<T> query, string orderBy, IGridifyMapper<T> mapper = null, bool startWithThenBy = false)
        {
            if (string.IsNullOrWhiteSpace(orderBy))
            {
                return query;
            }
            bool first = !startWithThenBy;
            foreach (var field in orderBy.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = field.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                var property = typeof(T).GetProperty(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException("Unknown property '" + words[0] + "' in ordering '" + orderBy + "'");
                var item = Expression.Parameter(typeof(T), "x");
                var key = Expression.Lambda(Expression.Property(item, property), item);
                var method = (first ? "OrderBy" : "ThenBy") + (descending ? "Descending" : "");
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(key)));
                first = false;
            }
            return query;
        }
    }
}
