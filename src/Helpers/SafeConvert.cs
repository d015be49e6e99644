using System;

namespace DalviTec.Helpers
{
    /// <summary>
    /// Conversions that give 0, an empty string or the given default where the value does not
    /// convert, instead of throwing.
    /// </summary>
    public static class SafeConvert
    {
        public static short SafeInt16(this string value)
        {
            short result;
            return Int16.TryParse(value, out result) ? result : (short)0;
        }

        public static long SafeInt64(this string value)
        {
            long result;
            return Int64.TryParse(value, out result) ? result : 0;
        }

        public static decimal SafeDecimal(this string value)
        {
            decimal result;
            return Decimal.TryParse(value, out result) ? result : 0;
        }

        public static string SafeString(this object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static DateTime SafeDateTime(this string value, DateTime defaultValue)
        {
            DateTime result;
            return DateTime.TryParse(value, out result) ? result : defaultValue;
        }
    }
}
