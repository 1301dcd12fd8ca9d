// Stand-in for the SqlSugarCore package (not served here): the client. It works through Dapper on the ADO.NET
// provider it is given, with T-SQL: reads load the rows of a table ("SELECT [column] AS [Property], … FROM [table]"),
// writes are parameterised INSERT/UPDATE/DELETE by primary key. Outside a transaction each call opens and closes
// its own connection (writes in a local transaction); between Ado.BeginTran and CommitTran/RollbackTran every call
// runs on the one open connection and transaction.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;

namespace SqlSugar
{
    public class SqlSugarClient : ISqlSugarClient, IAdo, IDisposable
    {
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        private DbConnection tranConnection;
        private DbTransaction transaction;

        /// <summary>
        /// SqlSugar's client is built from a ConnectionConfig that names a DbType, but this stub
        /// takes a provider factory and a connection string and always writes SQL Server syntax
        /// (bracket quoting, SCOPE_IDENTITY), whatever database the factory reaches.
        /// </summary>
        public SqlSugarClient(DbProviderFactory factory, string connectionString)
        {
            this.factory = factory;
            this.connectionString = connectionString;
        }

        public IAdo Ado => this;

        public ISugarQueryable<T> Queryable<T>()
        {
            // Unlike SqlSugar, which turns the query into SQL, every query here reads the whole
            // table and works on the rows in memory.
            return new SugarQueryable<T>(this, () => Load<T>().Select(item => new object[] { item }), new List<Tuple<Func<object[], object>, bool>>());
        }

        public ISugarQueryable<T, T2> Queryable<T, T2>(Expression<Func<T, T2, bool>> joinExpression)
        {
            return Queryable<T>().InnerJoin(joinExpression);
        }

        public IInsertable<T> Insertable<T>(T insertObj) where T : class, new()
        {
            return new Writer<T>(this, new List<T> { insertObj });
        }

        public IInsertable<T> Insertable<T>(List<T> insertObjs) where T : class, new()
        {
            return new Writer<T>(this, insertObjs);
        }

        public IUpdateable<T> Updateable<T>(T updateObj) where T : class, new()
        {
            return new Writer<T>(this, new List<T> { updateObj });
        }

        public IUpdateable<T> Updateable<T>(List<T> updateObjs) where T : class, new()
        {
            return new Writer<T>(this, updateObjs);
        }

        public IDeleteable<T> Deleteable<T>(T deleteObj) where T : class, new()
        {
            return new Writer<T>(this, new List<T> { deleteObj });
        }

        public IDeleteable<T> Deleteable<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            var test = RowLambda.Compile<bool>(expression);
            // SqlSugar sends one DELETE with the condition as its WHERE clause, but here the whole
            // table is loaded and matched in memory, and each match is deleted by primary key, so
            // a type without a key throws even when nothing matches.
            return new Writer<T>(this, null, () => Load<T>().Where(item => test(new object[] { item })).ToList());
        }

        public IStorageable<T> Storageable<T>(List<T> dataList) where T : class, new()
        {
            return new Writer<T>(this, dataList);
        }

        void IAdo.BeginTran()
        {
            if (transaction != null)
            {
                throw new InvalidOperationException("A transaction is already open on this client.");
            }
            tranConnection = Open();
            transaction = tranConnection.BeginTransaction();
        }

        void IAdo.CommitTran()
        {
            if (transaction == null)
            {
                throw new InvalidOperationException("No transaction is open on this client.");
            }
            transaction.Commit();
            Close();
        }

