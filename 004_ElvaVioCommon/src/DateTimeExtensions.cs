using System;
using System.Globalization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for <see cref="DateTime"/>.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The invariant sortable form, e.g. "2024-05-31T17:04:32", which
        /// <see cref="DateTime.TryParse(string, IFormatProvider, DateTimeStyles, out DateTime)"/>
        /// with the invariant culture reads back.
        /// </summary>
        public static string ToSimplePersistableString(this DateTime value)
        {
            return value.ToString("s", CultureInfo.InvariantCulture);
        }
    }
}
