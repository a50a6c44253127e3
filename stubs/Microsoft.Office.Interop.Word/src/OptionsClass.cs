// Stand-in for the application settings of Word (Microsoft.Office.Interop.Word). Word is a host
// program and cannot run here; this class keeps the settings, which change nothing else (the
// stand-in has no pages).
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Options"/>.
    /// </summary>
    public class OptionsClass : Options
    {
        /// <inheritdoc />
        public bool Pagination { get; set; } = true;
    }
}
