/*
 * Turns a log call into a single JSON string. Format merges the state's key/value pairs with the
 * constructor's additionalInfo into one property dictionary and builds a LogMessage from it. It
 * then hands that message to SetCommonProperties, which fills the shared context fields and the
 * details map before MessageJsonSerializer produces the text. additionalInfo is stored as a
 * sequence and enumerated again on every call, and the constructor's user identifier is stamped on
 * every message.
 */
using ElvaVio.Common;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Planning.Client
{
    public class LogMessageJsonFormatter : ILogMessageFormatter
    {
        private readonly string userIdentifier;
        private readonly IEnumerable<KeyValuePair<string, string>> additionalInfo;
        /// <summary>
        /// These keys are left out of details, matched case-insensitively, so "platform" is skipped
        /// too. In Format they still reach the top-level fields through the merged property
        /// dictionary.
        /// </summary>
        private static readonly HashSet<string> knownPropertyKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ApplicationName",
            "ApplicationVersion",
            "Platform",
            "UserAgent",
            "InstanceIdentifier",
            "Tenant"
        };

        public LogMessageJsonFormatter(string userIdentifier, IEnumerable<KeyValuePair<string, string>> additionalInfo)
        {
            this.userIdentifier = Throw.IfNull(userIdentifier, nameof(userIdentifier));
            this.additionalInfo = Throw.IfNull(additionalInfo, nameof(additionalInfo));
        }

        /// <summary>
        /// Message is null when formatter is null. UserAgent is read from the merged properties, so
        /// it can come from either the state or additionalInfo.
        /// </summary>
        public virtual string Format<TState>(LogLevel level, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            var propertyDictionary = GetProperties(state);
            var logMessage = new LogMessage
            {
                Level = GetStringValue(level),
                Message = formatter?.Invoke(state, exception),
                UserAgent = GetStringValue(propertyDictionary, "UserAgent"),
            };

            SetCommonProperties(logMessage, state, exception, propertyDictionary);

            return MessageJsonSerializer.ToJson(logMessage);
        }

        /// <summary>
        /// Builds details in order: additionalInfo without the known keys, then the exception text,
        /// then any pairs under the event's Details key. A key repeated in additionalInfo makes
        /// ToDictionary throw.
        /// </summary>
        private protected void SetCommonProperties<TState>(LogMessageCore logMessageCore, TState state, Exception exception, Dictionary<string, object> eventProperties)
        {
            Throw.IfNull(logMessageCore, nameof(logMessageCore));
            Throw.IfNull(state, nameof(state));

            // Only include properties that don't have a key in the known property keys set.
            // These can be added as part of the JSON "details" property.
            var details = additionalInfo
                .Where(kvp => !knownPropertyKeys.Contains(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            string exceptionString = exception?.ToString();
            if (!string.IsNullOrEmpty(exceptionString))
            {
                // Dictionary.Add throws if additionalInfo already holds an "additionalDetails" key
                // that passed the filter.
                details.Add("additionalDetails", exceptionString);
            }

            // The value under "Details" is used only when it is an IEnumerable of string pairs.
            // Any other type, or a missing key, gives null and is ignored.
            var eventDetailsProperty = GetValue<IEnumerable<KeyValuePair<string, string>>>(eventProperties, nameof(logMessageCore.Details));
            if (eventDetailsProperty != null)
            {
                details.AddRange(eventDetailsProperty);
            }

            logMessageCore.Details = details;

            // A buffered record keeps the time it was logged, converted to UTC. Any other state
            // gets the current UTC time at formatting.
            logMessageCore.Timestamp = (state as BufferedLogRecord)?.Timestamp.UtcDateTime ?? DateTime.UtcNow;

            logMessageCore.ClientApplication = GetStringValue(eventProperties, "ApplicationName");
            logMessageCore.Component = GetStringValue(eventProperties, "Component");
            logMessageCore.Platform = GetStringValue(eventProperties, "Platform");
            logMessageCore.Version = GetStringValue(eventProperties, "ApplicationVersion");
            logMessageCore.Tenant = GetStringValue(eventProperties, "Tenant");
            logMessageCore.InstanceCode = GetStringValue(eventProperties, "InstanceIdentifier");
            logMessageCore.ActionType = GetStringValue(eventProperties, "ActionType");
            logMessageCore.UserId = userIdentifier;
            logMessageCore.CorrelationId = GetStringValue(eventProperties, "CorrelationId");
        }

        /// <summary>
        /// Returns null for a missing key or a null value, otherwise the value's ToString(). A
        /// dictionary from GetProperties compares keys case-sensitively.
        /// </summary>
        private protected static string GetStringValue(Dictionary<string, object> properties, string propertyName)
        {
            if (properties.TryGetValue(propertyName, out var value))
            {
                return value?.ToString();
            }

            return null;
        }

        /// <summary>
        /// Returns default(T) both when the key is missing and when the value is not a T.
        /// </summary>
        private protected static T GetValue<T>(Dictionary<string, object> properties, string propertyName)
        {
            if (properties.TryGetValue(propertyName, out var value)
                && value is T v)
            {
                return v;
            }

            return default;
        }

        /// <summary>
        /// State pairs go in first, then additionalInfo. A state that is not a sequence of
        /// string/object pairs contributes nothing.
        /// </summary>
        private protected Dictionary<string, object> GetProperties<TState>(TState state)
        {
            var result = new Dictionary<string, object>();

            if (state is IEnumerable<KeyValuePair<string, object>> properties)
            {
                result.AddRange(properties);
            }

            // Add the common info properties
            result.AddRange(additionalInfo.Select(kvp => new KeyValuePair<string, object>(kvp.Key, kvp.Value)));

            return result;
        }

        private static string GetStringValue(LogLevel logEventLevel)
        {
#pragma warning disable S1301 // "switch" statements should have at least 3 "case" clauses
#pragma warning disable S4022 // Enumerations should have "Int32" underlying type
            // Five levels map to their names; any other value becomes "Unknown".
            switch (logEventLevel)
            {
                case LogLevel.Critical: return "Critical";
                case LogLevel.Error: return "Error";
                case LogLevel.Warning: return "Warning";
                case LogLevel.Information: return "Information";
                case LogLevel.Verbose: return "Verbose";
                default: return "Unknown";
            }
#pragma warning restore S4022 // Enumerations should have "Int32" underlying type
#pragma warning restore S1301 // "switch" statements should have at least 3 "case" clauses
        }
    }
}
