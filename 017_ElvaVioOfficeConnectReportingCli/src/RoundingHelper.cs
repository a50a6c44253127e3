using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Lists the rounding options offered in the document settings with their display names.
    /// </summary>
    internal static class RoundingHelper
    {
        /// <summary>
        /// Builds a new dictionary on each call, so callers may change it freely. The scales run from
        /// smallest to largest.
        /// </summary>
        internal static Dictionary<Rounding, string> GetRoundingListForOptions()
        {
            return new Dictionary<Rounding, string>
                {
                    { Rounding.Ones, Strings.OnesLabel },
                    { Rounding.Hundreds, Strings.HundredsLabel },
                    { Rounding.Thousands, Strings.ThousandsLabel },
                    { Rounding.TenThousands, Strings.TenThousandsLabel },
                    { Rounding.HundredThousands, Strings.HundredThousandsLabel },
                    { Rounding.Millions, Strings.MillionsLabel },
                    { Rounding.TenMillions, Strings.TenMillionsLabel },
                    { Rounding.HundredMillions, Strings.HundredMillionsLabel },
                    { Rounding.Billions, Strings.BillionsLabel }
                };
        }
    }
}
