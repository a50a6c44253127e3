// Stand-in for the data validation of an Excel range (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; whether a cell has a validation is kept with its format.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Validation"/>.
    /// </summary>
    public class ValidationClass : Validation
    {
        private readonly RangeClass range;

        internal ValidationClass(RangeClass range)
        {
            this.range = range;
        }

        /// <inheritdoc />
        public void Delete()
        {
            this.range.WriteFormat(f => f.HasValidation = false);
        }
    }
}
