/*
 * Pairs a detail block key with a range style and an alternate Word range.
 */
using Jalvono.MAX.Common.Data;

namespace Briterel.Crossfire.WordDesigner
{
    internal class HighlightingCacheInfo
    {
        public DetailBlockKey DetailBlockKey { get; set; }
        public RangeStyle RangeStyle { get; set; }
        public Microsoft.Office.Interop.Word.Range AlternateRange { get; set; }
    }
}
