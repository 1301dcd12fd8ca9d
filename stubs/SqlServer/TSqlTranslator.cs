// Stands in for SQL Server's T-SQL engine: parses each batch with Microsoft.SqlServer.TransactSql.ScriptDom and
// edits, at the fragment offsets ScriptDom gives, the constructs SQLite lacks, so that SQLite runs the result.
// Only the constructs the project's SQL sends are handled; others are rejected with a NotSupportedException
// that names the construct.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer
{
    // The T-SQL type of a value, as far as the stand-in needs it.
    internal enum TSqlKind
    {
        Unknown,
        String,
        DateTime,
        Int,
        Long,
        Decimal,
        Float,
        Bit,
        Guid
    }

    internal static class TSqlKinds
    {
        public static TSqlKind OfTypeName(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return TSqlKind.Unknown;
            }
            int paren = type.IndexOf('(');
            switch ((paren < 0 ? type : type.Substring(0, paren)).Trim().Trim('[', ']').ToLowerInvariant())
            {
                case "char":
                case "varchar":
                case "nchar":
                case "nvarchar":
                case "text":
                case "ntext":
                case "sysname":
                case "xml":
                case "time":
                    return TSqlKind.String;
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                case "date":
                case "datetimeoffset":
                    return TSqlKind.DateTime;
                case "int":
                case "integer":
                case "smallint":
                case "tinyint":
                    return TSqlKind.Int;
                case "bigint":
                    return TSqlKind.Long;
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney":
                    return TSqlKind.Decimal;
                case "float":
                case "real":
                    return TSqlKind.Float;
                case "bit":
                    return TSqlKind.Bit;
                case "uniqueidentifier":
                    return TSqlKind.Guid;
                default:
                    return TSqlKind.Unknown;
            }
        }

        public static TSqlKind Of(Type type)
        {
            if (type == typeof(string) || type == typeof(char))
            {
                return TSqlKind.String;
            }
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                return TSqlKind.DateTime;
            }
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type.IsEnum)
            {
                return TSqlKind.Int;
            }
            if (type == typeof(long))
            {
                return TSqlKind.Long;
            }
            if (type == typeof(decimal))
            {
                return TSqlKind.Decimal;
            }
            if (type == typeof(double) || type == typeof(float))
            {
                return TSqlKind.Float;
            }
            if (type == typeof(bool))
            {
                return TSqlKind.Bit;
            }
            return type == typeof(Guid) ? TSqlKind.Guid : TSqlKind.Unknown;
        }

        public static Type ClrType(TSqlKind kind)
        {
            switch (kind)
            {
                case TSqlKind.String:
                    return typeof(string);
                case TSqlKind.DateTime:
                    return typeof(DateTime);
                case TSqlKind.Int:
                    return typeof(int);
                case TSqlKind.Long:
                    return typeof(long);
                case TSqlKind.Decimal:
                    return typeof(decimal);
                case TSqlKind.Float:
                    return typeof(double);
                case TSqlKind.Bit:
                    return typeof(bool);
                case TSqlKind.Guid:
                    return typeof(Guid);
                default:
                    return typeof(object);
            }
        }

        public static bool IsNumber(TSqlKind kind)
        {
            return kind == TSqlKind.Int || kind == TSqlKind.Long || kind == TSqlKind.Decimal || kind == TSqlKind.Float || kind == TSqlKind.Bit;
        }
    }

    // One piece of a translated batch: SQLite text, or an IF whose condition is a query answering 0 or 1.
    internal sealed class TSqlStep
    {
        public string Sql = "";
        public List<TSqlKind[]> Results = new List<TSqlKind[]>();
        public List<string> Variables = new List<string>();
        public bool UsesNumbers;
        public bool UsesCatalog;
        public TSqlStep Condition;
        public List<TSqlStep> Then = new List<TSqlStep>();
        public List<TSqlStep> Else = new List<TSqlStep>();
    }

    internal sealed class TSqlColumn
    {
        public string Name;
        public string Type;
        public bool IsIdentity;
    }

    // The tables and columns of the database, read from SQLite's own catalog.
    internal sealed class TSqlCatalog
    {
        private readonly SqlServerStandInConnection _connection;
        private readonly Dictionary<string, List<TSqlColumn>> _tables = new Dictionary<string, List<TSqlColumn>>(StringComparer.OrdinalIgnoreCase);

        public TSqlCatalog(SqlServerStandInConnection connection)
        {
            _connection = connection;
        }

        public List<TSqlColumn> Columns(string table)
        {
            if (!_tables.TryGetValue(table, out List<TSqlColumn> columns))
            {
                columns = new List<TSqlColumn>();
                string sql;
                using (SqliteCommand command = _connection.CreateInnerCommand("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE " +
                    "UNION ALL SELECT sql FROM sqlite_temp_master WHERE type = 'table' AND name = @t COLLATE NOCASE"))
                {
                    command.Parameters.AddWithValue("@t", table);
                    sql = command.ExecuteScalar() as string ?? "";
                }
                using (SqliteCommand command = _connection.CreateInnerCommand("SELECT name, type, pk FROM pragma_table_info(@t)"))
                {
                    command.Parameters.AddWithValue("@t", table);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columns.Add(new TSqlColumn
                            {
                                Name = reader.GetString(0),
                                Type = reader.GetString(1),
                                IsIdentity = reader.GetInt64(2) == 1 && reader.GetString(1) == "INTEGER" && sql.Contains("AUTOINCREMENT")
                            });
                        }
                    }
                }
                _tables[table] = columns;
            }
            return columns;
        }
    }

    internal sealed class TSqlTranslator : TSqlFragmentVisitor
    {
        private readonly string _sql;
        private readonly TSqlCatalog _catalog;
        private readonly Func<string, TSqlKind> _parameterKind;
        private readonly List<Edit> _edits = new List<Edit>();
        private readonly Stack<Scope> _scopes = new Stack<Scope>();
        private readonly Dictionary<QuerySpecification, Scope> _scopeOf = new Dictionary<QuerySpecification, Scope>();
        private readonly Dictionary<string, CommonTableExpression> _ctes = new Dictionary<string, CommonTableExpression>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<TSqlFragment> _compoundMembers = new HashSet<TSqlFragment>();
        private readonly HashSet<string> _variables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<TSqlColumn>> _pending = new Dictionary<string, List<TSqlColumn>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _applyColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<TSqlFragment> _applied = new List<TSqlFragment>();
        private readonly HashSet<int> _rendering = new HashSet<int>();
        private int _sequence;
        private bool _usesNumbers;
        private bool _usesCatalog;

        private TSqlTranslator(string sql, TSqlCatalog catalog, Func<string, TSqlKind> parameterKind)
        {
            _sql = sql;
            _catalog = catalog;
            _parameterKind = parameterKind;
        }

        public static List<TSqlStep> Translate(string sql, TSqlCatalog catalog, Func<string, TSqlKind> parameterKind)
        {
            var parser = new TSql180Parser(true);
            var script = (TSqlScript)parser.Parse(new StringReader(sql), out IList<ParseError> errors);
            if (errors.Count > 0)
            {
                throw new InvalidOperationException("Incorrect T-SQL syntax near line " + errors[0].Line + ": " + errors[0].Message);
            }
            var translator = new TSqlTranslator(sql, catalog, parameterKind);
            // Two tokens that touch and would read as one to SQLite ("0AND": a number, then a keyword) get a space between them.
            IList<TSqlParserToken> tokens = script.ScriptTokenStream;
            for (int i = 1; i < tokens.Count; i++)
            {
                if (tokens[i - 1].Text?.Length > 0 && tokens[i].Text?.Length > 0 && Word(tokens[i - 1].Text[tokens[i - 1].Text.Length - 1]) && Word(tokens[i].Text[0]))
                {
                    translator.Open(tokens[i].Offset, " ");
                }
            }
            script.Accept(translator);
            var steps = new List<TSqlStep>();
            foreach (TSqlBatch batch in script.Batches)
            {
                foreach (TSqlStatement statement in batch.Statements)
                {
                    translator.Emit(statement, steps);
                }
            }
            translator.Finish(steps);
            return steps;
        }

        private void Finish(List<TSqlStep> steps)
        {
            foreach (TSqlStep step in steps)
            {
                step.Variables.AddRange(_variables);
                step.UsesNumbers = _usesNumbers;
                step.UsesCatalog = _usesCatalog;
                Finish(step.Then);
                Finish(step.Else);
                if (step.Condition != null)
                {
                    Finish(new List<TSqlStep> { step.Condition });
                }
            }
        }

        private static NotSupportedException Unsupported(string construct)
        {
            return new NotSupportedException("T-SQL construct not supported by the stand-in: " + construct);
        }

        // ---- statements ----

        private void Emit(TSqlStatement statement, List<TSqlStep> steps)
        {
            switch (statement)
            {
                case SelectStatement select when select.Into != null:
                    // SELECT … INTO: a table of the columns the query gives (temporary for #names), then an INSERT.
                    string into = Render(select.Into);
                    // The new table's types come from the kind inferred for each listed column, so
                    // a varchar(50) becomes plain nvarchar and an identity column becomes a plain
                    // int, with no AUTOINCREMENT; columns from a "*" over a table keep their type
                    // text but also lose AUTOINCREMENT. SQL Server's SELECT … INTO copies each
                    // source type and the IDENTITY property of a selected identity column.
                    Append(steps, "CREATE " + (select.Into.BaseIdentifier.Value.StartsWith("#") ? "TEMP " : "") + "TABLE " + into + " ("
                        + string.Join(", ", _pending[select.Into.BaseIdentifier.Value].Select(c => Quote(c.Name) + " " + c.Type)) + ")", null);
                    Append(steps, "INSERT INTO " + into + " " + Render(select), null);
                    break;
                case SelectStatement select:
                    Append(steps, Render(select), ResultKinds(select.QueryExpression));
                    break;
                case IfStatement condition:
                    // The predicate from the token after IF (ScriptDom may start an EXISTS predicate at its parenthesis).
                    string predicate = Render(condition.ScriptTokenStream[condition.FirstTokenIndex + 1].Offset, End(condition.Predicate));
                    var step = new TSqlStep { Condition = new TSqlStep { Sql = "SELECT CASE WHEN " + predicate + " THEN 1 ELSE 0 END" } };
                    steps.Add(step);
                    Emit(condition.ThenStatement, step.Then);
                    if (condition.ElseStatement != null)
                    {
                        Emit(condition.ElseStatement, step.Else);
                    }
                    break;
                case BeginEndBlockStatement block:
                    foreach (TSqlStatement inner in block.StatementList.Statements)
                    {
                        Emit(inner, steps);
                    }
                    break;
                case ExecuteStatement execute:
                    Execute(execute, steps);
                    break;
                case MergeStatement merge:
                    Append(steps, Merge(merge.MergeSpecification), null);
                    break;
                case AlterTableTriggerModificationStatement trigger:
                    Trigger(trigger, steps);
                    break;
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                case DropTableStatement _:
                case DropIndexStatement _:
                    Append(steps, Render(statement), null);
                    break;
                case TruncateTableStatement truncate:
                    // TRUNCATE TABLE becomes a plain DELETE here, so the AUTOINCREMENT counter of
                    // an identity column is kept and new rows continue after the highest number
                    // used. In SQL Server, TRUNCATE TABLE resets the identity to its seed.
                    Append(steps, "DELETE FROM " + Render(truncate.TableName), null);
                    break;
                case CreateTableStatement create:
                    Append(steps, CreateTable(create), null);
                    break;
                case AlterTableAddTableElementStatement alter:
                    if (alter.Definition.TableConstraints.Count > 0 || alter.Definition.Indexes.Count > 0)
                    {
                        throw Unsupported("ALTER TABLE … ADD CONSTRAINT");
                    }
                    foreach (ColumnDefinition column in alter.Definition.ColumnDefinitions)
                    {
                        Append(steps, "ALTER TABLE " + Render(alter.SchemaObjectName) + " ADD COLUMN " + Column(column, false), null);
                    }
                    break;
                case CreateIndexStatement index:
                    Append(steps, "CREATE " + (index.Unique ? "UNIQUE " : "") + "INDEX " + Quote(index.Name.Value) + " ON " + Render(index.OnName) + " ("
                        + string.Join(", ", index.Columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers.Last().Value)
                            + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")", null);
                    break;
                case PredicateSetStatement _:
                    // SET options such as SET NOCOUNT ON emit nothing here and have no effect. SQL
                    // Server applies them to the session; NOCOUNT, for one, stops the "rows
                    // affected" counts.
                    break;
                default:
                    throw Unsupported(statement.GetType().Name.Replace("Statement", ""));
            }
        }

        // EXEC of the system procedures the project calls: sp_spaceused (the size of the database file, in its
        // two result sets) and SQL Server Agent's msdb.dbo.sp_update_job (switches a job of msdb_sysjobs on or off).
        private void Execute(ExecuteStatement execute, List<TSqlStep> steps)
        {
            var procedure = execute.ExecuteSpecification.ExecutableEntity as ExecutableProcedureReference;
            string name = procedure?.ProcedureReference?.ProcedureReference?.Name?.BaseIdentifier?.Value ?? "";
            var arguments = (procedure?.Parameters ?? new List<ExecuteParameter>()).Where(p => p.Variable != null)
                .ToDictionary(p => p.Variable.Name.TrimStart('@'), p => Render(p.ParameterValue), StringComparer.OrdinalIgnoreCase);
            // Only the form without arguments is handled here. SQL Server's sp_spaceused also
            // takes a table name and then reports that table's rows and sizes; that call ends in
            // the NotSupportedException below.
            if (Same(name, "sp_spaceused") && procedure.Parameters.Count == 0)
            {
                const string pages = "(SELECT page_count FROM pragma_page_count())";
                const string free = "(SELECT freelist_count FROM pragma_freelist_count())";
                const string size = "(SELECT page_size FROM pragma_page_size())";
                // database_size here is the SQLite file's page count times its page size, with no
                // log file; in SQL Server it counts data and log files together. For example, 2560
                // pages of 4096 bytes give 10485760 / 1048576.0, printed as '10.00 MB'.
                Append(steps, "SELECT DB_NAME() AS database_name, printf('%.2f MB', " + pages + " * " + size + " / 1048576.0) AS database_size, "
                    + "printf('%.2f MB', " + free + " * " + size + " / 1048576.0) AS [unallocated space]", new[] { TSqlKind.String, TSqlKind.String, TSqlKind.String });
                // index_size is always the fixed text '0 KB' here, where SQL Server reports the
                // space its indexes use. The other three are integer arithmetic on pages: 2560
                // pages, 60 of them free, at 4096 bytes give reserved '10240 KB', data '10000 KB'
                // and unused '240 KB'.
                Append(steps, "SELECT printf('%d KB', " + pages + " * " + size + " / 1024) AS reserved, printf('%d KB', (" + pages + " - " + free + ") * " + size + " / 1024) AS data, "
                    + "'0 KB' AS index_size, printf('%d KB', " + free + " * " + size + " / 1024) AS unused", new[] { TSqlKind.String, TSqlKind.String, TSqlKind.String, TSqlKind.String });
            }
            else if (Same(name, "sp_update_job") && arguments.ContainsKey("enabled") && (arguments.ContainsKey("job_id") || arguments.ContainsKey("job_name")))
            {
                // Only @enabled is applied here, as its rendered text, and every other argument of
                // sp_update_job is ignored. A job id or name that matches no row changes nothing
                // and raises no error. SQL Server applies the other settings too and raises an
                // error for a job that does not exist.
                Append(steps, "UPDATE msdb_sysjobs SET enabled = " + arguments["enabled"] + ", date_modified = GETDATE() WHERE "
                    + (arguments.ContainsKey("job_id") ? "job_id = " + arguments["job_id"] : "name = " + arguments["job_name"]), null);
            }
            else
            {
                throw Unsupported("EXEC " + name);
            }
        }

        // MERGE as an UPDATE … FROM of the matched rows, then an INSERT of the source rows that match none, in one savepoint.
        private string Merge(MergeSpecification merge)
        {
            var target = (NamedTableReference)merge.Target;
            string table = Render(target.SchemaObject);
            string alias = merge.TableAlias?.Value ?? target.Alias?.Value;
            string named = alias == null ? table : table + " AS " + Quote(alias);
            string source = Render(merge.TableReference);
            string on = Render(merge.SearchCondition);
            // The UPDATE and the INSERT run as separate statements, in the order the WHEN clauses
            // are written, and each sees what the one before it changed. With WHEN NOT MATCHED
            // first, the rows it inserts then match and are updated too. An UPDATE that changes
            // the ON columns can make the INSERT add those rows again. SQL Server's MERGE matches
            // each row once, against the table as it was before the statement. It also raises an
            // error when a target row matches several source rows; SQLite's UPDATE … FROM silently
            // uses one of them.
            var sql = new List<string> { "SAVEPOINT tsql_merge" };
            foreach (MergeActionClause clause in merge.ActionClauses)
            {
                if (clause.SearchCondition == null && clause.Condition == MergeCondition.Matched && clause.Action is UpdateMergeAction update)
                {
                    sql.Add("UPDATE " + named + " SET " + string.Join(", ", update.SetClauses.Cast<AssignmentSetClause>()
                        .Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers.Last().Value) + " = " + Render(c.NewValue))) + " FROM " + source + " WHERE " + on);
                }
                else if (clause.SearchCondition == null && clause.Condition == MergeCondition.NotMatched && clause.Action is InsertMergeAction insert
                    && insert.Source is ValuesInsertSource values && values.RowValues.Count == 1)
                {
                    sql.Add("INSERT INTO " + table + " (" + string.Join(", ", insert.Columns.Select(c => Quote(c.MultiPartIdentifier.Identifiers.Last().Value))) + ") SELECT "
                        + string.Join(", ", values.RowValues[0].ColumnValues.Select(Render)) + " FROM " + source + " WHERE NOT EXISTS (SELECT 1 FROM " + named + " WHERE " + on + ")");
                }
                else
                {
                    throw Unsupported("MERGE … WHEN " + clause.Condition + (clause.SearchCondition != null ? " AND …" : "") + " THEN " + clause.Action.GetType().Name);
                }
            }
            sql.Add("RELEASE tsql_merge");
            return string.Join(";\n", sql);
        }

        // ALTER TABLE … DISABLE/ENABLE TRIGGER: no trigger runs here; the flag is kept in tsql_trigger_flags.
        private void Trigger(AlterTableTriggerModificationStatement trigger, List<TSqlStep> steps)
        {
            string table = trigger.SchemaObjectName.BaseIdentifier.Value;
            if (Columns(table).Count == 0)
            {
                throw new InvalidOperationException("Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
            }
            Append(steps, "CREATE TABLE IF NOT EXISTS tsql_trigger_flags (table_name nvarchar(128) COLLATE NOCASE, trigger_name nvarchar(128) COLLATE NOCASE, "
                + "is_disabled bit, PRIMARY KEY (table_name, trigger_name))", null);
            // Any trigger name is recorded as written, with no check that the table has such a
            // trigger. SQL Server raises an error for a trigger name the table does not have.
            foreach (string name in trigger.All ? new List<string> { "*" } : trigger.TriggerNames.Select(n => n.Value).ToList())
            {
                Append(steps, "INSERT OR REPLACE INTO tsql_trigger_flags VALUES ('" + table.Replace("'", "''") + "', '" + name.Replace("'", "''") + "', "
                    + (trigger.TriggerEnforcement == TriggerEnforcement.Disable ? 1 : 0) + ")", null);
            }
        }

        private static void Append(List<TSqlStep> steps, string sql, TSqlKind[] result)
        {
            if (steps.Count == 0 || steps[steps.Count - 1].Condition != null)
            {
                steps.Add(new TSqlStep());
            }
            TSqlStep step = steps[steps.Count - 1];
            sql = sql.Trim().TrimEnd(';');
            step.Sql += sql + "\n;\n";
            if (result != null)
            {
                step.Results.Add(result);
            }
        }

        private TSqlKind[] ResultKinds(QueryExpression query)
        {
            // The columns before a "*", whose positions are known.
            QuerySpecification spec = First(query);
            if (spec == null)
            {
                return new TSqlKind[0];
            }
            Scope scope = ScopeOf(spec, null);
            return spec.SelectElements.TakeWhile(e => e is SelectScalarExpression).Select(e => Infer(((SelectScalarExpression)e).Expression, scope)).ToArray();
        }

        private string CreateTable(CreateTableStatement create)
        {
            TableDefinition definition = create.Definition;
            ColumnDefinition identity = definition.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
            var parts = definition.ColumnDefinitions.Select(c => Column(c, identity != null)).ToList();
            foreach (ConstraintDefinition constraint in definition.TableConstraints)
            {
                if (constraint is UniqueConstraintDefinition unique)
                {
                    var columns = unique.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList();
                    if (unique.IsPrimaryKey && identity != null)
                    {
                        if (columns.Count != 1 || !Same(columns[0], identity.ColumnIdentifier.Value))
                        {
                            parts.Add("UNIQUE (" + string.Join(", ", columns.Select(Quote)) + ")");
                        }
                    }
                    else
                    {
                        parts.Add((unique.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", columns.Select(Quote)) + ")");
                    }
                }
                else if (constraint is CheckConstraintDefinition check)
                {
                    parts.Add("CHECK (" + Render(check.CheckCondition) + ")");
                }
            }
            return "CREATE TABLE " + Render(create.SchemaObjectName) + " (\n    " + string.Join(",\n    ", parts) + "\n)";
        }

        // A column as SQLite declares it: IDENTITY becomes INTEGER PRIMARY KEY AUTOINCREMENT, types lose (max),
        // character columns compare without case as SQL Server's default collation does.
        private string Column(ColumnDefinition column, bool tableHasIdentity)
        {
            if (column.ComputedColumnExpression != null)
            {
                throw Unsupported("computed column");
            }
            string text = Quote(column.ColumnIdentifier.Value) + " ";
            if (column.IdentityOptions != null)
            {
                // IDENTITY always becomes a 64-bit INTEGER PRIMARY KEY counting from 1 by 1,
                // whatever seed and increment are written. SQL Server's IDENTITY(100, 5) numbers
                // rows 100, 105, 110. The identity column also becomes the primary key even when
                // the T-SQL puts the key elsewhere, which then turns into a UNIQUE constraint.
                text += "INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            else
            {
                // Lengths stay in the type text, but SQLite does not enforce them, so a value
                // longer than a varchar(10) is stored whole. SQL Server raises "String or binary
                // data would be truncated" instead.
                text += TypeText(column.DataType, false);
                if (TSqlKinds.OfTypeName(TypeText(column.DataType, false)) == TSqlKind.String)
                {
                    // SQLite's NOCASE folds only the ASCII letters A to Z, so 'É' = 'é' is false
                    // here. Trailing spaces also count, so 'a' = 'a ' is false. SQL Server's
                    // default case-insensitive collation folds all letters and ignores trailing
                    // spaces in = comparisons. The same holds for the COLLATE NOCASE added to
                    // comparisons below.
                    text += " COLLATE NOCASE";
                }
            }
            foreach (ConstraintDefinition constraint in column.Constraints)
            {
                if (constraint is NullableConstraintDefinition nullable && !nullable.Nullable)
                {
                    text += " NOT NULL";
                }
                else if (constraint is UniqueConstraintDefinition unique && column.IdentityOptions == null)
                {
                    text += unique.IsPrimaryKey && !tableHasIdentity ? " PRIMARY KEY" : " UNIQUE";
                }
                else if (constraint is CheckConstraintDefinition check)
                {
                    text += " CHECK (" + Render(check.CheckCondition) + ")";
                }
            }
            if (column.DefaultConstraint != null)
            {
                text += " DEFAULT (" + Render(column.DefaultConstraint.Expression) + ")";
            }
            return text;
        }

        private static string TypeText(DataTypeReference type, bool keepMax)
        {
            if (!(type is ParameterizedDataTypeReference parameterized))
            {
                return type is XmlDataTypeReference ? "xml" : type.Name.BaseIdentifier.Value.ToLowerInvariant();
            }
            var args = parameterized.Parameters.Where(p => keepMax || !(p is MaxLiteral)).Select(p => p.Value).ToList();
            string name = parameterized.Name.BaseIdentifier.Value.ToLowerInvariant();
            return args.Count == 0 ? name : name + "(" + string.Join(",", args) + ")";
        }

        private static string Quote(string name)
        {
            return "[" + name + "]";
        }

        private static bool Word(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c > 127;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // ---- edits ----

        private struct Edit
        {
            public int Start;
            public int Length;
            public string Text;
            public Func<string> Deferred;
            public int Group;
            public int Sequence;

            public int End => Start + Length;

            // Whether the edit lies inside the range [start, end), zero-length edits at its ends belonging to the neighbours.
            public bool Within(int start, int end)
            {
                return Start >= start && End <= end && !(Length == 0 && Start == start && Group == Closing) && !(Length == 0 && Start == end && Group == Opening);
            }
        }

        private const int Closing = 0;
        private const int Opening = 1;
        private const int Replacing = 2;

        private void Replace(int start, int end, string text)
        {
            _edits.Add(new Edit { Start = start, Length = end - start, Text = text, Group = Replacing, Sequence = ++_sequence });
        }

        private void Replace(TSqlFragment fragment, string text)
        {
            Replace(fragment.StartOffset, End(fragment), text);
        }

        // A replacement whose text is made when the batch is rendered, after every edit inside it is known.
        private void Replace(int start, int end, Func<string> text)
        {
            _edits.Add(new Edit { Start = start, Length = end - start, Deferred = text, Group = Replacing, Sequence = ++_sequence });
        }

        private void Replace(TSqlFragment fragment, Func<string> text)
        {
            Replace(fragment.StartOffset, End(fragment), text);
        }

        private void Open(int at, string text)
        {
            _edits.Add(new Edit { Start = at, Text = text, Group = Opening, Sequence = ++_sequence });
        }

        private void Close(int at, string text)
        {
            _edits.Add(new Edit { Start = at, Text = text, Group = Closing, Sequence = -++_sequence });
        }

        private void Wrap(TSqlFragment fragment, string before, string after)
        {
            Open(fragment.StartOffset, before);
            Close(End(fragment), after);
        }

        private static int End(TSqlFragment fragment)
        {
            return fragment.StartOffset + fragment.FragmentLength;
        }

        private string Raw(TSqlFragment fragment)
        {
            return _sql.Substring(fragment.StartOffset, fragment.FragmentLength);
        }

        private string Render(TSqlFragment fragment)
        {
            return Render(fragment.StartOffset, End(fragment));
        }

        // The text between start and end with the edits inside it applied; an edit inside a replaced range is
        // part of what replaces it, except insertions at its ends, which belong around it.
        private string Render(int start, int end)
        {
            var inside = _edits.Where(e => e.Within(start, end) && !_rendering.Contains(e.Sequence)).ToList();
            var replaced = inside.Where(e => e.Length > 0).ToList();
            var edits = inside.Where(e => !replaced.Any(r => r.Sequence != e.Sequence && (e.Length == 0 ? e.Start > r.Start && e.Start < r.End
                    : e.Start >= r.Start && e.End <= r.End && (e.Length < r.Length || e.Sequence > r.Sequence))))
                .OrderBy(e => e.Start).ThenBy(e => e.Group).ThenBy(e => e.Sequence);
            var text = new System.Text.StringBuilder();
            int position = start;
            foreach (Edit edit in edits)
            {
                if (edit.Start < position)
                {
                    throw new InvalidOperationException("The stand-in made overlapping edits at offset " + edit.Start + " of: " + _sql);
                }
                text.Append(_sql, position, edit.Start - position);
                if (edit.Deferred != null)
                {
                    // The deferred text renders the fragments it replaces, without itself.
                    _rendering.Add(edit.Sequence);
                    text.Append(edit.Deferred());
                    _rendering.Remove(edit.Sequence);
                }
                else
                {
                    text.Append(edit.Text);
                }
                position = edit.End;
            }
            return text.Append(_sql, position, end - position).ToString();
        }

        // ---- scopes: the tables a column name may come from ----

        private sealed class Scope
        {
            public Scope Parent;
            public List<Source> Sources = new List<Source>();
        }

        private sealed class Source
        {
            public string Alias;
            public string Table;
            public QueryExpression Query;
            public IList<Identifier> Columns;
            public IList<RowValue> Rows;
        }

        private Scope Top => _scopes.Count > 0 ? _scopes.Peek() : null;

        private Scope ScopeOf(QuerySpecification spec, Scope parent)
        {
            if (!_scopeOf.TryGetValue(spec, out Scope scope))
            {
                scope = new Scope { Parent = parent };
                if (spec.FromClause != null)
                {
                    foreach (TableReference reference in spec.FromClause.TableReferences)
                    {
                        AddSources(reference, scope);
                    }
                }
                _scopeOf[spec] = scope;
            }
            else if (scope.Parent == null && parent != scope)
            {
                scope.Parent = parent;
            }
            return scope;
        }

        private void AddSources(TableReference reference, Scope scope)
        {
            switch (reference)
            {
                case NamedTableReference named:
                    string name = named.SchemaObject.BaseIdentifier.Value;
                    var source = new Source { Alias = named.Alias?.Value ?? name, Table = name };
                    if (named.SchemaObject.SchemaIdentifier == null && _ctes.TryGetValue(name, out CommonTableExpression cte))
                    {
                        source.Table = null;
                        source.Query = cte.QueryExpression;
                        source.Columns = cte.Columns;
                    }
                    scope.Sources.Add(source);
                    break;
                case QueryDerivedTable derived:
                    scope.Sources.Add(new Source { Alias = derived.Alias?.Value, Query = derived.QueryExpression, Columns = derived.Columns });
                    break;
                case InlineDerivedTable inline:
                    scope.Sources.Add(new Source { Alias = inline.Alias?.Value, Columns = inline.Columns, Rows = inline.RowValues });
                    break;
                case JoinTableReference join:
                    AddSources(join.FirstTableReference, scope);
                    AddSources(join.SecondTableReference, scope);
                    break;
                case JoinParenthesisTableReference parenthesis:
                    AddSources(parenthesis.Join, scope);
                    break;
            }
        }

        // The columns of a table: one this batch makes with SELECT … INTO, else one of the database.
        private List<TSqlColumn> Columns(string table)
        {
            return _pending.TryGetValue(table, out List<TSqlColumn> columns) ? columns : _catalog.Columns(table);
        }

        // The columns a query gives, "*" expanded.
        private List<TSqlColumn> Outputs(QuerySpecification spec)
        {
            Scope scope = ScopeOf(spec, null);
            var columns = new List<TSqlColumn>();
            foreach (SelectElement element in spec.SelectElements)
            {
                if (element is SelectScalarExpression scalar)
                {
                    columns.Add(new TSqlColumn { Name = ElementName(scalar), Type = TypeName(Infer(scalar.Expression, scope)) });
                }
                else if (element is SelectStarExpression star)
                {
                    foreach (Source source in scope.Sources.Where(s => star.Qualifier == null || Same(s.Alias, star.Qualifier.Identifiers.Last().Value)))
                    {
                        columns.AddRange(SourceOutputs(source));
                    }
                }
            }
            return columns;
        }

        private List<TSqlColumn> SourceOutputs(Source source)
        {
            if (source.Table != null)
            {
                return Columns(source.Table);
            }
            List<TSqlColumn> columns = source.Rows != null
                ? source.Columns.Select((c, i) => new TSqlColumn { Name = c.Value, Type = TypeName(Infer(source.Rows[0].ColumnValues[i], null)) }).ToList()
                : First(source.Query) is QuerySpecification spec ? Outputs(spec) : new List<TSqlColumn>();
            if (source.Columns != null && source.Columns.Count == columns.Count)
            {
                columns = columns.Select((c, i) => new TSqlColumn { Name = source.Columns[i].Value, Type = c.Type }).ToList();
            }
            return columns;
        }

        private static string ElementName(SelectScalarExpression scalar)
        {
            return scalar.ColumnName?.Value ?? (scalar.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers.Last().Value ?? "";
        }

        private static string TypeName(TSqlKind kind)
        {
            switch (kind)
            {
                case TSqlKind.String:
                    return "nvarchar COLLATE NOCASE";
                case TSqlKind.DateTime:
                    return "datetime";
                case TSqlKind.Int:
                    return "int";
                case TSqlKind.Long:
                    return "bigint";
                case TSqlKind.Decimal:
                    return "decimal";
                case TSqlKind.Float:
                    return "float";
                case TSqlKind.Bit:
                    return "bit";
                case TSqlKind.Guid:
                    return "uniqueidentifier";
                default:
                    return "";
            }
        }

        private TSqlKind ColumnKind(IList<Identifier> identifiers, Scope scope)
        {
            string column = identifiers[identifiers.Count - 1].Value;
            string qualifier = identifiers.Count > 1 ? identifiers[identifiers.Count - 2].Value : null;
            for (Scope s = scope; s != null; s = s.Parent)
            {
                foreach (Source source in s.Sources)
                {
                    if (qualifier != null && !Same(source.Alias, qualifier) && !Same(source.Table, qualifier))
                    {
                        continue;
                    }
                    TSqlKind? kind = SourceColumnKind(source, column);
                    if (kind != null)
                    {
                        return kind.Value;
                    }
                }
            }
            return TSqlKind.Unknown;
        }

        // A column of a derived table or CTE that leads back to itself (recursion, or a name no table has) tells nothing.
        private readonly HashSet<(Source, string)> _resolving = new HashSet<(Source, string)>();

        private TSqlKind? SourceColumnKind(Source source, string column)
        {
            if (source.Table == null && !_resolving.Add((source, column.ToUpperInvariant())))
            {
                return null;
            }
            try
            {
                return DerivedColumnKind(source, column);
            }
            finally
            {
                if (source.Table == null)
                {
                    _resolving.Remove((source, column.ToUpperInvariant()));
                }
            }
        }

        private TSqlKind? DerivedColumnKind(Source source, string column)
        {
            if (source.Table != null)
            {
                TSqlColumn found = Columns(source.Table).FirstOrDefault(c => Same(c.Name, column));
                return found == null ? (TSqlKind?)null : TSqlKinds.OfTypeName(found.Type);
            }
            int index = source.Columns == null ? -1 : source.Columns.ToList().FindIndex(c => Same(c.Value, column));
            if (source.Rows != null)
            {
                return index < 0 || source.Rows.Count == 0 ? (TSqlKind?)null : Infer(source.Rows[0].ColumnValues[index], null);
            }
            QuerySpecification spec = First(source.Query);
            if (spec == null)
            {
                return null;
            }
            Scope scope = ScopeOf(spec, null);
            if (index >= 0)
            {
                return spec.SelectElements[index] is SelectScalarExpression scalar ? Infer(scalar.Expression, scope) : TSqlKind.Unknown;
            }
            foreach (SelectElement element in spec.SelectElements)
            {
                if (element is SelectScalarExpression scalar && Same(scalar.ColumnName?.Value ?? (scalar.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers.Last().Value, column))
                {
                    return Infer(scalar.Expression, scope);
                }
                if (element is SelectStarExpression star)
                {
                    var identifiers = (star.Qualifier?.Identifiers ?? new List<Identifier>()).ToList();
                    identifiers.Add(new Identifier { Value = column });
                    TSqlKind kind = ColumnKind(identifiers, scope);
                    if (kind != TSqlKind.Unknown)
                    {
                        return kind;
                    }
                }
            }
            return null;
        }

        private static QuerySpecification First(QueryExpression query)
        {
            while (true)
            {
                switch (query)
                {
                    case QuerySpecification spec:
                        return spec;
                    case QueryParenthesisExpression parenthesis:
                        query = parenthesis.QueryExpression;
                        break;
                    case BinaryQueryExpression binary:
                        query = binary.FirstQueryExpression;
                        break;
                    default:
                        return null;
                }
            }
        }

        // ---- types of expressions ----

        private TSqlKind Infer(ScalarExpression expression, Scope scope)
        {
            switch (expression)
            {
                case StringLiteral _:
                    return TSqlKind.String;
                case IntegerLiteral _:
                    return TSqlKind.Int;
                case NumericLiteral _:
                case MoneyLiteral _:
                    return TSqlKind.Decimal;
                case RealLiteral _:
                    return TSqlKind.Float;
                case VariableReference variable:
                    return _parameterKind(variable.Name.TrimStart('@'));
                case GlobalVariableExpression _:
                    return TSqlKind.Decimal;
                case ColumnReferenceExpression column:
                    return column.MultiPartIdentifier == null ? TSqlKind.Unknown : ColumnKind(column.MultiPartIdentifier.Identifiers, scope);
                case ParenthesisExpression parenthesis:
                    return Infer(parenthesis.Expression, scope);
                case UnaryExpression unary:
                    return Infer(unary.Expression, scope);
                case BinaryExpression binary:
                    TSqlKind first = Infer(binary.FirstExpression, scope);
                    TSqlKind second = Infer(binary.SecondExpression, scope);
                    if (binary.BinaryExpressionType == BinaryExpressionType.Add && (first == TSqlKind.String && !TSqlKinds.IsNumber(second)
                        || second == TSqlKind.String && !TSqlKinds.IsNumber(first)))
                    {
                        return TSqlKind.String;
                    }
                    if (first == TSqlKind.DateTime || second == TSqlKind.DateTime)
                    {
                        return TSqlKind.DateTime;
                    }
                    return (TSqlKind)Math.Max((int)first, (int)second);
                case CastCall cast:
                    return TSqlKinds.OfTypeName(TypeText(cast.DataType, false));
                case ConvertCall convert:
                    return TSqlKinds.OfTypeName(TypeText(convert.DataType, false));
                case SearchedCaseExpression searched:
                    return Highest(searched.WhenClauses.Select(w => w.ThenExpression).Append(searched.ElseExpression), scope);
                case SimpleCaseExpression simple:
                    return Highest(simple.WhenClauses.Select(w => w.ThenExpression).Append(simple.ElseExpression), scope);
                case CoalesceExpression coalesce:
                    return Highest(coalesce.Expressions, scope);
                case NullIfExpression nullIf:
                    return Infer(nullIf.FirstExpression, scope);
                case IIfCall iif:
                    return Highest(new[] { iif.ThenExpression, iif.ElseExpression }, scope);
                case LeftFunctionCall _:
                case RightFunctionCall _:
                    return TSqlKind.String;
                case ScalarSubquery subquery:
                    QuerySpecification spec = First(subquery.QueryExpression);
                    return spec?.SelectElements.FirstOrDefault() is SelectScalarExpression element ? Infer(element.Expression, ScopeOf(spec, scope)) : TSqlKind.Unknown;
                case FunctionCall call:
                    return FunctionKind(call, scope);
                default:
                    return TSqlKind.Unknown;
            }
        }

        private TSqlKind FirstKnown(IEnumerable<ScalarExpression> expressions, Scope scope)
        {
            foreach (ScalarExpression expression in expressions)
            {
                TSqlKind kind = expression == null ? TSqlKind.Unknown : Infer(expression, scope);
                if (kind != TSqlKind.Unknown)
                {
                    return kind;
                }
            }
            return TSqlKind.Unknown;
        }

        // The kinds from lowest to highest precedence in SQL Server's conversions.
        private static readonly TSqlKind[] Precedence =
        {
            TSqlKind.Unknown, TSqlKind.String, TSqlKind.Guid, TSqlKind.Bit, TSqlKind.Int, TSqlKind.Long, TSqlKind.Decimal, TSqlKind.Float, TSqlKind.DateTime
        };

        // The type of a CASE or COALESCE: that of highest precedence among its branches (int with float gives float).
        private TSqlKind Highest(IEnumerable<ScalarExpression> expressions, Scope scope)
        {
            return expressions.Select(e => e == null ? TSqlKind.Unknown : Infer(e, scope)).OrderBy(k => Array.IndexOf(Precedence, k)).LastOrDefault();
        }

        private TSqlKind FunctionKind(FunctionCall call, Scope scope)
        {
            switch (call.FunctionName.Value.ToUpperInvariant())
            {
                case "ISNULL":
                    return FirstKnown(call.Parameters, scope);
                case "GETDATE":
                case "DATEADD":
                    return TSqlKind.DateTime;
                case "DATEDIFF":
                case "DATEPART":
                case "LEN":
                case "CHARINDEX":
                case "COUNT":
                    return TSqlKind.Int;
                case "ROW_NUMBER":
                    return TSqlKind.Long;
                case "SUM":
                case "MAX":
                case "MIN":
                case "AVG":
                case "ROUND":
                case "ABS":
                    return call.Parameters.Count > 0 ? Infer(call.Parameters[0], scope) : TSqlKind.Unknown;
                case "STDEV":
                    return TSqlKind.Float;
                case "VALUE":
                    return call.Parameters.Count == 2 && call.Parameters[1] is StringLiteral type ? TSqlKinds.OfTypeName(type.Value) : TSqlKind.Unknown;
                case "SCOPE_IDENTITY":
                    return TSqlKind.Decimal;
                case "SUBSTRING":
                case "REPLACE":
                case "LTRIM":
                case "RTRIM":
                case "UPPER":
                case "LOWER":
                case "STUFF":
                case "REVERSE":
                case "CONCAT":
                case "DATENAME":
                    return TSqlKind.String;
                default:
                    return TSqlKind.Unknown;
            }
        }

        // ---- the edits, node by node ----

        public override void Visit(StatementWithCtesAndXmlNamespaces node)
        {
            if (node.WithCtesAndXmlNamespaces != null)
            {
                foreach (CommonTableExpression cte in node.WithCtesAndXmlNamespaces.CommonTableExpressions)
                {
                    _ctes[cte.ExpressionName.Value] = cte;
                }
            }
        }

        public override void ExplicitVisit(QuerySpecification node)
        {
            _scopes.Push(ScopeOf(node, Top));
            if (node.TopRowFilter != null)
            {
                if (node.TopRowFilter.Percent || node.TopRowFilter.WithTies)
                {
                    throw Unsupported("TOP … PERCENT / WITH TIES");
                }
                Replace(node.TopRowFilter, "");
                string limit = " LIMIT " + Raw(node.TopRowFilter.Expression);
                if (_compoundMembers.Contains(node))
                {
                    Wrap(node, "SELECT * FROM (", limit + ")");
                }
                else
                {
                    Close(End(node), limit);
                }
            }
            if (node.OffsetClause != null)
            {
                OffsetClause offset = node.OffsetClause;
                Replace(offset.StartOffset, offset.OffsetExpression.StartOffset, "LIMIT " + (offset.FetchExpression == null ? "-1" : Raw(offset.FetchExpression)) + " OFFSET ");
                Replace(End(offset.OffsetExpression), End(offset), "");
            }
            if (node.ForClause is XmlForClause xml)
            {
                ForXml(node, xml);
            }
            else if (node.ForClause is JsonForClause json)
            {
                ForJson(node, json);
            }
            else if (node.ForClause != null)
            {
                throw Unsupported("FOR " + node.ForClause.GetType().Name);
            }
            if (node.FromClause != null)
            {
                foreach (TableReference reference in node.FromClause.TableReferences)
                {
                    Apply(reference);
                }
            }
            // A plain ORDER BY name is the select list's column of that name, which SQL Server binds first (SQLite looks in the tables).
            foreach (ExpressionWithSortOrder order in node.OrderByClause?.OrderByElements ?? new List<ExpressionWithSortOrder>())
            {
                IList<Identifier> name = (order.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers;
                IList<Identifier> column = name?.Count != 1 ? null : node.SelectElements.OfType<SelectScalarExpression>().Where(e => e.ColumnName == null)
                    .Select(e => (e.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers).FirstOrDefault(c => c?.Count > 1 && Same(c.Last().Value, name[0].Value));
                if (column != null)
                {
                    Replace(order.Expression, Quote(column[column.Count - 2].Value) + "." + Quote(column.Last().Value));
                }
            }
            foreach (SelectElement element in node.SelectElements)
            {
                if (element is SelectSetVariable)
                {
                    throw Unsupported("SELECT @variable = …");
                }
                // "alias = expression" becomes "expression AS alias".
                if (element is SelectScalarExpression scalar && scalar.ColumnName != null && scalar.ColumnName.StartOffset >= 0
                    && scalar.ColumnName.StartOffset < scalar.Expression.StartOffset)
                {
                    Replace(scalar.StartOffset, scalar.Expression.StartOffset, "");
                    Close(End(scalar.Expression), " AS " + (scalar.ColumnName.Identifier != null ? Quote(scalar.ColumnName.Identifier.Value) : Raw(scalar.ColumnName)));
                }
                // A column of an APPLY keeps its name once it reads json_each.
                if (element is SelectScalarExpression item && item.ColumnName == null && item.Expression is ColumnReferenceExpression reference
                    && reference.MultiPartIdentifier.Identifiers.Count == 2 && _applyColumns.ContainsKey(string.Join(".", reference.MultiPartIdentifier.Identifiers.Select(i => i.Value))))
                {
                    Close(End(reference), " AS " + Quote(reference.MultiPartIdentifier.Identifiers[1].Value));
                }
            }
            base.ExplicitVisit(node);
            _scopes.Pop();
        }

        // FOR XML PATH('') over one unnamed column joins the values (XML-escaped), as STUFF((…), 1, 1, '') lists use it.
        private void ForXml(QuerySpecification node, XmlForClause xml)
        {
            if (xml.Options.Count != 1 || xml.Options[0].OptionKind != XmlForClauseOptions.Path || !(xml.Options[0].Value is StringLiteral path) || path.Value != ""
                || node.SelectElements.Count != 1 || !(node.SelectElements[0] is SelectScalarExpression element) || element.ColumnName != null
                || element.Expression is ColumnReferenceExpression)
            {
                throw Unsupported("FOR XML other than PATH('') over one unnamed column");
            }
            RemoveFor(node);
            string order = OrderInside(node);
            Replace(element.StartOffset, End(element), () => "TSQL_FOR_XML(" + Render(element.Expression) + order + ")");
        }

        // FOR JSON AUTO: one JSON array, columns of the first table at the top, those of each joined table in an array named by its alias.
        private void ForJson(QuerySpecification node, JsonForClause json)
        {
            if (json.Options.Count != 1 || json.Options[0].OptionKind != JsonForClauseOptions.Auto)
            {
                throw Unsupported("FOR JSON other than AUTO");
            }
            RemoveFor(node);
            string order = OrderInside(node);
            Scope scope = Top;
            Source first = scope.Sources.FirstOrDefault();
            Replace(node.SelectElements[0].StartOffset, End(node.SelectElements[node.SelectElements.Count - 1]), () =>
            {
                var spec = new List<string>();
                var arguments = new List<string>();
                foreach (SelectElement element in node.SelectElements)
                {
                    if (element is SelectScalarExpression scalar)
                    {
                        IList<Identifier> identifiers = (scalar.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers;
                        string name = ElementName(scalar);
                        Source source = identifiers == null ? first : identifiers.Count > 1
                            ? scope.Sources.FirstOrDefault(s => Same(s.Alias, identifiers[identifiers.Count - 2].Value))
                            : scope.Sources.FirstOrDefault(s => SourceColumnKind(s, name) != null);
                        spec.Add(name + "\u001f" + (source == null || source == first ? "" : source.Alias) + "\u001f" + Infer(scalar.Expression, scope));
                        arguments.Add(Render(scalar.Expression));
                    }
                    else if (element is SelectStarExpression star)
                    {
                        foreach (Source source in scope.Sources.Where(s => star.Qualifier == null || Same(s.Alias, star.Qualifier.Identifiers.Last().Value)))
                        {
                            foreach (TSqlColumn column in SourceOutputs(source))
                            {
                                spec.Add(column.Name + "\u001f" + (source == first ? "" : source.Alias) + "\u001f" + TSqlKinds.OfTypeName(column.Type));
                                arguments.Add(Quote(source.Alias) + "." + Quote(column.Name));
                            }
                        }
                    }
                }
                return "TSQL_JSON_AUTO('" + string.Join("\u001e", spec).Replace("'", "''") + "', " + string.Join(", ", arguments) + order + ")";
            });
        }

        private void RemoveFor(QuerySpecification node)
        {
            int index = node.ForClause.FirstTokenIndex - 1;
            while (node.ScriptTokenStream[index].TokenType != TSqlTokenType.For)
            {
                index--;
            }
            Replace(node.ScriptTokenStream[index].Offset, End(node.ForClause), "");
        }

        // The ORDER BY of a query that becomes one aggregate call moves into the call.
        private string OrderInside(QuerySpecification node)
        {
            if (node.OrderByClause == null)
            {
                return "";
            }
            string order = " " + Raw(node.OrderByClause);
            Replace(node.OrderByClause, "");
            return order;
        }

        // "A OUTER APPLY (SELECT c = N.v.value('.', 'type') FROM A.x.nodes('/path') N(v)) B", which splits an XML list,
        // becomes a join with json_each over the nodes' texts; B.c reads each text.
        private void Apply(TableReference reference)
        {
            if (reference is JoinParenthesisTableReference parenthesis)
            {
                Apply(parenthesis.Join);
                return;
            }
            if (!(reference is JoinTableReference join))
            {
                return;
            }
            Apply(join.FirstTableReference);
            Apply(join.SecondTableReference);
            if (!(join is UnqualifiedJoin apply) || apply.UnqualifiedJoinType != UnqualifiedJoinType.OuterApply && apply.UnqualifiedJoinType != UnqualifiedJoinType.CrossApply)
            {
                return;
            }
            if (!(apply.SecondTableReference is QueryDerivedTable derived) || !(First(derived.QueryExpression) is QuerySpecification spec)
                || spec.FromClause?.TableReferences.Count != 1 || !(spec.FromClause.TableReferences[0] is SchemaObjectFunctionTableReference nodes)
                || !Same(nodes.SchemaObject.BaseIdentifier.Value, "nodes") || nodes.Parameters.Count != 1 || derived.Alias == null)
            {
                throw Unsupported("CROSS/OUTER APPLY other than over XML .nodes()");
            }
            string alias = derived.Alias.Value;
            foreach (SelectElement element in spec.SelectElements)
            {
                if (!(element is SelectScalarExpression scalar) || !(scalar.Expression is FunctionCall value) || value.CallTarget == null
                    || !Same(value.FunctionName.Value, "value") || value.Parameters.Count != 2 || !(value.Parameters[0] is StringLiteral dot) || dot.Value != ".")
                {
                    throw Unsupported("OUTER APPLY select item other than .value('.', type)");
                }
                _applyColumns[alias + "." + ElementName(scalar)] = "TSQL_CONVERT(" + Raw(value.Parameters[1]) + ", " + Quote(alias) + ".value, NULL, NULL)";
            }
            IList<Identifier> column = nodes.SchemaObject.Identifiers;
            Replace(End(apply.FirstTableReference), apply.SecondTableReference.StartOffset, apply.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? " LEFT JOIN " : " JOIN ");
            Replace(apply.SecondTableReference, "json_each(TSQL_XML_NODES(" + string.Join(".", column.Take(column.Count - 1).Select(i => Quote(i.Value))) + ", "
                + Raw(nodes.Parameters[0]) + ")) AS " + Quote(alias));
            _applied.Add(apply.SecondTableReference);
        }

        public override void Visit(BinaryQueryExpression node)
        {
            _compoundMembers.Add(node.FirstQueryExpression);
            _compoundMembers.Add(node.SecondQueryExpression);
        }

        public override void Visit(QueryParenthesisExpression node)
        {
            if (_compoundMembers.Contains(node))
            {
                Open(node.StartOffset, "SELECT * FROM ");
            }
        }

        public override void ExplicitVisit(UpdateSpecification node)
        {
            if (node.TopRowFilter != null || node.FromClause != null)
            {
                throw Unsupported(node.FromClause != null ? "UPDATE … FROM" : "UPDATE TOP");
            }
            var scope = new Scope { Parent = Top };
            AddSources(node.Target, scope);
            _scopes.Push(scope);
            foreach (SetClause clause in node.SetClauses)
            {
                if (clause is AssignmentSetClause assignment && assignment.Column != null)
                {
                    IList<Identifier> identifiers = assignment.Column.MultiPartIdentifier.Identifiers;
                    if (identifiers.Count > 1)
                    {
                        Replace(identifiers[0].StartOffset, identifiers[identifiers.Count - 1].StartOffset, "");
                    }
                    WrapDate(ColumnKind(identifiers, scope), assignment.NewValue, scope);
                }
            }
            base.ExplicitVisit(node);
            _scopes.Pop();
        }

        public override void ExplicitVisit(DeleteSpecification node)
        {
            if (node.TopRowFilter != null)
            {
                throw Unsupported("DELETE TOP");
            }
            var scope = new Scope { Parent = Top };
            if (node.FromClause != null)
            {
                // "DELETE a FROM T a JOIN … WHERE …" deletes the rows of T that the join finds, by their rowid.
                foreach (TableReference reference in node.FromClause.TableReferences)
                {
                    AddSources(reference, scope);
                }
                string target = (node.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
                Source source = scope.Sources.FirstOrDefault(s => s.Table != null && (Same(s.Alias, target) || Same(s.Table, target)))
                    ?? throw Unsupported("DELETE … FROM of a table not in its FROM clause");
                Replace(node.Target.StartOffset, node.FromClause.StartOffset, "FROM " + Quote(source.Table) + " WHERE rowid IN (SELECT " + Quote(source.Alias) + ".rowid ");
                Close(End(node), ")");
            }
            else
            {
                if (NextToken(node.FirstTokenIndex, node).TokenType != TSqlTokenType.From)
                {
                    Open(node.Target.StartOffset, "FROM ");
                }
                AddSources(node.Target, scope);
            }
            _scopes.Push(scope);
            base.ExplicitVisit(node);
            _scopes.Pop();
        }

        public override void Visit(InsertSpecification node)
        {
            if (node.TopRowFilter != null)
            {
                throw Unsupported("INSERT TOP");
            }
            if (NextToken(node.FirstTokenIndex, node).TokenType != TSqlTokenType.Into)
            {
                Open(node.Target.StartOffset, "INTO ");
            }
            if (!(node.Target is NamedTableReference target))
            {
                return;
            }
            List<TSqlColumn> table = Columns(target.SchemaObject.BaseIdentifier.Value);
            List<TSqlColumn> columns;
            if (node.Columns.Count == 0)
            {
                // SQL Server fills the columns other than the identity one from a positional VALUES list.
                columns = table.Where(c => !c.IsIdentity).ToList();
                if (columns.Count < table.Count)
                {
                    Close(End(target), " (" + string.Join(", ", columns.Select(c => Quote(c.Name))) + ")");
                }
            }
            else
            {
                columns = node.Columns.Select(c => table.FirstOrDefault(t => Same(t.Name, c.MultiPartIdentifier.Identifiers.Last().Value))).ToList();
            }
            IEnumerable<IList<ScalarExpression>> rows = node.InsertSource is ValuesInsertSource values
                ? values.RowValues.Select(r => r.ColumnValues)
                : node.InsertSource is SelectInsertSource select && First(select.Select) is QuerySpecification spec && spec.SelectElements.All(e => e is SelectScalarExpression)
                    ? new[] { (IList<ScalarExpression>)spec.SelectElements.Cast<SelectScalarExpression>().Select(e => e.Expression).ToList() }
                    : Enumerable.Empty<IList<ScalarExpression>>();
            foreach (IList<ScalarExpression> row in rows)
            {
                for (int i = 0; i < row.Count && i < columns.Count; i++)
                {
                    WrapDate(columns[i] == null ? TSqlKind.Unknown : TSqlKinds.OfTypeName(columns[i].Type), row[i], Top);
                }
            }
        }

        // A string stored into or compared with a datetime is turned into the stand-in's date text first.
        private void WrapDate(TSqlKind target, ScalarExpression value, Scope scope)
        {
            if (target == TSqlKind.DateTime && Infer(value, scope) == TSqlKind.String)
            {
                Wrap(value, "TSQL_DT(", ")");
            }
        }

        private TSqlParserToken NextToken(int index, TSqlFragment fragment)
        {
            for (int i = index + 1; i <= fragment.LastTokenIndex; i++)
            {
                TSqlParserToken token = fragment.ScriptTokenStream[i];
                if (token.TokenType != TSqlTokenType.WhiteSpace && token.TokenType != TSqlTokenType.SingleLineComment && token.TokenType != TSqlTokenType.MultilineComment)
                {
                    return token;
                }
            }
            return fragment.ScriptTokenStream[fragment.LastTokenIndex];
        }

        public override void Visit(SchemaObjectName node)
        {
            string database = node.DatabaseIdentifier?.Value;
            string schema = node.SchemaIdentifier?.Value;
            string name = node.BaseIdentifier?.Value;
            if (Same(database, "master") && Same(name, "spt_values"))
            {
                Replace(node, "spt_values");
                _usesNumbers = true;
            }
            else if (Same(schema, "INFORMATION_SCHEMA") || Same(schema, "sys") && Catalog.Contains(name) || schema == null && database == null && Catalog.Contains(name))
            {
                // The catalog views the stand-in makes over SQLite's own catalog (SqlServerStandInConnection.EnsureCatalogViews).
                Replace(node, "tsql_" + (schema == null ? "" : schema.ToLowerInvariant() + "_") + name.ToLowerInvariant());
                _usesCatalog = true;
            }
            else if (Same(database, "msdb") && (Same(name, "sysjobs") || Same(name, "sysjobs_view") || Same(name, "sysjobsteps")))
            {
                // SQL Server Agent's tables, kept in the database (agent.sql).
                Replace(node, Same(name, "sysjobsteps") ? "msdb_sysjobsteps" : "msdb_sysjobs");
            }
            else if (name != null && name.StartsWith("#"))
            {
                Replace(node, Quote(name));
            }
            else if (schema != null || database != null)
            {
                // Database and schema names are dropped, so dbo.Orders, sales.Orders and
                // OtherDb.dbo.Orders all reach the one SQLite table Orders. In SQL Server these
                // can be three different tables.
                Replace(node.StartOffset, node.BaseIdentifier.StartOffset, "");
            }
        }

        private static readonly HashSet<string> Catalog = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TABLES", "COLUMNS", "objects", "tables", "columns", "sysobjects", "syscolumns"
        };

        public override void Visit(ColumnReferenceExpression node)
        {
            IList<Identifier> identifiers = node.MultiPartIdentifier?.Identifiers;
            if (identifiers != null && identifiers.Count == 2 && _applyColumns.TryGetValue(identifiers[0].Value + "." + identifiers[1].Value, out string value))
            {
                Replace(node, value);
            }
            else if (identifiers != null && identifiers.Count > 2)
            {
                // A column written with more than two parts (dbo.T.c) keeps only its table and
                // column, which folds schemas together the same way as for table names.
                Replace(identifiers[0].StartOffset, identifiers[identifiers.Count - 2].StartOffset, "");
            }
        }

        public override void Visit(NamedTableReference node)
        {
            if (node.TableHints.Count == 0)
            {
                return;
            }
            // Drop "WITH (NOLOCK)": from the parenthesis (and WITH) before the first hint to the one after the last.
            IList<TSqlParserToken> tokens = node.ScriptTokenStream;
            int open = node.TableHints[0].FirstTokenIndex - 1;
            while (tokens[open].TokenType != TSqlTokenType.LeftParenthesis)
            {
                open--;
            }
            int start = open;
            for (int i = open - 1; i > node.SchemaObject.LastTokenIndex; i--)
            {
                if (tokens[i].TokenType == TSqlTokenType.With)
                {
                    start = i;
                    break;
                }
                if (tokens[i].TokenType != TSqlTokenType.WhiteSpace)
                {
                    break;
                }
            }
            int close = node.TableHints[node.TableHints.Count - 1].LastTokenIndex + 1;
            while (tokens[close].TokenType != TSqlTokenType.RightParenthesis)
            {
                close++;
            }
            // Table hints such as NOLOCK or an index hint are removed and change nothing here. SQL
            // Server applies them; NOLOCK, for one, lets a query read rows that other transactions
            // have not committed.
            Replace(tokens[start].Offset, tokens[close].Offset + 1, "");
        }

        public override void Visit(FunctionCall node)
        {
            if (node.CallTarget != null && !_applied.Any(a => node.StartOffset >= a.StartOffset && End(node) <= End(a)))
            {
                throw Unsupported("XML method ." + node.FunctionName.Value + "()");
            }
            switch (node.FunctionName.Value.ToUpperInvariant())
            {
                case "ISNULL":
                    // IFNULL returns the first non-null value in that value's own type. SQL
                    // Server's ISNULL converts the result to the first argument's type. So
                    // ISNULL(c, 'abcdef'), over a varchar(2) column c that is NULL, gives 'ab' in
                    // SQL Server and 'abcdef' here.
                    Replace(node.FunctionName, "IFNULL");
                    break;
                case "DATEADD":
                case "DATEDIFF":
                case "DATEPART":
                case "DATENAME":
                    ScalarExpression part = node.Parameters[0];
                    if (part is ColumnReferenceExpression || part is IdentifierLiteral)
                    {
                        Replace(part, "'" + Raw(part).Trim('[', ']').ToLowerInvariant() + "'");
                    }
                    break;
                case "SCOPE_IDENTITY":
                    // last_insert_rowid() is the rowid of the connection's latest successful
                    // INSERT into any rowid table, whether it has an identity column or not, and 0
                    // when there has been none. SQL Server's SCOPE_IDENTITY is the last identity
                    // value made in the current scope, and NULL when there is none.
                    Replace(node, "last_insert_rowid()");
                    break;
                case "OBJECT_ID":
                    // The rowid of the table in SQLite's catalog, as tsql_sys_objects gives it.
                    Replace(node.StartOffset, node.Parameters[0].StartOffset, "(SELECT rowid FROM main.sqlite_master WHERE type IN ('table', 'view') AND name = TSQL_OBJECT_NAME(");
                    // The second argument of OBJECT_ID, an object type such as 'U', is dropped, so
                    // tables and views are found whatever type is asked for. The result is the
                    // row's rowid in sqlite_master. SQL Server also finds procedures and
                    // functions, and returns NULL for an object of another type: OBJECT_ID('V1',
                    // 'U') for a view V1 is NULL there and a number here.
                    Replace(End(node.Parameters[0]), End(node), ") COLLATE NOCASE)");
                    _usesCatalog = true;
                    break;
            }
        }

        public override void Visit(LeftFunctionCall node)
        {
            Replace(node.StartOffset, node.StartOffset + 4, "TSQL_LEFT");
        }

        public override void Visit(RightFunctionCall node)
        {
            Replace(node.StartOffset, node.StartOffset + 5, "TSQL_RIGHT");
        }

        public override void Visit(GlobalVariableExpression node)
        {
            if (Same(node.Name, "@@IDENTITY"))
            {
                // As with SCOPE_IDENTITY above, inserts into tables without an identity column
                // change this value, and it is 0 rather than SQL Server's NULL before any insert.
                // SQL Server's @@IDENTITY, by contrast, also takes in identity values made by
                // triggers.
                Replace(node, "last_insert_rowid()");
            }
            else if (Same(node.Name, "@@ROWCOUNT"))
            {
                // changes() counts the rows changed by the latest INSERT, UPDATE or DELETE. SQL
                // Server resets @@ROWCOUNT after every statement, SELECT included. After a SELECT
                // that returns 3 rows, @@ROWCOUNT is 3 there, while changes() still gives the
                // count of the data change before it.
                Replace(node, "changes()");
            }
            else
            {
                throw Unsupported(node.Name);
            }
        }

        public override void Visit(ConvertCall node)
        {
            Convert(node, node.DataType, node.Parameter, node.Style);
        }

        public override void Visit(CastCall node)
        {
            Convert(node, node.DataType, node.Parameter, null);
        }

        private void Convert(TSqlFragment call, DataTypeReference type, ScalarExpression value, ScalarExpression style)
        {
            string kind = Infer(value, Top) == TSqlKind.DateTime ? "'datetime'" : "NULL";
            Replace(call.StartOffset, value.StartOffset, "TSQL_CONVERT('" + TypeText(type, true) + "', ");
            Replace(End(value), End(call), ", " + (style == null ? "NULL" : Raw(style)) + ", " + kind + ")");
        }

        public override void Visit(StringLiteral node)
        {
            if (node.IsNational)
            {
                Replace(node.StartOffset, node.StartOffset + 1, "");
            }
        }

        public override void Visit(BinaryExpression node)
        {
            if (node.BinaryExpressionType == BinaryExpressionType.Add && Infer(node, Top) == TSqlKind.String)
            {
                Replace(End(node.FirstExpression), node.SecondExpression.StartOffset, " || ");
            }
        }

        public override void Visit(BooleanComparisonExpression node)
        {
            var kinds = new[] { Infer(node.FirstExpression, Top), Infer(node.SecondExpression, Top) };
            WrapDate(kinds[0], node.SecondExpression, Top);
            WrapDate(kinds[1], node.FirstExpression, Top);
            WrapNumber(kinds[0], node.SecondExpression);
            WrapNumber(kinds[1], node.FirstExpression);
            // Text compares without case, as SQL Server's default collation does, literals and parameters too.
            if (kinds.Contains(TSqlKind.String) && kinds.All(k => k == TSqlKind.String || k == TSqlKind.Unknown))
            {
                Close(End(node.SecondExpression), " COLLATE NOCASE");
            }
        }

        // A string parameter compared with a number is converted to a number, as SQL Server does (SQLite compares
        // a number with text as always smaller).
        private void WrapNumber(TSqlKind target, ScalarExpression value)
        {
            if (TSqlKinds.IsNumber(target) && value is VariableReference && Infer(value, Top) == TSqlKind.String)
            {
                // CAST(… AS REAL) turns text that is not a number into 0.0, so comparing an int
                // column with @p = 'abc' matches the rows holding 0. SQL Server converts to the
                // column's own type and fails with a conversion error, for 'abc' and for '1.5'
                // alike.
                Wrap(value, "CAST(", " AS REAL)");
            }
        }

        public override void Visit(BooleanTernaryExpression node)
        {
            WrapDate(Infer(node.FirstExpression, Top), node.SecondExpression, Top);
            WrapDate(Infer(node.FirstExpression, Top), node.ThirdExpression, Top);
        }

        public override void Visit(VariableReference node)
        {
            _variables.Add(node.Name);
        }

        // PIVOT (agg(v) FOR c IN ([a], [b])) AS T becomes a derived table grouped by the source's other columns,
        // with agg(CASE WHEN c = 'a' THEN v END) AS [a] for each listed value.
        public override void Visit(PivotedTableReference node)
        {
            if (node.ValueColumns.Count != 1 || node.Alias == null)
            {
                throw Unsupported("PIVOT over several value columns");
            }
            Replace(node, () =>
            {
                var scope = new Scope();
                AddSources(node.TableReference, scope);
                string pivot = node.PivotColumn.MultiPartIdentifier.Identifiers.Last().Value;
                string value = node.ValueColumns[0].MultiPartIdentifier.Identifiers.Last().Value;
                var groups = SourceOutputs(scope.Sources[0]).Select(c => c.Name).Where(n => !Same(n, pivot) && !Same(n, value)).Select(Quote).ToList();
                string aggregate = string.Join(".", node.AggregateFunctionIdentifier.Identifiers.Select(i => i.Value));
                var columns = groups.Concat(node.InColumns.Select(c => aggregate + "(CASE WHEN " + Quote(pivot) + " = '" + c.Value.Replace("'", "''") + "' THEN "
                    + Quote(value) + " END) AS " + Quote(c.Value)));
                return "(SELECT " + string.Join(", ", columns) + " FROM " + Render(node.TableReference)
                    + (groups.Count > 0 ? " GROUP BY " + string.Join(", ", groups) : "") + ") AS " + Quote(node.Alias.Value);
            });
        }

        public override void Visit(UnpivotedTableReference node)
        {
            throw Unsupported("UNPIVOT");
        }

        // (VALUES …) AS t(a, b) becomes (SELECT column1 AS a, column2 AS b FROM (VALUES …)) AS t.
        public override void Visit(InlineDerivedTable node)
        {
            int close = node.RowValues[node.RowValues.Count - 1].LastTokenIndex + 1;
            while (node.ScriptTokenStream[close].TokenType != TSqlTokenType.RightParenthesis)
            {
                close++;
            }
            Open(node.StartOffset, "(SELECT " + string.Join(", ", node.Columns.Select((c, i) => "column" + (i + 1) + " AS " + Quote(c.Value))) + " FROM ");
            Replace(node.ScriptTokenStream[close].Offset + 1, End(node), ") AS " + Quote(node.Alias.Value));
        }

        public override void Visit(SelectStatement node)
        {
            if (node.Into == null)
            {
                return;
            }
            int index = node.Into.FirstTokenIndex - 1;
            while (node.ScriptTokenStream[index].TokenType != TSqlTokenType.Into)
            {
                index--;
            }
            Replace(node.ScriptTokenStream[index].Offset, End(node.Into), "");
            _pending[node.Into.BaseIdentifier.Value] = First(node.QueryExpression) is QuerySpecification spec ? Outputs(spec) : throw Unsupported("SELECT … INTO from a UNION");
        }
    }
}
