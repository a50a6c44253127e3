// Stand-in for a Word editor (Microsoft.Office.Interop.Word). Word is a host program and cannot run
// here; this class is an editable span of an in-memory DocumentClass for a user or group.
using System;
using System.Globalization;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Editor"/>.
    /// </summary>
    public class EditorClass : Editor
    {
        private readonly DocumentClass document;

        internal EditorClass(DocumentClass document, string id, TrackedSpan span)
        {
            this.document = document;
            this.Id = id;
            this.Span = span;
        }

        /// <summary>
        /// Gets the user or group: a <see cref="WdEditorType"/> value or a user name, as text.
        /// </summary>
        internal string Id { get; }

        internal TrackedSpan Span { get; }

        /// <inheritdoc />
        public void Delete()
        {
            if (this.document.EditorList.Remove(this))
            {
                this.document.Saved = false;
            }
        }

        /// <summary>
        /// Gets the text that names a user or group.
        /// </summary>
        internal static string IdOf(object id)
        {
            return id is Enum ? Convert.ToInt32(id, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : Convert.ToString(id, CultureInfo.InvariantCulture);
        }
    }
}
