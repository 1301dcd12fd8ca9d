// Stands in for SqlCommand, SqlParameter and SqlParameterCollection: each command text is translated from
// T-SQL (TSqlTranslator) and run on the connection's SQLite file; parameter values are bound the way the
// stand-in stores them (dates as text 'yyyy-MM-dd HH:mm:ss.fff', bit as 0/1).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInCommand : DbCommand
    {
        private readonly SqlServerStandInParameterCollection _parameters = new SqlServerStandInParameterCollection();
        private SqlServerStandInConnection _connection;

        public override string CommandText { get; set; } = "";

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SqlServerStandInConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        /// <summary>
        /// The command's Transaction is stored but never used: each statement runs in whatever
        /// transaction its connection has open. SqlCommand throws when the connection has a pending
        /// transaction that is not assigned to the command.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel does nothing here; SqlCommand asks the server to stop the running command.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Prepare does nothing here, unlike SqlCommand, which prepares the statement on the
        /// server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlServerStandInParameter();
        }

        public override int ExecuteNonQuery()
        {
            int affected = 0;
            Run(Translate(), false, CommandBehavior.Default, ref affected);
            return affected;
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            int affected = 0;
            return Run(Translate(), true, behavior, ref affected);
        }

        private List<TSqlStep> Translate()
        {
            if (_connection == null || _connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("ExecuteReader requires an open connection.");
            }
            // StoredProcedure, which SqlCommand runs, throws NotSupportedException here.
            if (CommandType != CommandType.Text)
            {
                throw new NotSupportedException("T-SQL construct not supported by the stand-in: CommandType." + CommandType);
            }
            return TSqlTranslator.Translate(CommandText, new TSqlCatalog(_connection), ParameterKind);
        }

        // Runs the steps in order; the last one answers the reader when one is asked for.
        private SqlServerStandInDataReader Run(List<TSqlStep> steps, bool wantReader, CommandBehavior behavior, ref int affected)
        {
            for (int i = 0; i < steps.Count; i++)
            {
                TSqlStep step = steps[i];
                bool last = wantReader && i == steps.Count - 1;
                if (step.Condition != null)
                {
                    bool holds;
                    using (SqliteCommand command = Inner(step.Condition))
                    {
                        holds = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture) != 0;
                    }
                    List<TSqlStep> branch = holds ? step.Then : step.Else;
                    SqlServerStandInDataReader reader = Run(branch, last, behavior, ref affected);
                    if (last)
                    {
                        return reader ?? Empty(behavior);
                    }
                    continue;
                }
                SqliteCommand inner = Inner(step);
                if (last)
                {
                    return new SqlServerStandInDataReader(inner, inner.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), step.Results,
                        (behavior & CommandBehavior.CloseConnection) != 0 ? _connection : null);
                }
                using (inner)
                {
                    int count = inner.ExecuteNonQuery();
                    affected += Math.Max(count, 0);
                }
            }
            return wantReader ? Empty(behavior) : null;
        }

        // The reader of a batch that selects nothing.
        private SqlServerStandInDataReader Empty(CommandBehavior behavior)
        {
            SqliteCommand inner = Inner(new TSqlStep { Sql = "" });
            return new SqlServerStandInDataReader(inner, inner.ExecuteReader(), new List<TSqlKind[]>(), null);
        }

        private SqliteCommand Inner(TSqlStep step)
        {
            if (step.UsesNumbers)
            {
                _connection.EnsureNumbers();
            }
            if (step.UsesCatalog)
            {
                _connection.EnsureCatalogViews();
            }
            SqliteCommand command = _connection.CreateInnerCommand(step.Sql);
            command.CommandTimeout = CommandTimeout;
            foreach (string name in step.Variables)
            {
                DbParameter parameter = _parameters.Find(name);
                if (parameter != null)
                {
                    command.Parameters.AddWithValue(name, ToSqlite(parameter.Value));
                }
            }
            return command;
        }

        private TSqlKind ParameterKind(string name)
        {
            object value = _parameters.Find(name)?.Value;
            return value == null || value is DBNull ? TSqlKind.Unknown : TSqlKinds.Of(value.GetType());
        }

        internal static object ToSqlite(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return DBNull.Value;
                case DateTime d:
                    return TSqlFunctions.FormatDate(d);
                case DateTimeOffset o:
                    return TSqlFunctions.FormatDate(o.DateTime);
                case bool b:
                    return b ? 1L : 0L;
                case Guid g:
                    return g.ToString().ToUpperInvariant();
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case decimal m:
                    // Decimal values are bound as double, so digits beyond double precision are
                    // rounded, where SqlClient sends them as decimal.
                    return (double)m;
                case char c:
                    return c.ToString();
                case TimeSpan t:
                    return t.ToString("c", CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }
    }

    public sealed class SqlServerStandInParameter : DbParameter
    {
        private string _name = "";

        /// <summary>
        /// DbType and Size are kept but not used when binding, which goes by the value's .NET type
        /// alone. ResetDbType sets String, where SqlParameter infers the type from Value again.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;

        /// <summary>
        /// Direction is only stored: output and return-value parameters are not filled in after the
        /// command runs, as SqlCommand fills them.
        /// </summary>
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName
        {
            get { return _name; }
            set { _name = value ?? ""; }
        }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; } = "";

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public sealed class SqlServerStandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _items = new List<DbParameter>();

        public override int Count => _items.Count;

        public override object SyncRoot => _items;

        internal DbParameter Find(string name)
        {
            int index = IndexOf(name);
            return index < 0 ? null : _items[index];
        }

        public override int Add(object value)
        {
            _items.Add((DbParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            _items.Clear();
        }

        public override bool Contains(object value)
        {
            return _items.Contains((DbParameter)value);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return _items.IndexOf((DbParameter)value);
        }

        public override int IndexOf(string parameterName)
        {
            string name = parameterName.TrimStart('@');
            return _items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            _items.Insert(index, (DbParameter)value);
        }

        public override void Remove(object value)
        {
            _items.Remove((DbParameter)value);
        }

        public override void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            _items.RemoveAt(IndexOf(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return _items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return Find(parameterName);
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _items[index] = value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            _items[IndexOf(parameterName)] = value;
        }
    }
}
