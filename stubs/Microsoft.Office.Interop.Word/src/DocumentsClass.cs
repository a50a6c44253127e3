// Stand-in for the open documents of Word (Microsoft.Office.Interop.Word). Word is a host program
// and cannot run here; this class keeps the in-memory documents of the application.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Documents"/>.
    /// </summary>
    public class DocumentsClass : Documents
    {
        private readonly ApplicationClass application;
        private readonly List<DocumentClass> documents = new List<DocumentClass>();

        internal DocumentsClass(ApplicationClass application)
        {
            this.application = application;
        }

        /// <inheritdoc />
        public int Count => this.documents.Count;

        /// <inheritdoc />
        public Document Add()
        {
            var document = new DocumentClass(this.application, "Document" + (this.documents.Count + 1));
            this.documents.Add(document);
            document.Activate();
            return document;
        }

        /// <summary>
        /// Takes a closed document out of the open ones; the last one opened becomes the active one.
        /// </summary>
        internal void Remove(DocumentClass document)
        {
            this.documents.Remove(document);
            if (this.application.ActiveDocumentClass == document)
            {
                this.application.ActiveDocumentClass = this.documents.Count == 0 ? null : this.documents[this.documents.Count - 1];
            }
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.documents.GetEnumerator();
        }
    }
}
