/*
 * Flags, so Paragraph | Table is 3 and means both; None is 0.
 */
using System;

namespace Jalvono.MAX.Crossfire.Data.Document {
    [Flags]
    public enum HighlightTypes {
        None = 0,
        Paragraph = 0x01,
        Table = 0x02,
    }
}
