// Stand-in for a defined name of Excel (Microsoft.Office.Interop.Excel). Excel is a host program
// and cannot run here; this class keeps a sheet-scoped name and the range it refers to in memory.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Name"/>.
    /// </summary>
    public class NameClass : Name
    {
        private readonly NamesClass owner;
        private readonly string localName;

        internal NameClass(NamesClass owner, string localName, RangeClass range)
        {
            this.owner = owner;
            this.localName = localName;
            this.Range = range;
        }

        /// <inheritdoc />
        public string Name => this.Range.Worksheet.Name + "!" + this.localName;

        /// <inheritdoc />
        public string Value => "=" + this.Range.Worksheet.Name + "!" + this.Range.get_Address();

        /// <inheritdoc />
        public Range RefersToRange => this.Range;

        /// <summary>
        /// Gets the name without its sheet prefix.
        /// </summary>
        internal string LocalName => this.localName;

        /// <summary>
        /// Gets the range the name refers to.
        /// </summary>
        internal RangeClass Range { get; }

        /// <inheritdoc />
        public void Delete()
        {
            this.owner.Remove(this);
        }
    }
}
