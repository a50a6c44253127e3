using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides string extensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Converts string to secure string.
        /// </summary>
        /// <param name="unsecureText">Unsecure text.</param>
        public static SecureString ConvertToSecureString(this string unsecureText)
        {
            // Null and empty input both throw, so a returned SecureString always holds at least
            // one character.
            if (string.IsNullOrEmpty(unsecureText))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(unsecureText));
            }

            // The SecureString is handed back undisposed and the caller owns it; it is disposed
            // here only if appending throws.
            return GeneralUtility.SafeDisposableExecute<SecureString>(secureString =>
            {
                // Each character is appended one at a time because SecureString has no constructor
                // taking a managed string.
                foreach (char c in unsecureText.ToCharArray())
                {
                    secureString.AppendChar(c);
                }
            });
        }

        /// <summary>
        /// Converts secure string back to plain text.
        /// </summary>
        /// <param name="secureText">Secure text.</param>
        public static string ConvertToUnsecureString(this SecureString secureText)
        {
            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secureText);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        /// <summary>
        /// Parses as integer with invariant culture.
        /// </summary>
        /// <param name="number">Number to parse.</param>
        public static int ParseAsInt(this string number)
        {
            // Unparseable, null, empty and out-of-range input all give 0, so a parsed "0" can't be
            // told apart from a failure here.
            if (!number.TryParseAsInt(out int result))
            {
                return 0;
            }

            return result;
        }

        /// <summary>
        /// Tries to parse as integer with invariant culture.
        /// </summary>
        /// <param name="number">Number to parse.</param>
        /// <param name="result">Result.</param>
        public static bool TryParseAsInt(this string number, out int result)
        {
            // NumberStyles.Integer allows surrounding white space and a leading sign but no group
            // separators; for example " -12 " gives -12 and "1,000" fails.
            return int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        public static bool EqualsOrdinal(this string a, string b)
        {
            // Two null strings compare as equal and null against any non-null string is false;
            // this never throws.
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        /// <summary>
        /// Represents Contains with comparison type support not targetting 4.8.1.
        /// </summary>
        /// <param name="source">Source to check.</param>
        /// <param name="value">Value to find.</param>
        /// <param name="stringComparison">String comparison type.</param>
        public static bool Contains(this string source, string value, StringComparison stringComparison)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // An empty value matches at index 0, so Contains returns true for any non-null source.
            return source.IndexOf(value, stringComparison) >= 0;
        }

        /// <summary>
        /// Represents Replace with comparison type support not targetting 4.8.1.
        /// </summary>
        /// <param name="source">Source to check.</param>
        /// <param name="oldValue">Value to find.</param>
        /// <param name="newValue">Value to replace with.</param>
        /// <param name="comparison">String comparison type.</param>
        public static string Replace(this string source, string oldValue, string newValue, StringComparison comparison)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (string.IsNullOrEmpty(oldValue))
            {
                throw new ArgumentException("Value can't be null or empty.", "oldValue");
            }

            var result = new StringBuilder();
            int previousIndex = 0;
            int index = source.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                result.Append(source, previousIndex, index - previousIndex);
                result.Append(newValue);
                index += oldValue.Length;
                previousIndex = index;
                index = source.IndexOf(oldValue, index, comparison);
            }

            result.Append(source, previousIndex, source.Length - previousIndex);
            return result.ToString();
        }

        /// <summary>
        /// Represents GetHashCode with comparison type support not targetting 4.8.1.
        /// </summary>
        /// <param name="source">Source to check.</param>
        public static int GetHashCode(this string source, StringComparison comparison)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            switch (comparison)
            {
                case StringComparison.CurrentCulture:
                    return StringComparer.CurrentCulture.GetHashCode(source);
                case StringComparison.CurrentCultureIgnoreCase:
                    return StringComparer.CurrentCultureIgnoreCase.GetHashCode(source);
                case StringComparison.InvariantCulture:
                    return StringComparer.InvariantCulture.GetHashCode(source);
                case StringComparison.InvariantCultureIgnoreCase:
                    return StringComparer.InvariantCultureIgnoreCase.GetHashCode(source);
                case StringComparison.OrdinalIgnoreCase:
                    return StringComparer.OrdinalIgnoreCase.GetHashCode(source);
                default:
                    return source.GetHashCode();
            }
        }

        // It takes only char type as parameter so it's faster that the overloaded version form .NET
        /// <summary>
        /// Check if a string ends with a character.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <param name="value">Character to check.</param>
        public static bool EndsWith(this string source, char value)
        {
            Throw.IfNull(source, nameof(source));
            // The null character is rejected outright, before the empty-source check.
            if (value == '\0')
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Null character can't be used.");
            }

            // An empty source never ends with any character.
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }

            int index = source.Length - 1;
            // The unsigned cast folds the lower and upper bound checks into one comparison, since
            // a negative index becomes a very large unsigned value.
            return ((uint)index < (uint)source.Length) && (source[index] == value);
        }

        // Doesn't support the overloaded version from .NET taking the start index as that is like using SubString feature.
        /// <summary>
        /// Represents IndexOf with comparison type support not targetting 4.8.1.
        /// </summary>
        /// <param name="source">Source to find index in.</param>
        /// <param name="value">Value to find.</param>
        /// <param name="comparisonType">String comparison type.</param>
        public static int IndexOf(this string source, char value, StringComparison comparisonType)
        {
            Throw.IfNull(source, nameof(source));
            switch (comparisonType)
            {
                case StringComparison.CurrentCulture:
                case StringComparison.CurrentCultureIgnoreCase:
                    {
                        // Only the case option is taken from the comparison type, so culture rules
                        // such as ignorable characters still apply.
                        return CultureInfo.CurrentCulture.CompareInfo.IndexOf(source, value, GetCaseCompareOfComparisonCulture(comparisonType));
                    }

                case StringComparison.InvariantCulture:
                case StringComparison.InvariantCultureIgnoreCase:
                    {
                        return CultureInfo.InvariantCulture.CompareInfo.IndexOf(source, value, GetCaseCompareOfComparisonCulture(comparisonType));
                    }

                case StringComparison.Ordinal:
                    {
                        // This is a plain char match with no culture or case rules.
                        return source.IndexOf(value);
                    }

                case StringComparison.OrdinalIgnoreCase:
                    {
                        // Not converting to char to string each time if needed to be used in a loop that's intentional
                        //// Refer https://referencesource.microsoft.com/#mscorlib/system/string.cs,b975d3b7da1161e6,references
                        return source.IndexOf(value.ToString(), StringComparison.OrdinalIgnoreCase);
                    }

                // Any value outside the six defined comparison types throws.
                default:
                    {
                        throw new ArgumentException("Unsupported comparison type", "comparisonType");
                    }
            }
        }

        // Refer https://referencesource.microsoft.com/#mscorlib/system/string.cs,7c067dc4401d043f for the following way to get the case
        // option for case-insensitive culture comparers.
        private static CompareOptions GetCaseCompareOfComparisonCulture(StringComparison comparisonType)
        {
            // Culture comparers are the 0, 1, 2 & 3 enums. In all of those cases the case insensitive versions are just 1 more than the case
            // sensitive versions. So just do a bit wise & with 1 to get the right case option.
            return (CompareOptions)((int)comparisonType & 1);
        }
    }
}
