using Panda.ConfCenter;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Panda.Common
{
    /// <summary>
    /// SQL on the workflow database through Dapper: rows as a DataTable or mapped to T, paging,
    /// counting, several result sets, transactions and catalog probes.
    /// </summary>
    public interface IDapperService
    {
        /// <summary>
        /// The rows as a DataTable; DBType.Read runs it on the read database when one is set.
        /// </summary>
        Task<DataTable> QueryAsync(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, DBType? dbType = null);

        Task<IEnumerable<T>> QueryAsync<T>(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null);

        Task<T> QueryFirstOrDefaultAsync<T>(string sql, object param = null);

        /// <summary>
        /// The number of rows the SELECT returns.
        /// </summary>
        Task<int> QueryCountAsync(string sql, object param = null);

        /// <summary>
        /// Page pageIndex (from 1) of the SELECT ordered by orderBy, with the total row count.
        /// </summary>
        Task<PagedList<T>> QueryPageAsync<T>(string sql, string orderBy, int pageIndex, int pageSize, object param = null);

        /// <summary>
        /// The page that query names (pageIndex, pageSize, sortFieldsAndDirection).
        /// </summary>
        Task<PagedList<T>> QueryPageAsync<T>(string sql, Q_Base query, object param = null);

        /// <summary>
        /// One list for each result set of a batch of SELECTs.
        /// </summary>
        Task<(IEnumerable<T1> list1, IEnumerable<T2> list2)> QueryMultipeAsync<T1, T2>(string sql, object param = null);

        Task<(IEnumerable<T1> list1, IEnumerable<T2> list2, IEnumerable<T3> list3)> QueryMultipeAsync<T1, T2, T3>(string sql, object param = null);

        Task<(IEnumerable<T1> list1, IEnumerable<T2> list2, IEnumerable<T3> list3, IEnumerable<T4> list4, IEnumerable<T5> list5)> QueryMultipeAsync<T1, T2, T3, T4, T5>(string sql, object param = null);

        DataTable Query(string sql, object param = null);

        IEnumerable<T> Query<T>(string sql, object param = null);

        T QueryFirstOrDefault<T>(string sql, object param = null);

        /// <summary>
        /// Runs the statements in one transaction and returns the rows they affected.
        /// </summary>
        Task<int> ExecuteTransactionAsync(string sql, object param = null);

        /// <summary>
        /// The columns of a table, with their data types.
        /// </summary>
        Task<IEnumerable<TableColumns>> GetColumns(string tableName);

        /// <summary>
        /// The rows the statement affected.
        /// </summary>
        Task<int> ExecuteAsync(string sql, object param = null);

        Task<T> ExecuteScalarAsync<T>(string sql, object param = null);

        Task<bool> ExistTable(string tableName);

        Task<bool> ExistColumn(string tableName, string columnName);

        /// <summary>
        /// Of the comma list columnNames, the comma list of those the table has, or with
        /// returnMissing those it lacks; "" when there are none.
        /// </summary>
        Task<string> ExistColumns(string tableName, string columnNames, bool returnMissing = false);

        /// <summary>
        /// The SELECT cut to page pageIndex (from 1) in the order orderBy, in the paging syntax
        /// of dbType (by default ConfigHelper.WorkflowDbType). The result can stand as a
        /// subquery.
        /// </summary>
        string GetPageSql(string sql, string orderBy, int pageIndex, int pageSize, DBType? dbType = null);
    }
}
