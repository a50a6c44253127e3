/*
 * Carries a request's identity and settings: a new RequestId for each instance, the caller's
 * correlation id and name, the restricted element types and name/value properties. RestrictedTypes
 * starts as an empty sequence and can be replaced only from inside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    public class RequestProperties
    {
        public Guid RequestId { get; } = Guid.NewGuid();

        public Guid CorrelationId { get; }

        public string Name { get; }

        public IEnumerable<ReportElementType> RestrictedTypes { get; private set; } = Enumerable.Empty<ReportElementType>();

        public IEnumerable<KeyValuePair<string, string>> Properties => this.properties;

        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public RequestProperties(Guid correlationId, string name)
        {
            this.CorrelationId = correlationId;
            this.Name = name;
        }

        internal void SetRestrictedTypes(IEnumerable<ReportElementType> restrictedTypes)
        {
            this.RestrictedTypes = restrictedTypes ?? throw new ArgumentNullException("restrictedTypes");
        }

        /// <summary>
        /// Both name and value must be non-empty; setting a name that already exists overwrites its
        /// value.
        /// </summary>
        public void SetProperty(string name, string value) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("Value can't be null or empty.", "value");

            this.properties[name] = value;
        }
    }
}
