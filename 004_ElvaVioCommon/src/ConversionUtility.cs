using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides safe conversion of strings to common types.
    /// </summary>
    public static class ConversionUtility
    {
        /// <summary>
        /// The dynamically accessed types
        /// </summary>
        public const DynamicallyAccessedMemberTypes DynamicallyAccessedTypes =
            DynamicallyAccessedMemberTypes.PublicConstructors |
            DynamicallyAccessedMemberTypes.PublicMethods |
            DynamicallyAccessedMemberTypes.PublicFields |
            DynamicallyAccessedMemberTypes.PublicProperties |
            DynamicallyAccessedMemberTypes.PublicEvents |
            DynamicallyAccessedMemberTypes.Interfaces;

        /// <summary>
        /// Converts an object to the equivelant string representation using the invariant culture.
        /// </summary>
        /// <typeparam name="T">The type of the value to convert to string.</typeparam>
        /// <param name="value">The value to convert.</param>
        /// <returns>The string representation of the value.</returns>
        public static string ConvertToInvariantString<[DynamicallyAccessedMembers(DynamicallyAccessedTypes)] T>(T value)
        {
            TypeConverter converter = GetTypeConverter<T>();
#pragma warning disable CA1062 // Validate arguments of public methods
            // Invariant culture keeps the text independent of the thread's regional settings, e.g.
            // 1.5 is written as "1.5" rather than "1,5".
            return converter.ConvertToInvariantString(value)!;
#pragma warning restore CA1062 // Validate arguments of public methods
        }

        /// <summary>
        /// Tries to convert a string to the specified type using the invariant culture.
        /// </summary>
        /// <typeparam name="T">The type to convert the string to.</typeparam>
        /// <param name="value">The value to convert.</param>
        /// <param name="convertedValue">The converted value.</param>
        /// <returns>True if the conversion was successful; otherwise, false.</returns>
        public static bool TryConvertValue<[DynamicallyAccessedMembers(DynamicallyAccessedTypes)] T>(string? value, out T? convertedValue)
        {
            // A null input returns false with the default value.
            convertedValue = default(T);
            if (value == null)
            {
                return false;
            }

            Type fieldType = typeof(T);
            // Only non-nullable enums take this path; a nullable enum reports IsEnum false and
            // goes to the type converter.
            if (fieldType.IsEnum)
            {
                return TryParseEnum(fieldType, value, out convertedValue);
            }

            // A nullable bool has type code Object, so it also goes to the converter and skips the
            // digit handling below.
            if (Type.GetTypeCode(fieldType) == TypeCode.Boolean)
            {
                // Current converter doesn't handle 0, 1
                if (bool.TryParse(value, out bool boolValue))
                {
                    convertedValue = (T)(object)boolValue;
                    return true;
                }

                // Any integer is accepted: "0" gives false and any other value, e.g. "-3", gives
                // true.
                if (int.TryParse(value, out int intValue))
                {
#pragma warning disable IDE0004
                    convertedValue = (T)(object)Convert.ToBoolean(intValue);
#pragma warning restore IDE0004
                    return true;
                }

                return false;
            }

            var converter = GetTypeConverter<T>();
            // Text the converter reports as invalid fails without attempting conversion.
            if (!converter.IsValid(value))
            {
                return false;
            }

#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                // Only FormatException is caught; other exceptions from the converter reach the
                // caller.
                convertedValue = (T?)converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value);
            }
            catch (FormatException)
            {
                return false;
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return true;
        }

        private static TypeConverter GetTypeConverter<[DynamicallyAccessedMembers(DynamicallyAccessedTypes)] T>() => TypeDescriptor.GetConverter(typeof(T));

        /// <summary>
        /// Parses an enum by name or number; any failure returns false with the default value.
        /// </summary>
        private static bool TryParseEnum<T>(Type enumType, string value, out T? result)
        {
            result = default(T);

            if (!enumType.IsEnum)
            {
                return false;
            }

            try
            {
                // Names match case-insensitively; numeric text also parses, including values with
                // no named member, e.g. "42".
                result = (T?)Enum.Parse(enumType, value, true);
                return true;
            }
            catch (ArgumentException e) when (e is not ArgumentNullException)
            {
                return false;
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (OverflowException)
            {
                return false;
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }
    }
}