        void IAdo.RollbackTran()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                Close();
            }
        }

        public void Dispose()
        {
            Ado.RollbackTran();
        }

        internal List<T> Load<T>()
        {
            var info = EntityInfo.Get(typeof(T));
            var sql = "SELECT " + string.Join(", ", info.Columns.Select(c => Quote(c.ColumnName) + " AS " + Quote(c.Property.Name))) + " FROM " + Quote(info.TableName);
            return Run((connection, tran) => connection.Query(sql, null, tran)
                .Select(row => (T)info.Materialize((IDictionary<string, object>)row)).ToList(), false);
        }

        /// <summary>
        /// Inserts the entities and sets their identity, when they have one, to the value the database gave.
        /// </summary>
        internal int Insert<T>(IEnumerable<T> items)
        {
            var info = EntityInfo.Get(typeof(T));
            var columns = info.Columns.Where(c => !c.IsIdentity).ToList();
            var sql = "INSERT INTO " + Quote(info.TableName) + " (" + string.Join(", ", columns.Select(c => Quote(c.ColumnName)))
                + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            var identity = info.Identity;
            return Run((connection, tran) =>
            {
                int count = 0;
                foreach (var item in items)
                {
                    var args = Parameters(item, columns, "p");
                    if (identity == null)
                    {
                        count += connection.Execute(sql, args, tran);
                        continue;
                    }
                    var id = connection.ExecuteScalar(sql + "; SELECT SCOPE_IDENTITY();", args, tran);
                    // Writing the database's identity back into each entity differs from SqlSugar,
                    // whose insert ExecuteCommand leaves the entity untouched.
                    identity.Property.SetValue(item, EntityInfo.ConvertValue(id, identity.Property.PropertyType));
                    count++;
                }
                return count;
            }, true);
        }

        internal int Update<T>(IEnumerable<T> items)
        {
            var info = EntityInfo.Get(typeof(T));
            var keys = KeysOf(info);
            var columns = info.Columns.Where(c => !c.IsPrimaryKey && !c.IsIdentity && !c.IsOnlyIgnoreUpdate).ToList();
            var sql = "UPDATE " + Quote(info.TableName) + " SET " + string.Join(", ", columns.Select((c, i) => Quote(c.ColumnName) + " = @p" + i))
                + " WHERE " + KeyCondition(keys);
            return Run((connection, tran) => items.Sum(item =>
            {
                var args = Parameters(item, columns, "p");
                args.AddDynamicParams(Parameters(item, keys, "k"));
                return connection.Execute(sql, args, tran);
            }), true);
        }

        internal int Delete<T>(IEnumerable<T> items)
        {
            var info = EntityInfo.Get(typeof(T));
            var keys = KeysOf(info);
            var sql = "DELETE FROM " + Quote(info.TableName) + " WHERE " + KeyCondition(keys);
            return Run((connection, tran) => items.Sum(item => connection.Execute(sql, Parameters(item, keys, "k"), tran)), true);
        }

        /// <summary>
        /// Updates each item that matches a stored row on the given properties (taking that row's key), and inserts the others.
        /// </summary>
        internal int Store<T>(List<T> items, List<PropertyInfo> match)
        {
            var keys = KeysOf(EntityInfo.Get(typeof(T)));
            return Run((connection, tran) =>
            {
                var stored = Load<T>();
                var updates = new List<T>();
                var inserts = new List<T>();
                foreach (var item in items)
                {
                    var found = stored.FirstOrDefault(row => match.All(p => Equals(p.GetValue(row), p.GetValue(item))));
                    if (found == null)
                    {
                        inserts.Add(item);
                        continue;
                    }
                    keys.ForEach(k => k.Property.SetValue(item, k.Property.GetValue(found)));
                    updates.Add(item);
                }
                return Update(updates) + Insert(inserts);
            }, true);
        }

        /// <summary>
        /// Runs work on the open transaction, or else on a connection of its own (in a local transaction when it writes).
        /// </summary>
        private TResult Run<TResult>(Func<DbConnection, DbTransaction, TResult> work, bool write)
        {
            if (transaction != null)
            {
                return work(tranConnection, transaction);
            }
            using (var connection = Open())
            {
                if (!write)
                {
                    return work(connection, null);
                }
                transaction = connection.BeginTransaction();
                tranConnection = connection;
                try
                {
                    var result = work(connection, transaction);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    transaction.Dispose();
                    transaction = null;
                    tranConnection = null;
                }
            }
        }

        private DbConnection Open()
        {
            var connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }

        private void Close()
        {
            transaction.Dispose();
            tranConnection.Dispose();
            transaction = null;
            tranConnection = null;
        }

        private static List<EntityColumn> KeysOf(EntityInfo info)
        {
            var keys = info.Keys;
            if (keys.Count == 0)
            {
                throw new InvalidOperationException(info.Type.Name + " has no primary key.");
            }
            return keys;
        }

        private static string KeyCondition(List<EntityColumn> keys)
        {
            return string.Join(" AND ", keys.Select((k, i) => Quote(k.ColumnName) + " = @k" + i));
        }

        private static DynamicParameters Parameters(object item, List<EntityColumn> columns, string prefix)
        {
            var args = new DynamicParameters();
            for (int i = 0; i < columns.Count; i++)
            {
                args.Add(prefix + i, columns[i].Property.GetValue(item));
            }
            return args;
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }

    /// <summary>
    /// Insertable, Updateable, Deleteable and Storageable over a list of entities.
    /// </summary>
    internal sealed class Writer<T> : IInsertable<T>, IUpdateable<T>, IDeleteable<T>, IStorageable<T>
    {
        private readonly SqlSugarClient client;
        private readonly List<T> items;
        private readonly Func<List<T>> find;
        private List<PropertyInfo> match;

        public Writer(SqlSugarClient client, List<T> items, Func<List<T>> find = null)
        {
            this.client = client;
            this.items = items;
            this.find = find;
        }

        int IInsertable<T>.ExecuteCommand()
        {
            return client.Insert(items);
        }

        Task<int> IInsertable<T>.ExecuteCommandAsync()
        {
            // The insert runs synchronously and the task is already finished when it is returned,
            // unlike SqlSugar's asynchronous call.
            return Task.FromResult(client.Insert(items));
        }

        Task<int> IInsertable<T>.ExecuteReturnIdentityAsync()
        {
            client.Insert(items);
            var identity = EntityInfo.Get(typeof(T)).Identity;
            return Task.FromResult(identity == null || items.Count == 0 ? 0 : Convert.ToInt32(identity.Property.GetValue(items[0])));
        }

        int IUpdateable<T>.ExecuteCommand()
        {
            return client.Update(items);
        }

        Task<int> IUpdateable<T>.ExecuteCommandAsync()
        {
            return Task.FromResult(client.Update(items));
        }

        int IDeleteable<T>.ExecuteCommand()
        {
            return client.Delete(find == null ? items : find());
        }

        IStorageable<T> IStorageable<T>.WhereColumns(Expression<Func<T, object>> columns)
        {
            var body = columns.Body is UnaryExpression convert ? convert.Operand : columns.Body;
            var members = body is NewExpression anonymous ? anonymous.Arguments : new[] { body }.ToList().AsReadOnly();
            match = members.Select(m => (PropertyInfo)((MemberExpression)m).Member).ToList();
            return this;
        }

        int IStorageable<T>.ExecuteCommand()
        {
            return client.Store(items, match ?? EntityInfo.Get(typeof(T)).Keys.Select(k => k.Property).ToList());
        }
    }
}
