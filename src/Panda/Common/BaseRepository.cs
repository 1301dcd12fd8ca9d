/*
 * Each member builds one SqlSugar query or command for T on the injected client and runs it; reads
 * select by primary key or predicate, and writes return the number of affected rows.
 */
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Panda.Common
{
    /// <summary>
    /// IBaseRepository on the scope's SqlSugar client, so its writes join the client's open transaction.
    /// Repositories with queries of their own derive from it.
    /// </summary>
    public class BaseRepository<T> : IBaseRepository<T> where T : class, new()
    {
        public BaseRepository(ISqlSugarClient db)
        {
            Db = db;
        }

        protected ISqlSugarClient Db { get; }

        /// <summary>
        /// Loads the whole table into a list first, so any LINQ applied to this property runs in
        /// memory over every row, not in SQL.
        /// </summary>
        public IQueryable<T> TableNoTracking => Db.Queryable<T>().ToList().AsQueryable();

        public Task<T> GetModelByIdAsync(object id)
        {
            // InSingleAsync looks the row up by the entity's primary key column.
            return Db.Queryable<T>().InSingleAsync(id);
        }

        public Task<T> GetModelAsync(Expression<Func<T, bool>> predicate)
        {
            return Db.Queryable<T>().Where(predicate).FirstAsync();
        }

        public Task<List<T>> GetListAsync(Expression<Func<T, bool>> predicate)
        {
            return Db.Queryable<T>().Where(predicate).ToListAsync();
        }

        public Task<int> InsertAsync(T entity)
        {
            return Db.Insertable(entity).ExecuteCommandAsync();
        }

        public Task<int> InsertAsync(List<T> entities)
        {
            return Db.Insertable(entities).ExecuteCommandAsync();
        }

        public int Update(T entity)
        {
            // Update and Delete run synchronously and match the row by the entity's primary key.
            return Db.Updateable(entity).ExecuteCommand();
        }

        public int Delete(T entity)
        {
            return Db.Deleteable(entity).ExecuteCommand();
        }
    }
}
