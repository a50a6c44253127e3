/*
 * Defines one structured log entry for JSON output: a base type with the shared context fields and
 * a derived type that adds level, message and user agent.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    internal class LogMessageCore
    {
        public DateTime Timestamp { get; internal set; }

        [JsonPropertyName("clientApp")]
        public string ClientApplication { get; internal set; }

        public string Component { get; internal set; }

        public string Platform { get; internal set; }

        [JsonConverter(typeof(DetailsDictionaryJsonConverter))]
        public IDictionary<string, string> Details { get; internal set; }

        public string Version { get; internal set; }

        public string Tenant { get; internal set; }

        public string InstanceCode { get; internal set; }

        public string ActionType { get; internal set; }

        public string UserId { get; internal set; }

        public string CorrelationId { get; internal set; }
    }

    /// <summary>
    /// Adds the per-call fields. They are init-only, so they are fixed in the object initializer,
    /// while the inherited fields are set afterwards through internal setters.
    /// </summary>
    internal class LogMessage : LogMessageCore
    {
        public string Level { get; init; }

        public string Message { get; init; }

        [JsonPropertyName("user_agent")]
        public string UserAgent { get; init; }
    }
}
