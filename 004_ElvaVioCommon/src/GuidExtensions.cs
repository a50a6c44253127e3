using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for <see cref="Guid"/>.
    /// </summary>
    public static class GuidExtensions
    {
        /// <summary>
        /// The 32 hex digits with no separators, e.g. "3f2504e04f8911d39a0c0305e82c3301".
        /// </summary>
        public static string ToStringShort(this Guid value)
        {
            return value.ToString("N");
        }

        /// <summary>
        /// True for <see cref="Guid.Empty"/>.
        /// </summary>
        public static bool IsEmpty(this Guid value)
        {
            return value == Guid.Empty;
        }
    }
}
