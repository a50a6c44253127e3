// Stand-in for the bookmarks of a Word document or range (Microsoft.Office.Interop.Word). Word is a
// host program and cannot run here; this class reads the bookmarks of an in-memory DocumentClass,
// when it is asked: all of them sorted by name, or those overlapping a span in document order.
// Hidden bookmarks (names starting with '_') are left out unless ShowHidden is set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Bookmarks"/>.
    /// </summary>
    public class BookmarksClass : Bookmarks
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan scope;

        internal BookmarksClass(DocumentClass document, TrackedSpan scope)
        {
            this.document = document;
            this.scope = scope;
        }

        /// <inheritdoc />
        public int Count => this.Items().Count;

        /// <inheritdoc />
        public bool ShowHidden
        {
            get => this.document.ShowHiddenBookmarks;
            set => this.document.ShowHiddenBookmarks = value;
        }

        /// <inheritdoc />
        public Bookmark Add(string Name, object Range)
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new ArgumentException("A bookmark needs a name.", nameof(Name));
            }

            Range range = OptionalArgument.IsGiven(Range) ? (Range)Range : this.document.Selection.Range;
            this.document.BookmarkList.RemoveAll(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));
            var bookmark = new BookmarkClass(this.document, Name, this.document.Track(range.Start, range.End));
            this.document.BookmarkList.Add(bookmark);
            this.document.Saved = false;
            return bookmark;
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.Items().GetEnumerator();
        }

        private List<BookmarkClass> Items()
        {
            IEnumerable<BookmarkClass> bookmarks = this.document.BookmarkList.Where(b => this.document.ShowHiddenBookmarks || !b.Name.StartsWith("_", StringComparison.Ordinal));
            if (this.scope == null)
            {
                return bookmarks.OrderBy(b => b.Name, StringComparer.OrdinalIgnoreCase).ToList();
            }

            return bookmarks
                .Where(b => DocumentClass.Overlaps(b.Span.Start, b.Span.End, this.scope.Start, this.scope.End))
                .OrderBy(b => b.Span.Start)
                .ThenBy(b => b.Span.End)
                .ToList();
        }
    }
}
