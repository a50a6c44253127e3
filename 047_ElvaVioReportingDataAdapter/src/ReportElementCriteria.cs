using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A set of element identities that together select report values, e.g. one account, one
    /// period and one scenario.
    /// </summary>
    /// <remarks>
    /// Two criteria are equal when they hold the same identities, in any order.
    /// </remarks>
    public class ReportElementCriteria : IEquatable<ReportElementCriteria>
    {
        private readonly ReportElementIdentityCollection identities;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementCriteria"/> class.
        /// </summary>
        /// <param name="elementIdentities">The element identities.</param>
        public ReportElementCriteria(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            if (elementIdentities == null)
            {
                throw new ArgumentNullException(nameof(elementIdentities));
            }

            this.identities = new ReportElementIdentityCollection(elementIdentities);
            this.identities.Lock();
        }

        /// <summary>
        /// Gets the element identities.
        /// </summary>
        public ReportElementIdentityCollection ElementIdentities => this.identities;

        /// <summary>
        /// Gets the types of the element identities.
        /// </summary>
        public IEnumerable<ReportElementType> ElementTypes => this.identities.ElementTypes;

        /// <summary>
        /// Gets a value indicating whether the criteria hold any identity.
        /// </summary>
        public bool HasCriteria => this.identities.Count > 0;

        /// <summary>
        /// Gets or sets an object the caller keeps with the criteria.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Returns a value indicating whether the criteria hold the given identity.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns><see langword="true"/> if the identity is held.</returns>
        public bool Contains(ReportElementIdentity identity)
        {
            return this.identities.Contains(identity);
        }

        /// <summary>
        /// Returns a value indicating whether the criteria hold an identity of the given type.
        /// </summary>
        /// <param name="type">The element type.</param>
        /// <returns><see langword="true"/> if an identity of the type is held.</returns>
        public bool ContainsType(ReportElementType type)
        {
            return this.identities.Contains(type);
        }

        /// <summary>
        /// Gets the identities of the given type.
        /// </summary>
        /// <param name="elementType">The element type.</param>
        /// <returns>The identities of the type.</returns>
        public IEnumerable<ReportElementIdentity> OfType(ReportElementType elementType)
        {
            return this.identities.OfType(elementType);
        }

        /// <summary>
        /// Serializes the identities of the criteria.
        /// </summary>
        /// <returns>The XML form of each identity.</returns>
        public IEnumerable<XElement> Serialize()
        {
            return this.identities.Select(i => i.ToXml()).ToList();
        }

        /// <inheritdoc />
        public bool Equals(ReportElementCriteria other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other != null && this.identities.SetEquals(other.identities);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ReportElementCriteria);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Order-independent, like the equality.
            int hash = 0;
            foreach (var identity in this.identities)
            {
                hash ^= identity.GetHashCode();
            }

            return hash;
        }
    }
}
