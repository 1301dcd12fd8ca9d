// Stands in for SqlDataReader: hands on to Microsoft.Data.Sqlite's reader and gives each column the .NET type
// SQL Server would (from the declared column type, else from the T-SQL expression, see TSqlKinds), so that
// Dapper and DataTable.Load see DateTime, int, decimal, double and bool where the SQL Server client gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInDataReader : DbDataReader
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _inner;
        private readonly List<TSqlKind[]> _results;
        private readonly SqlServerStandInConnection _closeWith;
        private int _result;
        private Type[] _types;

        internal SqlServerStandInDataReader(SqliteCommand command, SqliteDataReader inner, List<TSqlKind[]> results, SqlServerStandInConnection closeWith)
        {
            _command = command;
            _inner = inner;
            _results = results;
            _closeWith = closeWith;
        }

        public override int Depth => 0;

        public override int FieldCount => _inner.FieldCount;

        public override bool HasRows => _inner.HasRows;

        public override bool IsClosed => _inner.IsClosed;

        public override int RecordsAffected => _inner.RecordsAffected;

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read()
        {
            return _inner.Read();
        }

        public override bool NextResult()
        {
            _types = null;
            bool next = _inner.NextResult();
            if (next)
            {
                _result++;
            }
            return next;
        }

        public override void Close()
        {
            _inner.Close();
            _command.Dispose();
            _closeWith?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        public override string GetName(int ordinal)
        {
            return _inner.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            return _inner.GetOrdinal(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            // Gives SQLite's type names (the declared column type, or INTEGER, REAL, TEXT or
            // BLOB), not SQL Server's names such as int or nvarchar that SqlDataReader gives.
            return _inner.GetDataTypeName(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            if (_types == null)
            {
                _types = new Type[_inner.FieldCount];
            }
            if (_types[ordinal] == null)
            {
                TSqlKind kind = TSqlKinds.OfTypeName(DeclaredType(ordinal));
                if (kind == TSqlKind.Unknown && _result < _results.Count && _results[_result] != null && ordinal < _results[_result].Length)
                {
                    kind = _results[_result][ordinal];
                }
                if (kind == TSqlKind.Unknown && Native(ordinal) == typeof(long))
                {
                    kind = TSqlKind.Int;
                }
                // When neither a declared type nor the expression gives a kind, the type follows
                // the value stored in the current row, so it can vary with the data. SqlDataReader
                // takes field types from the result's metadata.
                _types[ordinal] = kind == TSqlKind.Unknown ? Native(ordinal) : TSqlKinds.ClrType(kind);
            }
            return _types[ordinal];
        }

        public override object GetValue(int ordinal)
        {
            if (_inner.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }
            object value = _inner.GetValue(ordinal);
            Type type = GetFieldType(ordinal);
            if (value.GetType() == type)
            {
                return value;
            }
            try
            {
                if (type == typeof(DateTime))
                {
                    return value is string s ? TSqlFunctions.ParseDate(s) ?? (object)s : value;
                }
                if (type == typeof(bool))
                {
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
                }
                if (type == typeof(Guid))
                {
                    return Guid.Parse(value.ToString());
                }
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                // A value that will not convert is returned as stored, so GetValue can give a
                // different type than GetFieldType, unlike SqlDataReader.
                return value;
            }
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return _inner.IsDBNull(ordinal);
        }

        /// <summary>
        /// The typed getters convert whatever GetValue gives through Convert, so GetInt32 on a
        /// decimal column rounds. SqlDataReader throws InvalidCastException when the getter does
        /// not match the column's type.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override DateTime GetDateTime(int ordinal)
        {
            object value = GetValue(ordinal);
            return value is string s ? TSqlFunctions.ParseDate(s) ?? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int ordinal)
        {
            object value = GetValue(ordinal);
            return value is Guid g ? g : Guid.Parse(value.ToString());
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override string GetString(int ordinal)
        {
            return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        // The schema DataTable.Load reads: names and types only, no keys, as SQL Server's reader gives without KeyInfo.
        public override DataTable GetSchemaTable()
        {
            var table = new DataTable("SchemaTable");
            table.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            table.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            table.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            table.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            table.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            table.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            table.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
            for (int i = 0; i < FieldCount; i++)
            {
                // Every column is reported as nullable with size -1, where SqlDataReader reports
                // each column's own nullability and size.
                table.Rows.Add(GetName(i), i, -1, GetFieldType(i), true, false, false);
            }
            return table;
        }

        // The declared type of a table column; without one Microsoft.Data.Sqlite names the storage class of the value.
        private string DeclaredType(int ordinal)
        {
            try
            {
                string name = _inner.GetDataTypeName(ordinal);
                return name == "INTEGER" || name == "REAL" || name == "TEXT" || name == "BLOB" ? null : name;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        // The storage class of the first row's value; a NULL there (reported as BLOB) tells nothing.
        private Type Native(int ordinal)
        {
            try
            {
                Type type = _inner.GetFieldType(ordinal);
                return type == typeof(byte[]) && _inner.GetDataTypeName(ordinal) == "BLOB" ? typeof(object) : type;
            }
            catch (InvalidOperationException)
            {
                return typeof(object);
            }
        }
    }
}
