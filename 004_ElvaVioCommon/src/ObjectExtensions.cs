using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for any value.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when <paramref name="value"/> is null;
        /// otherwise returns it, like <see cref="Throw.IfNull{T}"/>.
        /// </summary>
        public static T IfNull<T>([ValidatedNotNull] this T value, string parameterName)
        {
            return Throw.IfNull(value, parameterName);
        }

        /// <summary>
        /// Throws when <paramref name="value"/> is null or holds no items; otherwise returns it, like
        /// <see cref="Throw.IfNullOrEmpty{T}"/>.
        /// </summary>
        public static T IfNullOrEmpty<T>([ValidatedNotNull] this T value, string parameterName)
            where T : System.Collections.IEnumerable
        {
            return Throw.IfNullOrEmpty(value, parameterName);
        }
    }
}
