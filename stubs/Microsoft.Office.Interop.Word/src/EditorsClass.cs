// Stand-in for the editors of a Word range (Microsoft.Office.Interop.Word). Word is a host program
// and cannot run here; this class reads and adds the editors (editable ranges of a protected
// document) of an in-memory DocumentClass that lie within a span.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Editors"/>.
    /// </summary>
    public class EditorsClass : Editors
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan scope;

        internal EditorsClass(DocumentClass document, TrackedSpan scope)
        {
            this.document = document;
            this.scope = scope;
        }

        /// <inheritdoc />
        public int Count => this.Items().Count;

        /// <inheritdoc />
        public Editor Item(object Index)
        {
            string id = EditorClass.IdOf(Index);
            return this.Items().FirstOrDefault(e => e.Id == id) ?? throw new COMException("The requested member of the collection does not exist.");
        }

        /// <inheritdoc />
        public Editor Add(object EditorID)
        {
            var editor = new EditorClass(this.document, EditorClass.IdOf(EditorID), this.document.Track(this.scope.Start, this.scope.End));
            this.document.EditorList.Add(editor);
            this.document.Saved = false;
            return editor;
        }

        private List<EditorClass> Items()
        {
            return this.document.EditorList.Where(e => e.Span.Start >= this.scope.Start && e.Span.End <= this.scope.End).ToList();
        }
    }
}
