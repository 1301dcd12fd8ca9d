// Stands in for the T-SQL built-in functions the project's SQL calls that SQLite lacks (GETDATE, DATEADD,
// DATEDIFF, DATEPART, LEN, CHARINDEX, LEFT, RIGHT, STUFF, CONVERT/CAST, STDEV, DB_NAME, and what FOR XML PATH(''),
// FOR JSON AUTO and XML .nodes() give), registered as C# functions on each SQLite connection the stand-in opens.
// Dates are text 'yyyy-MM-dd HH:mm:ss.fff'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    internal static class TSqlFunctions
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private static readonly string[] DateFormats =
        {
            DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd", "yyyyMMdd", "yyyy-M-d H:m:s", "yyyy-M-d"
        };

        private static readonly Dictionary<string, string> DateParts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["year"] = "year", ["yy"] = "year", ["yyyy"] = "year",
            ["quarter"] = "quarter", ["qq"] = "quarter", ["q"] = "quarter",
            ["month"] = "month", ["mm"] = "month", ["m"] = "month",
            ["dayofyear"] = "dayofyear", ["dy"] = "dayofyear", ["y"] = "dayofyear",
            ["day"] = "day", ["dd"] = "day", ["d"] = "day",
            ["week"] = "week", ["wk"] = "week", ["ww"] = "week",
            ["weekday"] = "weekday", ["dw"] = "weekday", ["w"] = "weekday",
            ["hour"] = "hour", ["hh"] = "hour",
            ["minute"] = "minute", ["mi"] = "minute", ["n"] = "minute",
            ["second"] = "second", ["ss"] = "second", ["s"] = "second",
            ["millisecond"] = "millisecond", ["ms"] = "millisecond"
        };

        public static void Register(SqliteConnection connection, string database)
        {
            connection.CreateFunction("DB_NAME", () => database, true);
            // GETDATE returns DateTime.Now formatted to whole milliseconds. SQL Server's datetime
            // rounds to steps of about 3.33 ms, so the last digit here can differ from what SQL
            // Server would return.
            connection.CreateFunction("GETDATE", () => FormatDate(DateTime.Now), false);
            connection.CreateFunction<string, object, object, object>("DATEADD", DateAdd, true);
            connection.CreateFunction<string, object, object, object>("DATEDIFF", DateDiff, true);
            connection.CreateFunction<string, object, object>("DATEPART", DatePart, true);
            connection.CreateFunction<object, object>("LEN", value => IsNull(value) ? null : (object)(long)Text(value).TrimEnd(' ').Length, true);
            connection.CreateFunction<object, object, object>("CHARINDEX", (find, text) => CharIndex(find, text, 1L), true);
            connection.CreateFunction<object, object, object, object>("CHARINDEX", CharIndex, true);
            connection.CreateFunction<object, object, object>("TSQL_LEFT", (text, count) => Part(text, count, true), true);
            connection.CreateFunction<object, object, object>("TSQL_RIGHT", (text, count) => Part(text, count, false), true);
            connection.CreateFunction<string, object, object, string, object>("TSQL_CONVERT", Convert, true);
            connection.CreateFunction<object, object>("TSQL_DT", value => value is string s && ParseDate(s) is DateTime d ? FormatDate(d) : value, true);
            connection.CreateFunction<string, string>("TSQL_TYPENAME", type => BaseType(type) == "integer" ? "int" : BaseType(type), true);
            connection.CreateFunction<string, object>("TSQL_TYPELENGTH", TypeLength, true);
            connection.CreateFunction<object, object, object, object, object>("STUFF", Stuff, true);
            connection.CreateFunction<string, string>("TSQL_OBJECT_NAME", ObjectName, true);
            connection.CreateFunction<object, string, object>("TSQL_XML_NODES", XmlNodes, true);
            connection.CreateAggregate("TSQL_FOR_XML", (StringBuilder)null, (StringBuilder text, object value) => (text ?? new StringBuilder()).Append(IsNull(value) ? ""
                : Text(value).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "&#x0D;")), text => text?.ToString(), true);
            connection.CreateAggregate("TSQL_JSON_AUTO", (List<object[]>)null, (List<object[]> rows, object[] values) =>
            {
                rows = rows ?? new List<object[]>();
                rows.Add(values);
                return rows;
            }, JsonAuto, true);
            connection.CreateAggregate("STDEV", (Count: 0L, Mean: 0d, M2: 0d), ((long Count, double Mean, double M2) state, object value) => StdevStep(state, value), state => StdevResult(state), true);
        }

        public static string FormatDate(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime? ParseDate(string text)
        {
            text = text.Trim();
            if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return value;
            }
            return null;
        }

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        private static string Text(object value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static DateTime ToDate(object value)
        {
            switch (value)
            {
                case string s:
                    return ParseDate(s) ?? throw new FormatException("Conversion failed when converting date and/or time from character string '" + s + "'.");
                case long days:
                    return new DateTime(1900, 1, 1).AddDays(days);
                case double days:
                    return new DateTime(1900, 1, 1).AddDays(days);
                default:
                    throw new FormatException("Cannot convert " + value + " to datetime.");
            }
        }

        private static string Part(string part)
        {
            return DateParts.TryGetValue(part, out string name) ? name : throw new NotSupportedException("T-SQL construct not supported by the stand-in: datepart " + part);
        }

        private static object DateAdd(string part, object number, object date)
        {
            if (IsNull(number) || IsNull(date))
            {
                return null;
            }
            DateTime d = ToDate(date);
            int n = (int)System.Convert.ToDouble(number, CultureInfo.InvariantCulture);
            switch (Part(part))
            {
                case "year":
                    return FormatDate(d.AddYears(n));
                case "quarter":
                    return FormatDate(d.AddMonths(3 * n));
                case "month":
                    return FormatDate(d.AddMonths(n));
                case "week":
                    return FormatDate(d.AddDays(7 * n));
                case "hour":
                    return FormatDate(d.AddHours(n));
                case "minute":
                    return FormatDate(d.AddMinutes(n));
                case "second":
                    return FormatDate(d.AddSeconds(n));
                case "millisecond":
                    return FormatDate(d.AddMilliseconds(n));
                default:
                    return FormatDate(d.AddDays(n));
            }
        }

        // DATEDIFF counts the boundaries of the datepart crossed between the two dates, as T-SQL does.
        private static object DateDiff(string part, object from, object to)
        {
            if (IsNull(from) || IsNull(to))
            {
                return null;
            }
            DateTime a = ToDate(from);
            DateTime b = ToDate(to);
            switch (Part(part))
            {
                case "year":
                    return (long)(b.Year - a.Year);
                case "quarter":
                    return (long)(b.Year * 4 + (b.Month - 1) / 3 - a.Year * 4 - (a.Month - 1) / 3);
                case "month":
                    return (long)(b.Year * 12 + b.Month - a.Year * 12 - a.Month);
                case "week":
                    return Weeks(b) - Weeks(a);
                case "hour":
                    // Hour, minute, second and millisecond differences come back as a long and
                    // never overflow here. SQL Server's DATEDIFF returns int and raises an
                    // overflow error, for example for milliseconds across more than about 24 days.
                    return Ticks(b, a, TimeSpan.TicksPerHour);
                case "minute":
                    return Ticks(b, a, TimeSpan.TicksPerMinute);
                case "second":
                    return Ticks(b, a, TimeSpan.TicksPerSecond);
                case "millisecond":
                    return Ticks(b, a, TimeSpan.TicksPerMillisecond);
                default:
                    return (long)(b.Date - a.Date).TotalDays;
            }
        }

        private static long Ticks(DateTime b, DateTime a, long unit)
        {
            return b.Ticks / unit - a.Ticks / unit;
        }

        // Whole weeks since a Sunday (weeks start on Sunday, the default DATEFIRST 7).
        private static long Weeks(DateTime d)
        {
            return (long)Math.Floor((d.Date - new DateTime(1900, 1, 7)).TotalDays / 7);
        }

        private static object DatePart(string part, object date)
        {
            if (IsNull(date))
            {
                return null;
            }
            DateTime d = ToDate(date);
            switch (Part(part))
            {
                case "year":
                    return (long)d.Year;
                case "quarter":
                    return (long)((d.Month - 1) / 3 + 1);
                case "month":
                    return (long)d.Month;
                case "dayofyear":
                    return (long)d.DayOfYear;
                case "week":
                    return (long)((d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1);
                case "weekday":
                    // Weekday is fixed with Sunday as 1, whatever SET DATEFIRST says. In SQL
                    // Server the number depends on the session's DATEFIRST setting.
                    return (long)d.DayOfWeek + 1;
                case "hour":
                    return (long)d.Hour;
                case "minute":
                    return (long)d.Minute;
                case "second":
                    return (long)d.Second;
                case "millisecond":
                    return (long)d.Millisecond;
                default:
                    return (long)d.Day;
            }
        }

        private static object CharIndex(object find, object text, object start)
        {
            if (IsNull(find) || IsNull(text))
            {
                return null;
            }
            string s = Text(text);
            int from = Math.Max((int)System.Convert.ToInt64(start, CultureInfo.InvariantCulture), 1) - 1;
            return from > s.Length ? 0L : (long)(s.IndexOf(Text(find), from, StringComparison.OrdinalIgnoreCase) + 1);
        }

        private static object Part(object text, object count, bool left)
        {
            if (IsNull(text) || IsNull(count))
            {
                return null;
            }
            string s = Text(text);
            // A negative count is clamped to 0 and gives an empty string. SQL Server's LEFT and
            // RIGHT raise an invalid length error instead.
            int n = Math.Min(Math.Max((int)System.Convert.ToInt64(count, CultureInfo.InvariantCulture), 0), s.Length);
            return left ? s.Substring(0, n) : s.Substring(s.Length - n);
        }

        private static string BaseType(string type)
        {
            int paren = type.IndexOf('(');
            return (paren < 0 ? type : type.Substring(0, paren)).Trim().Trim('[', ']').ToLowerInvariant();
        }

        private static object TypeLength(string type)
        {
            string name = BaseType(type);
            if (!name.Contains("char") && name != "text" && name != "ntext")
            {
                return null;
            }
            int paren = type.IndexOf('(');
            return paren < 0 ? -1L : long.TryParse(type.Substring(paren + 1).TrimEnd(')', ' '), out long length) ? length : -1L;
        }

        // CONVERT(type, value[, style]) and CAST(value AS type); kind is 'datetime' when the value is a T-SQL date.
        private static object Convert(string type, object value, object style, string kind)
        {
            if (IsNull(value))
            {
                return null;
            }
            string name = BaseType(type);
            int paren = type.IndexOf('(');
            string[] args = paren < 0 ? new string[0] : type.Substring(paren + 1).TrimEnd(')', ' ').Split(',');
            switch (name)
            {
                case "char":
                case "nchar":
                case "varchar":
                case "nvarchar":
                case "text":
                case "ntext":
                case "sysname":
                case "xml":
                    string s = value is double f ? f.ToString(CultureInfo.InvariantCulture) : Text(value);
                    if (value is string && (kind == "datetime" || (kind == null && s.Length == DateFormat.Length && ParseDate(s) != null)))
                    {
                        s = FormatStyle(ToDate(s), IsNull(style) ? 0 : (int)System.Convert.ToInt64(style, CultureInfo.InvariantCulture));
                    }
                    // With no length given, char and nchar become one character long here. SQL
                    // Server's CAST and CONVERT default to a length of 30 for every character
                    // type.
                    if (args.Length == 0 && (name == "char" || name == "nchar"))
                    {
                        args = new[] { "1" };
                    }
                    int length = args.Length == 0 ? (name.EndsWith("text") || name == "xml" ? int.MaxValue : 30)
                        : args[0].Trim().Equals("max", StringComparison.OrdinalIgnoreCase) ? int.MaxValue : int.Parse(args[0], CultureInfo.InvariantCulture);
                    s = s.Length > length ? s.Substring(0, length) : s;
                    return name == "char" || name == "nchar" ? s.PadRight(length) : s;
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                    return FormatDate(ToDate(value));
                case "date":
                    return ToDate(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case "int":
                case "bigint":
                case "smallint":
                case "tinyint":
                    return value is string t ? long.Parse(t.Trim(), CultureInfo.InvariantCulture) : (long)System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney":
                    int scale = name.EndsWith("money") ? 4 : args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 0;
                    decimal m = value is string u ? decimal.Parse(u.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    // The rounded decimal comes back as a double, so exact decimal digits can be
                    // lost. The precision argument is never checked, so values too large for it
                    // give no arithmetic overflow error as they would in SQL Server.
                    return (double)Math.Round(m, scale, MidpointRounding.AwayFromZero);
                case "float":
                case "real":
                    return value is string r ? double.Parse(r.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "bit":
                    // Strings other than 'true' or '1' quietly become 0. SQL Server accepts 'TRUE'
                    // and 'FALSE' and numeric strings, and raises a conversion error for any other
                    // text.
                    return value is string b ? (b.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || b.Trim() == "1" ? 1L : 0L)
                        : System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0 ? 1L : 0L;
                case "uniqueidentifier":
                    return Guid.Parse(Text(value)).ToString().ToUpperInvariant();
                default:
                    throw new NotSupportedException("T-SQL construct not supported by the stand-in: CONVERT to " + type);
            }
        }

        // The CONVERT date styles the project's SQL uses.
        private static string FormatStyle(DateTime d, int style)
        {
            switch (style)
            {
                case 0:
                case 100:
                    return d.ToString("MMM", CultureInfo.InvariantCulture) + " " + d.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2) + " " + d.Year + " "
                        + (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString(CultureInfo.InvariantCulture).PadLeft(2) + d.ToString(":mmtt", CultureInfo.InvariantCulture);
                case 8:
                case 108:
                    return d.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                case 20:
                case 120:
                    return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case 21:
                case 121:
                    return FormatDate(d);
                case 23:
                    return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case 111:
                    return d.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                case 112:
                    return d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                case 126:
                    return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                default:
                    // Only the styles listed above are handled, and every other style throws. SQL
                    // Server accepts many more date styles.
                    throw new NotSupportedException("T-SQL construct not supported by the stand-in: CONVERT style " + style);
            }
        }

        private static object Stuff(object text, object start, object length, object insert)
        {
            if (IsNull(text) || IsNull(start) || IsNull(length))
            {
                return null;
            }
            string s = Text(text);
            int from = (int)System.Convert.ToInt64(start, CultureInfo.InvariantCulture);
            int count = (int)System.Convert.ToInt64(length, CultureInfo.InvariantCulture);
            if (from < 1 || from > s.Length || count < 0)
            {
                return null;
            }
            return s.Remove(from - 1, Math.Min(count, s.Length - from + 1)).Insert(from - 1, IsNull(insert) ? "" : Text(insert));
        }

        // The table name in an OBJECT_ID argument such as N'[dbo].[name]'.
        private static string ObjectName(string name)
        {
            if (name == null)
            {
                return null;
            }
            string last = name.EndsWith("]") ? name.Substring(name.LastIndexOf("[", StringComparison.Ordinal)) : name.Split('.').Last();
            return last.Trim().Trim('[', ']', '"');
        }

        // The texts of the elements an XPath such as '/root/v' selects, as a JSON array for json_each.
        private static object XmlNodes(object xml, string path)
        {
            if (IsNull(xml))
            {
                return null;
            }
            return JsonSerializer.Serialize(XDocument.Parse(Text(xml)).XPathSelectElements(path).Select(e => e.Value).ToList());
        }

        // FOR JSON AUTO over the rows: values[0] names each column, the table alias it is nested under ('' at the top)
        // and its kind; rows in a row with the same top-level values are nested in one object. NULLs are left out.
        private static object JsonAuto(List<object[]> rows)
        {
            if (rows == null || rows.Count == 0)
            {
                return null;
            }
            var columns = ((string)rows[0][0]).Split('\u001e').Select(c => c.Split('\u001f')).ToList();
            var groups = columns.Select(c => c[1]).Where(g => g != "").Distinct().ToList();
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartArray();
                int i = 0;
                while (i < rows.Count)
                {
                    string key = TopKey(rows[i], columns);
                    writer.WriteStartObject();
                    WriteColumns(writer, rows[i], columns, "");
                    int end = i;
                    while (end < rows.Count && TopKey(rows[end], columns) == key)
                    {
                        end++;
                    }
                    foreach (string group in groups)
                    {
                        writer.WriteStartArray(group);
                        for (int j = i; j < end; j++)
                        {
                            writer.WriteStartObject();
                            WriteColumns(writer, rows[j], columns, group);
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                    writer.WriteEndObject();
                    i = end;
                }
                writer.WriteEndArray();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static string TopKey(object[] row, List<string[]> columns)
        {
            return string.Join("\u001f", columns.Select((c, i) => c[1] == "" ? Text(row[i + 1]) : ""));
        }

        private static void WriteColumns(Utf8JsonWriter writer, object[] row, List<string[]> columns, string group)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                object value = row[i + 1];
                if (columns[i][1] != group || IsNull(value))
                {
                    continue;
                }
                string name = columns[i][0];
                switch (columns[i][2])
                {
                    case "DateTime" when value is string s && ParseDate(s) is DateTime d:
                        writer.WriteString(name, d.ToString(d.Millisecond == 0 ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
                        break;
                    case "Bit":
                        writer.WriteBoolean(name, System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0);
                        break;
                    default:
                        if (value is long l)
                        {
                            writer.WriteNumber(name, l);
                        }
                        else if (value is double f)
                        {
                            writer.WriteNumber(name, f);
                        }
                        else
                        {
                            writer.WriteString(name, Text(value));
                        }
                        break;
                }
            }
        }

        private static (long Count, double Mean, double M2) StdevStep((long Count, double Mean, double M2) state, object value)
        {
            if (IsNull(value))
            {
                return state;
            }
            double x = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            long count = state.Count + 1;
            double mean = state.Mean + (x - state.Mean) / count;
            return (count, mean, state.M2 + (x - state.Mean) * (x - mean));
        }

        private static object StdevResult((long Count, double Mean, double M2) state)
        {
            return state.Count < 2 ? null : (object)Math.Sqrt(state.M2 / (state.Count - 1));
        }
    }
}
