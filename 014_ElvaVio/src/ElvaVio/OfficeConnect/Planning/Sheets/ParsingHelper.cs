/*
 * Parses strings into bool, int or double with a fallback value. Empty input, failed parsing or
 * any other target type returns the fallback, which defaults to default(T). The fallback's type
 * code picks the parser, and ChangeType boxes the parsed value so it can be returned as T.
 * Examples: Parse<int>("12") gives 12, Parse<int>("x", 5) gives 5, and Parse<long>("12") gives 0.
 */
using System;
using System.Globalization;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public static class ParsingHelper
    {

        public static T Parse<T>(string value) where T : struct, IConvertible
        {
            return Parse<T>(value, default(T));
        }

        public static T Parse<T>(string value, T defaultValue) where T : struct, IConvertible
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            TypeCode typeCode = defaultValue.GetTypeCode();

            switch (typeCode)
            {
                case TypeCode.Boolean:
                    if (!bool.TryParse(value, out var boolResult))
                    {
                        return defaultValue;
                    }

                    return ChangeType<T, bool>(boolResult);
                case TypeCode.Int32:
                    // These TryParse calls use the current culture, while ChangeType below uses
                    // the invariant culture.
                    if (!int.TryParse(value, out var intResult))
                    {
                        return defaultValue;
                    }

                    return ChangeType<T, int>(intResult);
                case TypeCode.Double:
                    if (!double.TryParse(value, out var doubleResult))
                    {
                        return defaultValue;
                    }

                    return ChangeType<T, double>(doubleResult);
                default:
                    return defaultValue;
            }
        }

        private static T1 ChangeType<T1, T2>(T2 obj) where T2 : IConvertible
        {
            // Converting to the value's own type code keeps its type. The unboxing cast succeeds
            // because the switch only calls this with T2 matching T1.
            object value = Convert.ChangeType(obj, obj.GetTypeCode(), CultureInfo.InvariantCulture);
            return value == null ? default(T1) : (T1)value;
        }
    }
}
