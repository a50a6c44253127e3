// Stand-in for the tables of a Word range (Microsoft.Office.Interop.Word). Word is a host program
// and cannot run here; this class reads the tables of an in-memory DocumentClass that overlap a
// span, when it is asked.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Tables"/>.
    /// </summary>
    public class TablesClass : Tables
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan scope;

        internal TablesClass(DocumentClass document, TrackedSpan scope)
        {
            this.document = document;
            this.scope = scope;
        }

        /// <inheritdoc />
        public int Count => this.Items().Count;

        /// <inheritdoc />
        public Table this[int Index] => this.Items()[Index - 1];

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.Items().GetEnumerator();
        }

        private List<Table> Items()
        {
            return this.document.TableList
                .Where(t => DocumentClass.Overlaps(t.Start, t.End, this.scope.Start, this.scope.End) && (this.scope.Start < t.End))
                .OrderBy(t => t.Start)
                .Cast<Table>()
                .ToList();
        }
    }
}
