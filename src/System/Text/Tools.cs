/*
 * Extension helpers that turn loosely typed values, including null and DBNull, into times, dates,
 * ints and bools, returning null, 0 or false rather than throwing. They also give a standard
 * deviation, a Gridify sort and month boundaries. Except for integral input to ToBoolean,
 * conversion parses the value's ToString text with TryParse under the current culture.
 */
using Gridify;
using System.Collections.Generic;
using System.Linq;

namespace System.Text
{
    /// <summary>
    /// 通用扩展方法
    /// </summary>
    public static class Tools
    {
        public static string ToTimeString(this object obj, string format = "yyyy-MM-dd HH:mm:ss")
        {
            if (obj == null || obj == DBNull.Value)
            {
                return null;
            }
            if (DateTime.TryParse(obj.ToString(), out DateTime time))
            {
                return time.ToString(format);
            }
            return null;
        }

        public static DateTime? ToDateTime(this object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return null;
            }
            if (DateTime.TryParse(obj.ToString(), out DateTime time))
            {
                return time;
            }
            return null;
        }

        public static int ToInt32(this object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return 0;
            }
            // Only whole-number text parses; "12.5" or text beyond Int32 range gives 0, the same
            // as null.
            if (int.TryParse(obj.ToString(), out int value))
            {
                return value;
            }
            return 0;
        }

        public static bool ToBoolean(this object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return false;
            }
            // Integral values convert directly, 0 to false and any other number to true; other
            // input must read true or false, so the string "1" gives false.
            if (obj is int || obj is long || obj is short || obj is byte)
            {
                return Convert.ToBoolean(obj);
            }
            if (bool.TryParse(obj.ToString(), out bool value))
            {
                return value;
            }
            return false;
        }

        /// <summary>
        /// 标准差
        /// </summary>
        public static double GetStdDev(this IEnumerable<double> values)
        {
            double result = 0d;
            if (values.Count() > 0)
            {
                double avg = values.Average();
                // Divides by Count − 1: for 2, 4, 4, 4, 5, 5, 7, 9 the mean is 5, the squares sum
                // to 32, and √(32/7) ≈ 2.138.
                result = Math.Sqrt(values.Sum(d => Math.Pow(d - avg, 2d)) / (values.Count() - 1));
            }
            return result;
        }

        public static IEnumerable<T> Order<T>(this IEnumerable<T> Source, string SortFields)
        {
            if (!string.IsNullOrWhiteSpace(SortFields))
            {
                // A blank SortFields returns the source untouched; otherwise the sorted result is
                // materialized with ToList.
                return Source.AsQueryable().ApplyOrdering(SortFields, null, false).ToList();
            }
            return Source;
        }

        /// <summary>
        /// 月初
        /// </summary>
        public static DateTime GetMonthFirstDay(this DateTime datetime)
        {
            return new DateTime(datetime.Year, datetime.Month, 1);
        }

        /// <summary>
        /// 月末
        /// </summary>
        public static DateTime GetMonthLastDay(this DateTime datetime)
        {
            DateTime first = new DateTime(datetime.Year, datetime.Month, 1);
            // The first day of the next month minus one day gives the last day, so February in a
            // leap year ends on the 29th; the time of day is dropped.
            first = first.AddMonths(1);
            return first.AddDays(-1d);
        }
    }
}
