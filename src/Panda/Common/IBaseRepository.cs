using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Panda.Common
{
    /// <summary>
    /// Repository of one entity class, mapped to its table by [Table]/[Column]/[Key] (or the SqlSugar attributes).
    /// </summary>
    public interface IBaseRepository<T> where T : class, new()
    {
        /// <summary>
        /// The stored rows, read when the property is read; changing them saves nothing.
        /// </summary>
        IQueryable<T> TableNoTracking { get; }

        Task<T> GetModelByIdAsync(object id);

        /// <summary>
        /// The first row that matches, or null.
        /// </summary>
        Task<T> GetModelAsync(Expression<Func<T, bool>> predicate);

        Task<List<T>> GetListAsync(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Inserts the entity, sets its identity key, and returns the number of rows written.
        /// </summary>
        Task<int> InsertAsync(T entity);

        Task<int> InsertAsync(List<T> entities);

        /// <summary>
        /// Saves the entity's columns by its key; returns the number of rows changed.
        /// </summary>
        int Update(T entity);

        /// <summary>
        /// Deletes the entity's row by its key; returns the number of rows deleted.
        /// </summary>
        int Delete(T entity);
    }
}
