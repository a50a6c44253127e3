/*
 * Holds shared string constants that name the entries of a log entry's Properties, so code that
 * writes properties and code that reads them use the same spelling.
 */
namespace ElvaVio.Common
{
    /// <summary>
    /// Standardized keys for populating the Properties of a log entry.
    /// </summary>
    public static class LogPropertyKeys
    {
        /// <summary>
        /// These are compile-time constants, so their values are copied into each assembly that
        /// uses them, and changing one means recompiling every such assembly.
        /// </summary>
        public const string MetricTypeKey = "MetricType";
        public const string MetricValueKey = "MetricValue";
        public const string ComponentKey = "Component";
        public const string ActionTypeKey = "ActionType";
        public const string CorrelationIdKey = "CorrelationId";
        public const string DetailsKey = "Details";
        public const string ApplicationNameKey = "ApplicationName";
        public const string ApplicationVersionKey = "ApplicationVersion";
        public const string PlatformKey = "Platform";
        public const string UserAgentKey = "UserAgent";
        public const string InstanceIdentifierKey = "InstanceIdentifier";
    }
}
