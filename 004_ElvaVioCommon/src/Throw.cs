using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace ElvaVio.Common
{
    /// <summary>
    /// Argument guards. Each method returns the checked value, so a constructor can check and
    /// assign in one statement.
    /// </summary>
    public static class Throw
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when <paramref name="value"/> is null.
        /// </summary>
        public static T IfNull<T>([ValidatedNotNull] T value, [CallerArgumentExpression("value")] string parameterName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            return value;
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is null or an empty string.
        /// </summary>
        public static string IfNullOrEmpty([ValidatedNotNull] string value, [CallerArgumentExpression("value")] string parameterName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (value.Length == 0)
            {
                throw new ArgumentException("Value can't be empty.", parameterName);
            }

            return value;
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is null or holds no items.
        /// </summary>
        public static T IfNullOrEmpty<T>([ValidatedNotNull] T value, [CallerArgumentExpression("value")] string parameterName = null)
            where T : IEnumerable
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (!value.GetEnumerator().MoveNext())
            {
                throw new ArgumentException("Value can't be empty.", parameterName);
            }

            return value;
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is null, empty or only white space.
        /// </summary>
        public static string IfNullOrWhiteSpace([ValidatedNotNull] string value, [CallerArgumentExpression("value")] string parameterName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value can't be empty or white space.", parameterName);
            }

            return value;
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is <see cref="Guid.Empty"/>.
        /// </summary>
        public static Guid IfEmpty(Guid value, [CallerArgumentExpression("value")] string parameterName = null)
        {
            if (value == Guid.Empty)
            {
                throw new ArgumentException("Value can't be empty.", parameterName);
            }

            return value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentOutOfRangeException"/> when <paramref name="value"/> is below zero.
        /// </summary>
        public static int IfNegative(int value, [CallerArgumentExpression("value")] string parameterName = null)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, "Value must be greater than or equal to 0.");
            }

            return value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentOutOfRangeException"/> when <paramref name="value"/> is zero or below.
        /// </summary>
        public static int IfNegativeOrZero(int value, [CallerArgumentExpression("value")] string parameterName = null)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, "Value must be greater than 0.");
            }

            return value;
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is null or not a <typeparamref name="T"/>; returns it cast.
        /// </summary>
        public static T IfNotOfType<T>([ValidatedNotNull] object value, [CallerArgumentExpression("value")] string parameterName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (!(value is T typedValue))
            {
                throw new ArgumentException("Value must be of type " + typeof(T).FullName + ".", parameterName);
            }

            return typedValue;
        }
    }
}
