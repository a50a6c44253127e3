using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// A set of identities that equals every other set holding the same identities, in any order,
    /// so that it can serve as a dictionary key.
    /// </summary>
    internal sealed class IdentitySet : IEquatable<IdentitySet>
    {
        /// <summary>
        /// The identities of the set.
        /// </summary>
        private readonly HashSet<EntityIdentity> identities;

        /// <summary>
        /// The hash code, computed once because the set never changes.
        /// </summary>
        private readonly int hashCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentitySet"/> class.
        /// </summary>
        /// <param name="identities">The identities; duplicates are kept once.</param>
        public IdentitySet(IEnumerable<EntityIdentity> identities)
        {
            if (identities == null)
            {
                throw new ArgumentNullException(nameof(identities));
            }

            this.identities = new HashSet<EntityIdentity>(identities);
            this.hashCode = this.identities.Aggregate(this.identities.Count, (hash, identity) => hash ^ (identity?.GetHashCode() ?? 0));
        }

        /// <summary>
        /// Gets the identities of the set.
        /// </summary>
        public IReadOnlyCollection<EntityIdentity> Identities => this.identities;

        /// <inheritdoc />
        public bool Equals(IdentitySet other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other != null && this.hashCode == other.hashCode && this.identities.SetEquals(other.identities);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as IdentitySet);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.hashCode;
        }
    }
}
