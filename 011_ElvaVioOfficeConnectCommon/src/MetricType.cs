namespace ElvaVio.OfficeConnect.Common
{
    public static class MetricType
    {
        /// <summary>
        /// No methods will currently publish this event.
        /// </summary>
        public const string Environment = "environment";

        /// <summary>
        /// Metric type strings are sent as literals, so changing a value changes the recorded
        /// category.
        /// </summary>
        public const string FeatureUse = "featureUse";

        public const string Authentication = "authentication";
    }
}
