using System;

namespace Panda.Common
{
    public static class DataConvert
    {
        /// <summary>
        /// Compares two strings ordinally (null first): below, at or above 0.
        /// </summary>
        public static int CompareString(string a, string b, bool ignoreCase = false)
        {
            return string.Compare(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
