namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Extension methods for Model Element Type enumeration
    /// </summary>
    public static class ModelElementTypeExtensions
    {
        /// <summary>
        /// The constants are shared by both conversions, so a value written by ToStringValue always
        /// parses back through FromStringValue to the same kind.
        /// </summary>
        private const string AccountString = "ACCOUNT";
        private const string AttributeString = "ATTRIBUTE";
        private const string CurrencyString = "CURRENCY";
        private const string DimensionString = "DIMENSION";
        private const string LevelString = "LEVEL";
        private const string TimeString = "TIME";
        private const string UserString = "USER";
        private const string VersionString = "VERSION";

        /// <summary>
        /// Converts specified string value to Model Element Type enumeration.
        /// </summary>
        /// <param name="value">
        /// String value.
        /// </param>
        /// <returns>
        /// Model Element Type.
        /// Returns <see cref="ModelElementType.None"/> if conversion is not possible.
        /// </returns>
        public static ModelElementType FromStringValue(string value)
        {
            // Matching is exact and case-sensitive: "account" or " ACCOUNT" gives None. A null
            // value matches no case and also gives None rather than throwing.
            switch (value)
            {
                case AccountString:
                    return ModelElementType.Account;

                case AttributeString:
                    return ModelElementType.Attribute;

                case CurrencyString:
                    return ModelElementType.Currency;

                case DimensionString:
                    return ModelElementType.Dimension;

                case LevelString:
                    return ModelElementType.Level;

                case TimeString:
                    return ModelElementType.Time;

                case UserString:
                    return ModelElementType.User;

                case VersionString:
                    return ModelElementType.Version;

                default:
                    return ModelElementType.None;
            }
        }

        /// <summary>
        /// Converts specified Model Element Type enumeration
        /// into its corespondent string value.
        /// </summary>
        /// <param name="type">
        /// The source enumeration value.
        /// </param>
        /// <returns>
        /// String value.
        /// Actual value if <paramref name="type"/> is [<see cref="ModelElementType.Account"/>, <see cref="ModelElementType.Attribute"/>, <see cref="ModelElementType.Currency"/>,
        /// <see cref="ModelElementType.Dimension"/>, <see cref="ModelElementType.Level"/>, <see cref="ModelElementType.Time"/>, <see cref="ModelElementType.User"/>, <see cref="ModelElementType.Version"/>]
        /// <see cref="string.Empty"/> otherwise.
        /// </returns>
        public static string ToStringValue(this ModelElementType type)
        {
            // None and any value outside the eight listed kinds give an empty string, which
            // FromStringValue turns back into None.
            switch (type)
            {
                case ModelElementType.Account:
                    return AccountString;

                case ModelElementType.Attribute:
                    return AttributeString;

                case ModelElementType.Currency:
                    return CurrencyString;

                case ModelElementType.Dimension:
                    return DimensionString;

                case ModelElementType.Level:
                    return LevelString;

                case ModelElementType.Time:
                    return TimeString;

                case ModelElementType.User:
                    return UserString;

                case ModelElementType.Version:
                    return VersionString;

                default:
                    return string.Empty;
            }
        }
    }
}
