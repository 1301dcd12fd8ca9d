using Panda.ConfCenter;

namespace Panda.Common
{
    /// <summary>
    /// SQL text of the functions whose syntax differs between databases, in the dialect of
    /// ConfigHelper.WorkflowDbType: SQL Server's, else MySQL's.
    /// </summary>
    public static class SqlFunctionHelper
    {
        private static bool IsSqlServer => ConfigHelper.WorkflowDbType == DBType.SqlServer;

        public static string ISNULL(string expression, string replacement)
        {
            return IsSqlServer ? $"ISNULL({expression},{replacement})" : $"IFNULL({expression},{replacement})";
        }

        /// <summary>
        /// The date as text, cut after the given unit: "yyyy-MM-dd HH:mm:ss" for Second down
        /// to "yyyy-MM-dd" for Day.
        /// </summary>
        public static string DATE_FORMAT(string expression, TimeFormatType format)
        {
            if (IsSqlServer)
            {
                var length = format switch { TimeFormatType.Second => 19, TimeFormatType.Minute => 16, TimeFormatType.Hour => 13, _ => 10 };
                return $"CONVERT(varchar({length}),{expression},120)";
            }
            var pattern = format switch { TimeFormatType.Second => "%Y-%m-%d %H:%i:%s", TimeFormatType.Minute => "%Y-%m-%d %H:%i", TimeFormatType.Hour => "%Y-%m-%d %H", _ => "%Y-%m-%d" };
            return $"DATE_FORMAT({expression},'{pattern}')";
        }

        public static string DATE_ADD(string expression, int number, TimeType type)
        {
            return IsSqlServer ? $"DATEADD({type},{number},{expression})" : $"DATE_ADD({expression},INTERVAL {number} {type})";
        }

        public static string DATE_DIFF(string startExpression, string endExpression, TimeType type)
        {
            return IsSqlServer ? $"DATEDIFF({type},{startExpression},{endExpression})" : $"TIMESTAMPDIFF({type},{startExpression},{endExpression})";
        }
    }
}
