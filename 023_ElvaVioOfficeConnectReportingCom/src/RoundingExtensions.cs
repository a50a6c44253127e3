using System;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Helpers for <see cref="Rounding"/>.
    /// </summary>
    public static class RoundingExtensions
    {
        /// <summary>
        /// The number values are divided by: ten to the power of the rounding value, for example
        /// 1000 for <see cref="Rounding.Thousands"/> and 1 for <see cref="Rounding.Ones"/>.
        /// </summary>
        public static decimal GetRoundingFactor(this Rounding rounding)
        {
            return Convert.ToDecimal(Math.Pow(10, (int)rounding));
        }
    }
}
