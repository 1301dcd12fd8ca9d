// Stand-in for the SqlSugarCore package (not served here): the client's interfaces, with the members the callers use.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SqlSugar
{
    public interface ISqlSugarClient
    {
        IAdo Ado { get; }

        ISugarQueryable<T> Queryable<T>();

        /// <summary>
        /// Two tables joined (inner) on the given condition.
        /// </summary>
        ISugarQueryable<T, T2> Queryable<T, T2>(Expression<Func<T, T2, bool>> joinExpression);

        IInsertable<T> Insertable<T>(T insertObj) where T : class, new();

        IInsertable<T> Insertable<T>(List<T> insertObjs) where T : class, new();

        IUpdateable<T> Updateable<T>(T updateObj) where T : class, new();

        IUpdateable<T> Updateable<T>(List<T> updateObjs) where T : class, new();

        IDeleteable<T> Deleteable<T>(T deleteObj) where T : class, new();

        IDeleteable<T> Deleteable<T>(Expression<Func<T, bool>> expression) where T : class, new();

        /// <summary>
        /// Inserts the rows that match no stored row on the WhereColumns, and updates those that do.
        /// </summary>
        IStorageable<T> Storageable<T>(List<T> dataList) where T : class, new();
    }

    /// <summary>
    /// The client's transaction. While it is open every read and write of the client runs in it.
    /// </summary>
    public interface IAdo
    {
        void BeginTran();

        void CommitTran();

        void RollbackTran();
    }

    public interface IInsertable<T>
    {
        int ExecuteCommand();

        Task<int> ExecuteCommandAsync();

        Task<int> ExecuteReturnIdentityAsync();
    }

    public interface IUpdateable<T>
    {
        int ExecuteCommand();

        Task<int> ExecuteCommandAsync();
    }

    public interface IDeleteable<T>
    {
        int ExecuteCommand();
    }

    public interface IStorageable<T>
    {
        IStorageable<T> WhereColumns(Expression<Func<T, object>> columns);

        int ExecuteCommand();
    }

    public interface ISugarQueryable<T>
    {
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);

        ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);

        /// <summary>
        /// Loads a [Navigate] child list; the lambda may filter and order it (x => x.Items.Where(…).OrderBy(…).ToList()).
        /// </summary>
        ISugarQueryable<T> Includes<TReturn1>(Expression<Func<T, List<TReturn1>>> include1);

        /// <summary>
        /// Orders by "name [asc|desc], …", names being column or property names.
        /// </summary>
        ISugarQueryable<T> OrderBy(string orderByFields);

        ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression);

        ISugarQueryable<T> Distinct();

        ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression);

        ISugarQueryable<T, T2> InnerJoin<T2>(Expression<Func<T, T2, bool>> joinExpression);

        T First();

        Task<T> FirstAsync();

        /// <summary>
        /// The row whose primary key is pkValue, or null.
        /// </summary>
        Task<T> InSingleAsync(object pkValue);

        bool Any();

        List<T> ToList();

        Task<List<T>> ToListAsync();

        Task<int> CountAsync();

        /// <summary>
        /// One page (pageIndex from 1) of the rows; totalNumber gets the count of all of them.
        /// </summary>
        Task<List<T>> ToPageListAsync(int pageIndex, int pageSize, RefAsync<int> totalNumber);
    }

    public interface ISugarQueryable<T, T2> : ISugarQueryable<T>
    {
        new ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression);

        ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression);

        new ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);

        ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression);

        ISugarQueryable<T, T2> OrderByDescending(Expression<Func<T, T2, object>> expression);

        ISugarQueryable<T, T2, T3> LeftJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression);

        ISugarQueryable<T, T2, T3> InnerJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression);

        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression);
    }

    public interface ISugarQueryable<T, T2, T3> : ISugarQueryable<T>
    {
        ISugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, T3, bool>> expression);

        new ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);

        ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, T3, bool>> expression);

        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression);
    }
}
