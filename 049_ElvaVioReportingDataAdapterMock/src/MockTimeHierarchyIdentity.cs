using System.Globalization;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Identity of a time hierarchy of the mock calendar.
    /// </summary>
    public sealed class MockTimeHierarchyIdentity : TimeHierarchyIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockTimeHierarchyIdentity"/> class.
        /// </summary>
        /// <param name="id">The hierarchy number.</param>
        /// <param name="isDefault">Whether this is the default hierarchy of the calendar.</param>
        public MockTimeHierarchyIdentity(int id, bool isDefault)
            : base(isDefault)
        {
            this.Id = id;
        }

        /// <summary>
        /// Gets the hierarchy number.
        /// </summary>
        public int Id { get; }

        /// <inheritdoc />
        public override bool Equals(Identity other)
        {
            return other is MockTimeHierarchyIdentity identity && this.Id == identity.Id;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            return this.Id;
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement("timeHierarchy", new XAttribute("id", this.Id.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
