/*
 * Translates between the reporting ExcelColor enumeration and System.Drawing colors, and gives
 * each ExcelColor a display label from the Strings resources. ToColor and ToExcelColor are inverse
 * tables. Each of the twenty named ExcelColor values maps to one known Drawing color, and that
 * color's Name maps back to the same value. For example, DarkYellow becomes Color.Yellow and then
 * DarkYellow again. NoFill and anything unmatched become Color.Empty in one direction and NoFill
 * in the other.
 */
using System.Drawing;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    /// <summary>
    /// The class holds no state, and each method is a plain switch lookup. A new ExcelColor value
    /// needs a case in all three switches, or it falls to the NoFill and Color.Empty defaults.
    /// </summary>
    public static class ExcelColorExtensions
    {
        /// <summary>
        /// Converts the ExcelColor to a Drawing color.
        /// </summary>
        /// <param name="color">The ExcelColor to convert.</param>
        /// <returns>The resulting Drawing color.</returns>
        public static Color ToColor(this ExcelColor color)
        {
            // Several pairs are near matches rather than same-named colors: BrightGreen becomes
            // SpringGreen, DarkYellow becomes Yellow, Gray25 and Gray50 become LightGray and
            // DarkGray, VeryLightBlue becomes LightSkyBlue, and OliveGreen becomes Olive.
            // ToExcelColor depends on exactly these choices to map back.
            switch (color)
            {
                case ExcelColor.Black:
                    return Color.Black;
                case ExcelColor.Blue:
                    return Color.Blue;
                case ExcelColor.BrightGreen:
                    return Color.SpringGreen;
                case ExcelColor.DarkBlue:
                    return Color.DarkBlue;
                case ExcelColor.DarkRed:
                    return Color.DarkRed;
                case ExcelColor.DarkYellow:
                    return Color.Yellow;
                case ExcelColor.Gray25:
                    return Color.LightGray;
                case ExcelColor.Gray50:
                    return Color.DarkGray;
                case ExcelColor.DarkGreen:
                    return Color.DarkGreen;
                case ExcelColor.LightBlue:
                    return Color.LightBlue;
                case ExcelColor.Pink:
                    return Color.Pink;
                case ExcelColor.Red:
                    return Color.Red;
                case ExcelColor.Teal:
                    return Color.Teal;
                case ExcelColor.Turquoise:
                    return Color.Turquoise;
                case ExcelColor.Violet:
                    return Color.Violet;
                case ExcelColor.White:
                    return Color.White;
                case ExcelColor.LightYellow:
                    return Color.LightYellow;
                case ExcelColor.VeryLightBlue:
                    return Color.LightSkyBlue;
                case ExcelColor.OliveGreen:
                    return Color.Olive;
                case ExcelColor.Tan:
                    return Color.Tan;

                // code doesn't support an equivalent
                case ExcelColor.NoFill:
                // Color.Empty carries no ARGB value, so callers can test IsEmpty to tell "no fill"
                // from a real color. Any enum value not listed above also lands here.
                default:
                    return Color.Empty;
            }
        }

        /// <summary>
        /// Converts a Drawing color to the corresponding ExcelColor.
        /// </summary>
        /// <param name="color">The Drawing color to convert.</param>
        /// <returns>The resulting ExcelColor.</returns>
        public static ExcelColor ToExcelColor(this Color color)
        {
            // Matching uses Color.Name, which is case-sensitive and holds the known-color name
            // only for colors taken from the named Color properties or FromName. A color built
            // with Color.FromArgb(255, 0, 0) has the hex Name "ffff0000", so it falls to NoFill
            // even though it is red.
            switch (color.Name)
            {
                case "Black":
                    return ExcelColor.Black;
                case "Blue":
                    return ExcelColor.Blue;
                case "SpringGreen":
                    return ExcelColor.BrightGreen;
                case "DarkBlue":
                    return ExcelColor.DarkBlue;
                case "DarkRed":
                    return ExcelColor.DarkRed;
                case "Yellow":
                    return ExcelColor.DarkYellow;
                case "LightGray":
                    return ExcelColor.Gray25;
                case "DarkGray":
                    return ExcelColor.Gray50;
                case "DarkGreen":
                    return ExcelColor.DarkGreen;
                case "LightBlue":
                    return ExcelColor.LightBlue;
                case "Pink":
                    return ExcelColor.Pink;
                case "Red":
                    return ExcelColor.Red;
                case "Teal":
                    return ExcelColor.Teal;
                case "Turquoise":
                    return ExcelColor.Turquoise;
                case "Violet":
                    return ExcelColor.Violet;
                case "White":
                    return ExcelColor.White;
                case "LightYellow":
                    return ExcelColor.LightYellow;
                case "LightSkyBlue":
                    return ExcelColor.VeryLightBlue;
                case "Olive":
                    return ExcelColor.OliveGreen;
                case "Tan":
                    return ExcelColor.Tan;
                // Color.Empty, which ToColor returns for NoFill, matches no case here, so NoFill
                // survives a round trip.
                default:
                    return ExcelColor.NoFill;
            }
        }

        /// <summary>
        /// Converts ExcelColor to its string representation.
        /// </summary>
        /// <param name="color">The ExcelColor to convert.</param>
        /// <returns>The string representation of the ExcelColor.</returns>
        public static string ToStringValue(this ExcelColor color)
        {
            switch (color)
            {
                case ExcelColor.Black:
                    return Strings.Black;
                // Blue reads the BlueColorLabel key, while its neighbours use keys named after the
                // color itself.
                case ExcelColor.Blue:
                    return Strings.BlueColorLabel;
                case ExcelColor.BrightGreen:
                    return Strings.BrightGreen;
                case ExcelColor.DarkBlue:
                    return Strings.DarkBlue;
                case ExcelColor.DarkRed:
                    return Strings.DarkRed;
                // DarkYellow, Gray25 and Gray50 take the Yellow, LightGray and DarkGray labels,
                // which follow the Drawing colors ToColor picks rather than the enum names.
                case ExcelColor.DarkYellow:
                    return Strings.Yellow;
                case ExcelColor.Gray25:
                    return Strings.LightGray;
                case ExcelColor.Gray50:
                    return Strings.DarkGray;
                case ExcelColor.DarkGreen:
                    return Strings.DarkGreen;
                case ExcelColor.LightBlue:
                    return Strings.LightBlue;
                case ExcelColor.Pink:
                    return Strings.Pink;
                case ExcelColor.Red:
                    return Strings.Red;
                case ExcelColor.Teal:
                    return Strings.Teal;
                case ExcelColor.Turquoise:
                    return Strings.Turquoise;
                case ExcelColor.Violet:
                    return Strings.Violet;
                case ExcelColor.White:
                    return Strings.White;
                case ExcelColor.LightYellow:
                    return Strings.LightYellow;
                case ExcelColor.VeryLightBlue:
                    return Strings.VeryLightBlue;
                case ExcelColor.OliveGreen:
                    return Strings.OliveGreen;
                case ExcelColor.Tan:
                    return Strings.Tan;
                // NoFill and every unlisted value share one label, so an unknown value is shown
                // the same as "no fill".
                case ExcelColor.NoFill:
                default:
                    return Strings.NoFill;
            }
        }
    }
}
