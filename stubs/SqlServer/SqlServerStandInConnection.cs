// Stands in for SqlConnection: a connection to "the database" that is an SQLite file (Microsoft.Data.Sqlite).
// Connection string keys: Database (the catalog name SQL Server would use), File (the SQLite file) and
// Schema (a T-SQL file run, batch by batch, when the file does not exist yet); relative paths are resolved
// against AppContext.BaseDirectory. Other keys are ignored.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInConnection : DbConnection
    {
        private static readonly object CreateLock = new object();
        private string _connectionString = "";
        private string _database = "";
        private SqliteConnection _inner;
        private bool _hasNumbers;
        private bool _hasCatalogViews;

        public SqlServerStandInConnection()
        {
        }

        public SqlServerStandInConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value ?? "";
                _database = Setting("Database") ?? "";
            }
        }

        public override string Database => _database;

        /// <summary>
        /// DataSource is the full path of the SQLite file, where SqlConnection gives the server
        /// name.
        /// </summary>
        public override string DataSource => ResolvePath(Setting("File"));

        /// <summary>
        /// A fixed version string, not one read from a server.
        /// </summary>
        public override string ServerVersion => "16.00.1000";

        public override ConnectionState State => _inner == null ? ConnectionState.Closed : _inner.State;

        protected override DbProviderFactory DbProviderFactory => SqlServerStandInFactory.Instance;

        internal SqliteConnection Inner => _inner;

        internal SqliteTransaction CurrentTransaction { get; set; }

        /// <summary>
        /// ChangeDatabase only records the new name and works on a closed connection too; the
        /// SQLite file stays the same. SqlConnection switches the open session to another database
        /// and throws when closed.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            _database = databaseName;
        }

        public override void Open()
        {
            if (_inner != null)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            string file = DataSource ?? throw new InvalidOperationException("The connection string names no File.");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            lock (CreateLock)
            {
                bool isNew = !File.Exists(file);
                // Pooling is off, so each Open opens a new SQLite connection, where SqlConnection
                // draws from a pool by default.
                _inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
                _inner.Open();
                TSqlFunctions.Register(_inner, _database);
                Pragma(isNew ? "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;" : "PRAGMA busy_timeout=30000;");
                if (isNew)
                {
                    try
                    {
                        CreateDatabase();
                    }
                    catch
                    {
                        Close();
                        File.Delete(file);
                        throw;
                    }
                }
            }
        }

        public override void Close()
        {
            CurrentTransaction = null;
            _inner?.Dispose();
            _inner = null;
            _hasNumbers = false;
            _hasCatalogViews = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The requested isolation level is ignored and the SQLite transaction starts at once
        /// rather than deferred, whereas SqlConnection applies the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            CurrentTransaction = _inner.BeginTransaction(false);
            return new SqlServerStandInTransaction(this, CurrentTransaction);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerStandInCommand { Connection = this };
        }

        // master..spt_values (type 'P': the numbers 0 to 2047), a temporary table of this connection; its text compares without case.
        internal void EnsureNumbers()
        {
            if (!_hasNumbers)
            {
                Pragma("CREATE TEMP TABLE IF NOT EXISTS spt_values (name TEXT COLLATE NOCASE, number INTEGER, type TEXT COLLATE NOCASE, low INTEGER, high INTEGER, status INTEGER);" +
                       "INSERT INTO temp.spt_values (number, type, status) WITH RECURSIVE n(x) AS (SELECT 0 UNION ALL SELECT x + 1 FROM n WHERE x < 2047) " +
                       "SELECT x, 'P', 0 FROM n WHERE NOT EXISTS (SELECT 1 FROM temp.spt_values);");
                _hasNumbers = true;
            }
        }

        // The catalog views the T-SQL asks (INFORMATION_SCHEMA.TABLES/COLUMNS, sys.objects/tables/columns, sysobjects,
        // syscolumns) as temporary views over SQLite's own catalog; object_id is the table's rowid in sqlite_master.
        // The stand-in's own tables (msdb_…, tsql_…) are left out.
        internal void EnsureCatalogViews()
        {
            if (!_hasCatalogViews)
            {
                Pragma("CREATE TEMP VIEW IF NOT EXISTS tsql_sys_objects AS SELECT rowid AS object_id, name COLLATE NOCASE AS name, "
                       + "CASE type WHEN 'view' THEN 'V' ELSE 'U' END COLLATE NOCASE AS type, CASE type WHEN 'view' THEN 'VIEW' ELSE 'USER_TABLE' END COLLATE NOCASE AS type_desc, 1 AS schema_id FROM main.sqlite_master WHERE type IN ('table', 'view') "
                       + "AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE 'msdb!_%' ESCAPE '!' AND name NOT LIKE 'tsql!_%' ESCAPE '!';"
                       + "CREATE TEMP VIEW IF NOT EXISTS tsql_sys_tables AS SELECT * FROM tsql_sys_objects WHERE type = 'U';"
                       + "CREATE TEMP VIEW IF NOT EXISTS tsql_sys_columns AS SELECT o.object_id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id, "
                       + "CASE p.\"notnull\" WHEN 0 THEN 1 ELSE 0 END AS is_nullable, TSQL_TYPENAME(p.type) AS type_name FROM tsql_sys_objects o JOIN pragma_table_info(o.name) p;"
                       + "CREATE TEMP VIEW IF NOT EXISTS tsql_sysobjects AS SELECT object_id AS id, name, type AS xtype, type FROM tsql_sys_objects;"
                       + "CREATE TEMP VIEW IF NOT EXISTS tsql_syscolumns AS SELECT object_id AS id, name, column_id AS colid FROM tsql_sys_columns;"
                       + "CREATE TEMP VIEW IF NOT EXISTS tsql_information_schema_tables AS SELECT DB_NAME() AS TABLE_CATALOG, 'dbo' COLLATE NOCASE AS TABLE_SCHEMA, name AS TABLE_NAME, "
                       + "CASE type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END COLLATE NOCASE AS TABLE_TYPE FROM tsql_sys_objects;"
                       + "CREATE TEMP VIEW IF NOT EXISTS tsql_information_schema_columns AS SELECT DB_NAME() AS TABLE_CATALOG, 'dbo' COLLATE NOCASE AS TABLE_SCHEMA, o.name AS TABLE_NAME, "
                       + "p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE p.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, "
                       + "TSQL_TYPENAME(p.type) AS DATA_TYPE, TSQL_TYPELENGTH(p.type) AS CHARACTER_MAXIMUM_LENGTH FROM tsql_sys_objects o JOIN pragma_table_info(o.name) p;");
                _hasCatalogViews = true;
            }
        }

        // A new database: the schema file of the connection string, then SQL Server Agent's job tables (agent.sql).
        private void CreateDatabase()
        {
            string schema = ResolvePath(Setting("Schema"));
            using (DbTransaction transaction = BeginTransaction())
            using (DbCommand command = CreateCommand())
            using (Stream agent = typeof(SqlServerStandInConnection).Assembly.GetManifestResourceStream("Stubs.SqlServer.agent.sql"))
            {
                command.Transaction = transaction;
                foreach (string text in new[] { schema == null ? "" : File.ReadAllText(schema), agent == null ? "" : new StreamReader(agent).ReadToEnd() })
                {
                    if (text.Trim().Length > 0)
                    {
                        command.CommandText = text;
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        // An SQLite command on this connection, inside its open transaction if there is one.
        internal SqliteCommand CreateInnerCommand(string sql)
        {
            SqliteCommand command = _inner.CreateCommand();
            command.Transaction = CurrentTransaction?.Connection == null ? null : CurrentTransaction;
            command.CommandText = sql;
            return command;
        }

        private void Pragma(string sql)
        {
            using (SqliteCommand command = CreateInnerCommand(sql))
            {
                command.ExecuteNonQuery();
            }
        }

        private string Setting(string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            return builder.TryGetValue(key, out object value) && !string.IsNullOrWhiteSpace(value?.ToString()) ? value.ToString() : null;
        }

        private static string ResolvePath(string path)
        {
            return path == null ? null : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, path));
        }
    }

    // Stands in for SqlTransaction: hands on to the SQLite transaction of the connection.
    public sealed class SqlServerStandInTransaction : DbTransaction
    {
        private readonly SqlServerStandInConnection _connection;
        private readonly SqliteTransaction _inner;

        internal SqlServerStandInTransaction(SqlServerStandInConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            _inner = inner;
        }

        public override IsolationLevel IsolationLevel => _inner.IsolationLevel;

        protected override DbConnection DbConnection => _inner.Connection == null ? null : _connection;

        public override void Commit()
        {
            _inner.Commit();
        }

        public override void Rollback()
        {
            _inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
