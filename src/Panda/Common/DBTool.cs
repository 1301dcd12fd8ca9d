using System;
using System.Globalization;

namespace Panda.Common
{
    /// <summary>
    /// Converters for DataRow cells and other loosely typed values: null, DBNull and text that
    /// does not parse give the type's empty value. ToDateTime is static only, so it does not
    /// clash with System.Text.Tools.ToDateTime(this object).
    /// </summary>
    public static class DBTool
    {
        public static string ToString(object obj)
        {
            return obj == null || obj == DBNull.Value ? "" : obj.ToString();
        }

        public static int ToInt(this object obj)
        {
            return (int)(ParseDouble(obj) ?? 0);
        }

        public static long ToInt64(this object obj)
        {
            return (long)(ParseDouble(obj) ?? 0);
        }

        public static bool ToBool(object obj)
        {
            return bool.TryParse(ToString(obj), out bool value) ? value : (ParseDouble(obj) ?? 0) != 0;
        }

        public static float ToFloat(object obj)
        {
            return (float)(ParseDouble(obj) ?? 0);
        }

        /// <summary>
        /// The value rounded to Precison decimals; 0 leaves it unrounded (callers pass 0 for a
        /// reading they then format with its own decimals, DeviceService.7.cs:574).
        /// </summary>
        public static double ToDouble(this object obj, int Precison = 2)
        {
            return ToDoubleNull(obj, Precison) ?? 0;
        }

        /// <summary>
        /// The value rounded to Precison decimals (0: unrounded), or null when there is none.
        /// </summary>
        public static double? ToDoubleNull(this object obj, int Precison = 2)
        {
            var value = ParseDouble(obj);
            return value.HasValue ? (Precison > 0 ? Math.Round(value.Value, Precison) : value) : null;
        }

        public static decimal ToDecimal(this object obj, int Precison = 2)
        {
            decimal.TryParse(ToString(obj), NumberStyles.Float, CultureInfo.CurrentCulture, out decimal value);
            return Math.Round(value, Precison);
        }

        public static DateTime ToDateTime(object obj)
        {
            return ToDateTimeNull(obj) ?? DateTime.MinValue;
        }

        public static DateTime? ToDateTimeNull(object obj)
        {
            if (obj is DateTime time)
            {
                return time;
            }
            return DateTime.TryParse(ToString(obj), out time) ? time : null;
        }

        /// <summary>
        /// The date formatted, or "" when the value is not a date.
        /// </summary>
        public static string ToDateString(this object obj, string format = "yyyy-MM-dd HH:mm:ss")
        {
            var time = ToDateTimeNull(obj);
            return time.HasValue ? time.Value.ToString(format) : "";
        }

        /// <summary>
        /// Splits a comma list, e.g. for an "in @codes" parameter; null gives an empty array.
        /// </summary>
        public static string[] ToStringArray(this string str)
        {
            return string.IsNullOrEmpty(str) ? new string[0] : str.Split(',');
        }

        public static long ToUnixTimeSeconds(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        private static double? ParseDouble(object obj)
        {
            return double.TryParse(ToString(obj), NumberStyles.Float, CultureInfo.CurrentCulture, out double value) ? value : null;
        }
    }
}
