/*
 * Generic data access for one entity type over the SqlSugar client: reads by key or condition,
 * writes that return whether any row changed, and a transaction wrapper. The client is registered
 * scoped, so repositories of one request share it, and calls through it inside UseTranAsync join
 * that transaction.
 */
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Panda.Common
{
    public class SqlSugarRepository<T> : ISqlSugarRepository<T> where T : class, new()
    {
        private readonly ISqlSugarClient _db;

        public SqlSugarRepository(ISqlSugarClient db)
        {
            _db = db;
        }

        public Task<T> GetByIdAsync(object id)
        {
            return _db.Queryable<T>().InSingleAsync(id);
        }

        public Task<List<T>> GetListAsync(Expression<Func<T, bool>> whereExpression)
        {
            return _db.Queryable<T>().Where(whereExpression).ToListAsync();
        }

        public Task<T> GetEntityAsync(Expression<Func<T, bool>> whereExpression)
        {
            return _db.Queryable<T>().Where(whereExpression).FirstAsync();
        }

        public bool IsAny(Expression<Func<T, bool>> whereExpression)
        {
            return _db.Queryable<T>().Where(whereExpression).Any();
        }

        public async Task<bool> InsertAsync(T insertObj)
        {
            // True when at least one row was affected; zero affected rows gives false, not an
            // exception.
            return await _db.Insertable(insertObj).ExecuteCommandAsync() > 0;
        }

        public async Task<bool> InsertRangeAsync(List<T> insertObjs)
        {
            return await _db.Insertable(insertObjs).ExecuteCommandAsync() > 0;
        }

        public async Task<bool> UpdateAsync(T updateObj)
        {
            return await _db.Updateable(updateObj).ExecuteCommandAsync() > 0;
        }

        public Task<bool> DeleteAsync(T deleteObj)
        {
            // The delete runs synchronously and its result is wrapped in a finished task, so
            // awaiting it frees no thread.
            return Task.FromResult(_db.Deleteable(deleteObj).ExecuteCommand() > 0);
        }

        public Task<bool> DeleteAsync(Expression<Func<T, bool>> whereExpression)
        {
            return Task.FromResult(_db.Deleteable(whereExpression).ExecuteCommand() > 0);
        }

        public async Task<DbResult<bool>> UseTranAsync(Func<Task> action)
        {
            _db.Ado.BeginTran();
            try
            {
                await action();
                _db.Ado.CommitTran();
                return new DbResult<bool> { Data = true };
            }
            catch (Exception)
            {
                // Any exception from the action or the commit is rolled back and swallowed;
                // callers learn of failure only from Data being false.
                _db.Ado.RollbackTran();
                return new DbResult<bool> { Data = false };
            }
        }
    }
}
