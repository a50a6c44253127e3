namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// Represents an Adaptive Planning time hierarchy.
    /// </summary>
    public sealed class PlanningTimeHierarchyIdentity : TimeHierarchyIdentity
    {
        /// <summary>
        /// Gets the id for this time hierarchy.
        /// </summary>
        /// <value>
        /// The id for this time hierarchy.
        /// </value>
        public int Id { get; }

        public PlanningTimeHierarchyIdentity(int id, bool isDefault)
            : base(isDefault)
        {
            // Only Id takes part in equality and hashing; isDefault does not.
            this.Id = id;
        }

        /// <summary>
        /// Checks whether the specified <paramref name="identity" /> object is equal to this TimeHierarchyIdentity.
        /// </summary>
        /// <param name="identity">Time hierarchy identity to compare to.</param>
        /// <returns>True iff the ids are the same.</returns>
        public bool Equals(PlanningTimeHierarchyIdentity identity)
        {
            if (identity == null)
            {
                return false;
            }

            return this.Id == identity.Id;
        }

        /// <summary>Checks whether the specified <paramref name="other" /> object is equal to this TimeHierarchyIdentity.
        /// If the <paramref name="other" /> object is not the same type as this <see cref="T:Norlelix.Planning.Common.TimeHierarchyIdentity" /> object, then the method returns false.
        /// Otherwise, the method returns the result of calling <see cref="PlanningTimeHierarchyIdentity.Equals(PlanningTimeHierarchyIdentity)" />.</summary>
        /// <param name="other">Object to compare to this TimeHierarchyIdentity.</param>
        /// <returns><c>true</c> if the specified object is equal to this TimeHierarchyIdentity;
        /// otherwise, <c>false</c>.</returns>
        public override bool Equals(Identity other)
        {
            // This checks for the same reference first, to skip the cast.
            if (this == other)
            {
                return true;
            }

            return this.Equals(other as PlanningTimeHierarchyIdentity);
        }

        protected override int GetHashCodeInternal()
        {
            return this.Id.GetHashCode();
        }

        public override XElement ToXml()
        {
            return new XElement("timeHierarchy", new XAttribute("id", this.Id.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
