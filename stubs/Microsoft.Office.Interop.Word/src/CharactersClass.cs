// Stand-in for the characters of a Word document (Microsoft.Office.Interop.Word). Word is a host
// program and cannot run here; this class counts the characters of an in-memory DocumentClass.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Characters"/>.
    /// </summary>
    public class CharactersClass : Characters
    {
        private readonly DocumentClass document;

        internal CharactersClass(DocumentClass document)
        {
            this.document = document;
        }

        /// <inheritdoc />
        public int Count => this.document.Text.Length;
    }
}
