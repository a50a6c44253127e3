// Stand-in for the Word selection (Microsoft.Office.Interop.Word). Word is a host program and
// cannot run here; this class is the selected span of an in-memory DocumentClass, which follows the
// edits.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Selection"/>.
    /// </summary>
    public class SelectionClass : Selection
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan span;

        internal SelectionClass(DocumentClass document)
        {
            this.document = document;
            this.span = document.Track(0, 0);
        }

        /// <inheritdoc />
        public Range Range => new RangeClass(this.document, this.span.Start, this.span.End);

        /// <inheritdoc />
        public WdSelectionType Type => this.span.Start == this.span.End ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;

        /// <inheritdoc />
        public void SetRange(int Start, int End)
        {
            this.span.Start = this.document.Clamp(System.Math.Min(Start, End));
            this.span.End = this.document.Clamp(System.Math.Max(Start, End));
        }

        /// <inheritdoc />
        public void Collapse(object Direction)
        {
            RangeClass.Collapse(this.span, Direction);
        }

        /// <inheritdoc />
        public int Delete(object Unit, object Count)
        {
            if (this.span.Start != this.span.End)
            {
                this.document.Replace(this.span.Start, this.span.End, string.Empty);
                return 1;
            }

            int end = this.document.Step(this.span.Start, Unit, Count, out int moved);
            this.document.Replace(System.Math.Min(this.span.Start, end), System.Math.Max(this.span.Start, end), string.Empty);
            return System.Math.Abs(moved);
        }
    }
}
