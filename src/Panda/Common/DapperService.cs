/*
 * Runs SQL through Dapper and hands back rows as a DataTable, as mapped lists, as single values or
 * as paged lists. Every method wraps its connection in a using block, so results must be fully
 * read before returning, and they are: DataTable.Load and Dapper's default buffered reads pull
 * every row first. Paging runs QueryCountAsync on the SELECT, then the SQL that GetPageSql builds.
 * ExistColumn and ExistColumns build on GetColumns, which reads INFORMATION_SCHEMA.
 */
using Dapper;
using Panda.ConfCenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Common
{
    /// <summary>
    /// IDapperService on connections of ConfigHelper.DbProviderFactory. Each call opens its
    /// own connection, unless it is given a transaction, whose connection it uses.
    /// </summary>
    public class DapperService : IDapperService
    {
        public async Task<DataTable> QueryAsync(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, DBType? dbType = null)
        {
            // The read database is used only when DBType.Read is asked for and
            // ReadConnectionString is set; any other case makes the same call as the other
            // methods, passing null.
            var read = dbType == DBType.Read && !string.IsNullOrEmpty(ConfigHelper.ReadConnectionString);
            using (var connection = ConfigHelper.CreateConnection(read ? ConfigHelper.ReadConnectionString : null))
            {
                var table = new DataTable();
                // With a transaction, its connection runs the command, and the connection created
                // above is only disposed. Load reads every row before that disposal.
                using (var reader = await (transaction?.Connection ?? connection).ExecuteReaderAsync(sql, param, transaction, commandTimeout))
                {
                    table.Load(reader);
                }
                return table;
            }
        }

        public async Task<IEnumerable<T>> QueryAsync<T>(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                // Dapper buffers the rows by default, so the list is complete before the
                // connection is disposed.
                return await (transaction?.Connection ?? connection).QueryAsync<T>(sql, param, transaction, commandTimeout);
            }
        }

        public async Task<T> QueryFirstOrDefaultAsync<T>(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                return await connection.QueryFirstOrDefaultAsync<T>(sql, param);
            }
        }

        public async Task<int> QueryCountAsync(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                // The SELECT becomes a derived table, so it cannot end in a semicolon. On SQL
                // Server it also cannot carry an ORDER BY without TOP.
                return await connection.ExecuteScalarAsync<int>($"select count(1) from ({sql}) CountTable", param);
            }
        }

        public async Task<PagedList<T>> QueryPageAsync<T>(string sql, string orderBy, int pageIndex, int pageSize, object param = null)
        {
            // The count and the page are two queries on two connections, so rows written between
            // them can make the total disagree with the page.
            var total = await QueryCountAsync(sql, param);
            var list = await QueryAsync<T>(GetPageSql(sql, orderBy, pageIndex, pageSize), param);
            // Example: total 45 with pageSize 20 and pageIndex 3 gives the last 5 rows.
            return new PagedList<T>(list.ToList(), pageIndex, pageSize, total);
        }

        /// <summary>
        /// sortFieldsAndDirection goes in as the ORDER BY text.
        /// </summary>
        public Task<PagedList<T>> QueryPageAsync<T>(string sql, Q_Base query, object param = null)
        {
            return QueryPageAsync<T>(sql, query.sortFieldsAndDirection, query.pageIndex, query.pageSize, param);
        }

        public async Task<(IEnumerable<T1> list1, IEnumerable<T2> list2)> QueryMultipeAsync<T1, T2>(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            using (var reader = await connection.QueryMultipleAsync(sql, param))
            {
                // The result sets are read in order, so T1 and T2 must match the order of the
                // SELECTs in the batch.
                return (await reader.ReadAsync<T1>(), await reader.ReadAsync<T2>());
            }
        }

        public async Task<(IEnumerable<T1> list1, IEnumerable<T2> list2, IEnumerable<T3> list3)> QueryMultipeAsync<T1, T2, T3>(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            using (var reader = await connection.QueryMultipleAsync(sql, param))
            {
                return (await reader.ReadAsync<T1>(), await reader.ReadAsync<T2>(), await reader.ReadAsync<T3>());
            }
        }

        public async Task<(IEnumerable<T1> list1, IEnumerable<T2> list2, IEnumerable<T3> list3, IEnumerable<T4> list4, IEnumerable<T5> list5)> QueryMultipeAsync<T1, T2, T3, T4, T5>(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            using (var reader = await connection.QueryMultipleAsync(sql, param))
            {
                return (await reader.ReadAsync<T1>(), await reader.ReadAsync<T2>(), await reader.ReadAsync<T3>(), await reader.ReadAsync<T4>(), await reader.ReadAsync<T5>());
            }
        }

        public DataTable Query(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            using (var reader = connection.ExecuteReader(sql, param))
            {
                var table = new DataTable();
                // The table is filled before the reader and connection are disposed, so the caller
                // gets it detached.
                table.Load(reader);
                return table;
            }
        }

        public IEnumerable<T> Query<T>(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                // Buffered by default, so the returned enumerable stays valid after the connection
                // closes.
                return connection.Query<T>(sql, param);
            }
        }

        public T QueryFirstOrDefault<T>(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                return connection.QueryFirstOrDefault<T>(sql, param);
            }
        }

        public async Task<int> ExecuteTransactionAsync(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                // The connection is opened here because BeginTransactionAsync needs an open one.
                // If ExecuteAsync throws, disposing the transaction without a commit rolls it
                // back.
                await connection.OpenAsync();
                using (var transaction = await connection.BeginTransactionAsync())
                {
                    var count = await connection.ExecuteAsync(sql, param, transaction);
                    await transaction.CommitAsync();
                    return count;
                }
            }
        }

        public async Task<IEnumerable<TableColumns>> GetColumns(string tableName)
        {
            // Matches TABLE_NAME only, so same-named tables in other schemas add their columns
            // too.
            return await QueryAsync<TableColumns>("select COLUMN_NAME name, DATA_TYPE type from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @tableName", new { tableName });
        }

        public async Task<int> ExecuteAsync(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                return await connection.ExecuteAsync(sql, param);
            }
        }

        public async Task<T> ExecuteScalarAsync<T>(string sql, object param = null)
        {
            using (var connection = ConfigHelper.CreateConnection())
            {
                return await connection.ExecuteScalarAsync<T>(sql, param);
            }
        }

        public async Task<bool> ExistTable(string tableName)
        {
            // True when a table or view of that name exists in any schema.
            return await ExecuteScalarAsync<int>("select count(1) from INFORMATION_SCHEMA.TABLES where TABLE_NAME = @tableName", new { tableName }) > 0;
        }

        public async Task<bool> ExistColumn(string tableName, string columnName)
        {
            return (await GetColumns(tableName)).Any(c => string.Equals(c.name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<string> ExistColumns(string tableName, string columnNames, bool returnMissing = false)
        {
            var columns = (await GetColumns(tableName)).Select(c => c.name).ToList();
            // Example: the table has Id and Name, and columnNames is "id,Age". The result is "id",
            // or "Age" with returnMissing. Names keep the caller's casing and are not trimmed, so
            // " Age" never matches.
            var names = columnNames.Split(',').Where(n => columns.Contains(n, StringComparer.OrdinalIgnoreCase) != returnMissing);
            return string.Join(",", names);
        }

        public string GetPageSql(string sql, string orderBy, int pageIndex, int pageSize, DBType? dbType = null)
        {
            // Both syntaxes give the same rows. Example: pageIndex 3 and pageSize 20 give LIMIT
            // 40,20 on MySQL, or r between 41 and 60 otherwise.
            if ((dbType ?? ConfigHelper.WorkflowDbType) == DBType.MySql)
            {
                return $"select * from ({sql}) PageTable order by {orderBy} limit {(pageIndex - 1) * pageSize},{pageSize}";
            }
            // ROW_NUMBER rather than ORDER BY, so that the page can stand inside a subquery or CTE; callers
            // that wrap the page read its row number as column r (PipeManageService.GetPressureStaticList).
            return $"select * from (select row_number() over(order by {orderBy}) r, * from ({sql}) PageTable) PageResult where r between {(pageIndex - 1) * pageSize + 1} and {pageIndex * pageSize}";
        }
    }
}
