using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Panda.Common
{
    /// <summary>
    /// Repository of one SqlSugar entity class. The repositories of a scope share one client, so
    /// UseTranAsync covers the writes of all of them.
    /// </summary>
    public interface ISqlSugarRepository<T> where T : class, new()
    {
        Task<T> GetByIdAsync(object id);

        Task<List<T>> GetListAsync(Expression<Func<T, bool>> whereExpression);

        /// <summary>
        /// The first row that matches, or null.
        /// </summary>
        Task<T> GetEntityAsync(Expression<Func<T, bool>> whereExpression);

        bool IsAny(Expression<Func<T, bool>> whereExpression);

        Task<bool> InsertAsync(T insertObj);

        Task<bool> InsertRangeAsync(List<T> insertObjs);

        Task<bool> UpdateAsync(T updateObj);

        Task<bool> DeleteAsync(T deleteObj);

        Task<bool> DeleteAsync(Expression<Func<T, bool>> whereExpression);

        /// <summary>
        /// Runs action in a transaction: committed when it completes (Data true), rolled back when it
        /// throws (Data false, the exception is not passed on).
        /// </summary>
        Task<DbResult<bool>> UseTranAsync(Func<Task> action);
    }
}
