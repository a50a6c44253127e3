/*
 * Supplies the choices for a rounding option as pairs of a Rounding value and its localized
 * display text.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    internal static class RoundingHelper
    {
        /// <summary>
        /// Each call returns a new dictionary with nine entries. Rounding.None is shown as the Ones
        /// text, so choosing no rounding appears to the user as rounding to units.
        /// </summary>
        internal static Dictionary<Rounding, string> GetRoundingListForOptions()
        {
            return new Dictionary<Rounding, string>
                {
                    { Rounding.None, Strings.Ones },
                    { Rounding.Hundreds, Strings.Hundreds },
                    { Rounding.Thousands, Strings.Thousands },
                    { Rounding.TenThousands, Strings.TenThousands },
                    { Rounding.HundredThousands, Strings.HundredThousands },
                    { Rounding.Millions, Strings.Millions },
                    { Rounding.TenMillions, Strings.TenMillions },
                    { Rounding.HundredMillions, Strings.HundredMillions },
                    { Rounding.Billions, Strings.Billions }
                };
        }
    }
}
