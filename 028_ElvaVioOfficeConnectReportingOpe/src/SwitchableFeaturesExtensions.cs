/*
 * Translates each SwitchableFeature value into the fixed string key under which that feature is
 * read and written. It uses one explicit case per value and throws for anything else.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Extension methods used with <see cref="SwitchableFeature"/>.
    /// </summary>
    public static class SwitchableFeaturesExtensions
    {
        /// <summary>
        /// The the features key used to get and set <see cref="SwitchableFeature"/>.
        /// </summary>
        public static string ToFeatureKey(this SwitchableFeature source)
        {
            // Keys are spelled out rather than taken from ToString, so renaming an enum member
            // leaves its key unchanged. A new member needs its own case here, or it falls through
            // to the default.
            switch (source)
            {
                case SwitchableFeature.ApplyLabels:
                    return "ApplyLabels";
                case SwitchableFeature.ApplyElements:
                    return "ApplyElements";
                case SwitchableFeature.Refresh:
                    return "Refresh";
                case SwitchableFeature.WorkbookSettings:
                    return "WorkbookSettings";
                case SwitchableFeature.ClearElements:
                    return "ClearElements";
                case SwitchableFeature.ClearData:
                    return "ClearData";
                case SwitchableFeature.UpdateElements:
                    return "UpdateElements";
                case SwitchableFeature.RefreshBook:
                    return "RefreshBook";
                case SwitchableFeature.EnableSuppression:
                    return "EnableSuppression";
                case SwitchableFeature.DisableSuppression:
                    return "DisableSuppression";
                default:
                    // Reached by any value outside the ten listed, such as an integer cast to the
                    // enum. The exception carries the parameter name and the offending value.
                    throw new System.ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
    }
}
