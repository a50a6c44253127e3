using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A cell colour as the spreadsheet holds it: the colour value and the palette colour index.
    /// Two formats with the same values are equal, so formats can be used as lookup keys.
    /// </summary>
    public sealed class RangeFormat : IEquatable<RangeFormat>
    {
        public RangeFormat(int color, int colorIndex)
        {
            Color = color;
            ColorIndex = colorIndex;
        }

        public int Color { get; }

        public int ColorIndex { get; }

        /// <summary>
        /// Creates a format from a colour value alone, with no palette index.
        /// </summary>
        public static RangeFormat ColorFromInt(int color)
        {
            return new RangeFormat(color, default(int));
        }

        public bool Equals(RangeFormat other)
        {
            return other != null && Color == other.Color && ColorIndex == other.ColorIndex;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RangeFormat);
        }

        public override int GetHashCode()
        {
            return (Color * 397) ^ ColorIndex;
        }
    }
}
