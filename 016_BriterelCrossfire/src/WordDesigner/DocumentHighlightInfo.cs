using Jalvono.MAX.Crossfire.Data.Document;
using System.Collections.ObjectModel;

namespace Briterel.Crossfire.WordDesigner
{
    // For ease of design, this combines all the information needed for tracking
    // highlight information about the document and its highlighting state.
    internal class DocumentHighlightInfo
    {
        public HighlightTypes CurrentHighlightTypes { get; set; }
        /// <summary>
        /// Highlighting starts off for each new document: nothing is highlighted until it is turned on.
        /// </summary>
        public bool IsHighlightingEnabled { get; set; }
        /// <summary>
        /// Three separate caches: the untouched original range styles, the original styles as they
        /// may be adjusted, and temporary styles.
        /// </summary>
        public Collection<HighlightingCacheInfo> RangeStyleCacheUnmodifiedOriginal { get; } = new Collection<HighlightingCacheInfo>();
        public Collection<HighlightingCacheInfo> RangeStyleCacheOriginal { get; } = new Collection<HighlightingCacheInfo>();
        public Collection<HighlightingCacheInfo> RangeStyleCacheTemp { get; } = new Collection<HighlightingCacheInfo>();
    }
}
