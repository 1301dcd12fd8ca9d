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
                case SelectStatement select:
                    Append(steps, Render(select), ResultKinds(select.QueryExpression));
                    break;
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                case DropTableStatement _:
                case DropIndexStatement _:
                    Append(steps, Render(statement), null);
                    break;
                case TruncateTableStatement truncate:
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
                    break;
                default:
                    throw Unsupported(statement.GetType().Name.Replace("Statement", ""));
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
                text += "INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            else
            {
                text += TypeText(column.DataType, false);
                if (TSqlKinds.OfTypeName(TypeText(column.DataType, false)) == TSqlKind.String)
                {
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
            public int Group;
            public int Sequence;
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

        // The text between start and end with the edits inside it applied; an opening edit at the end or a
        // closing one at the start belongs to the neighbouring fragment.
        private string Render(int start, int end)
        {
            var edits = _edits.Where(e => e.Start >= start && e.Start + e.Length <= end
                    && !(e.Length == 0 && e.Start == start && e.Group == Closing) && !(e.Length == 0 && e.Start == end && e.Group == Opening))
                .OrderBy(e => e.Start).ThenBy(e => e.Group).ThenBy(e => e.Sequence);
            var text = new System.Text.StringBuilder();
            int position = start;
            foreach (Edit edit in edits)
            {
                if (edit.Start < position)
                {
                    throw new InvalidOperationException("The stand-in made overlapping edits at offset " + edit.Start + " of: " + _sql);
                }
                text.Append(_sql, position, edit.Start - position).Append(edit.Text);
                position = edit.Start + edit.Length;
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

        private TSqlKind? SourceColumnKind(Source source, string column)
        {
            if (source.Table != null)
            {
                TSqlColumn found = _catalog.Columns(source.Table).FirstOrDefault(c => Same(c.Name, column));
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
                    return FirstKnown(searched.WhenClauses.Select(w => w.ThenExpression).Append(searched.ElseExpression), scope);
                case SimpleCaseExpression simple:
                    return FirstKnown(simple.WhenClauses.Select(w => w.ThenExpression).Append(simple.ElseExpression), scope);
                case CoalesceExpression coalesce:
                    return FirstKnown(coalesce.Expressions, scope);
                case NullIfExpression nullIf:
                    return Infer(nullIf.FirstExpression, scope);
                case IIfCall iif:
                    return FirstKnown(new[] { iif.ThenExpression, iif.ElseExpression }, scope);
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
            if (node.ForClause != null)
            {
                throw Unsupported(node.ForClause is JsonForClause ? "FOR JSON" : "FOR XML");
            }
            foreach (SelectElement element in node.SelectElements)
            {
                if (element is SelectScalarExpression scalar && scalar.ColumnName != null && scalar.ColumnName.StartOffset >= 0
                    && scalar.ColumnName.StartOffset < scalar.Expression.StartOffset)
                {
                    throw Unsupported("alias = expression in a select list");
                }
                if (element is SelectSetVariable)
                {
                    throw Unsupported("SELECT @variable = …");
                }
            }
            base.ExplicitVisit(node);
            _scopes.Pop();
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
            if (node.TopRowFilter != null || node.FromClause != null)
            {
                throw Unsupported(node.FromClause != null ? "DELETE … FROM … JOIN" : "DELETE TOP");
            }
            if (NextToken(node.FirstTokenIndex, node).TokenType != TSqlTokenType.From)
            {
                Open(node.Target.StartOffset, "FROM ");
            }
            var scope = new Scope { Parent = Top };
            AddSources(node.Target, scope);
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
            List<TSqlColumn> table = _catalog.Columns(target.SchemaObject.BaseIdentifier.Value);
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
            else if (Same(schema, "INFORMATION_SCHEMA"))
            {
                Replace(node, "INFORMATION_SCHEMA_" + name.ToUpperInvariant());
                _usesCatalog = true;
            }
            else if (schema != null || database != null)
            {
                Replace(node.StartOffset, node.BaseIdentifier.StartOffset, "");
            }
            if (name != null && name.StartsWith("#"))
            {
                throw Unsupported("#temp table");
            }
        }

        public override void Visit(ColumnReferenceExpression node)
        {
            IList<Identifier> identifiers = node.MultiPartIdentifier?.Identifiers;
            if (identifiers != null && identifiers.Count > 2)
            {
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
            Replace(tokens[start].Offset, tokens[close].Offset + 1, "");
        }

        public override void Visit(FunctionCall node)
        {
            if (node.CallTarget != null)
            {
                throw Unsupported("XML method ." + node.FunctionName.Value + "()");
            }
            switch (node.FunctionName.Value.ToUpperInvariant())
            {
                case "ISNULL":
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
                    Replace(node, "last_insert_rowid()");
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
                Replace(node, "last_insert_rowid()");
            }
            else if (Same(node.Name, "@@ROWCOUNT"))
            {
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
            WrapDate(Infer(node.FirstExpression, Top), node.SecondExpression, Top);
            WrapDate(Infer(node.SecondExpression, Top), node.FirstExpression, Top);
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

        public override void Visit(PivotedTableReference node)
        {
            throw Unsupported("PIVOT");
        }

        public override void Visit(UnpivotedTableReference node)
        {
            throw Unsupported("UNPIVOT");
        }

        public override void Visit(UnqualifiedJoin node)
        {
            if (node.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply || node.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply)
            {
                throw Unsupported("CROSS/OUTER APPLY");
            }
        }

        public override void Visit(InlineDerivedTable node)
        {
            throw Unsupported("(VALUES …) AS t(c, …)");
        }

        public override void Visit(SelectStatement node)
        {
            if (node.Into != null)
            {
                throw Unsupported("SELECT … INTO");
            }
        }
    }
}
