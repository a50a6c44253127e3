namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// The value 1 is not used, so Hundreds is 2 and each later member counts up from there. For
    /// example, Thousands is 3 and Billions is 9.
    /// </summary>
    public enum Rounding
    {
        Ones = 0,
        Hundreds = 2,
        Thousands,
        TenThousands,
        HundredThousands,
        Millions,
        TenMillions,
        HundredMillions,
        Billions,

        /// <summary>
        /// Names under which callers ask for no scaling; each is the same value as Ones.
        /// </summary>
        None = Ones,
        NoRounding = Ones,
        Exact = Ones,
        LeafNode = Ones,

        /// <summary>
        /// The earlier name of Thousands.
        /// </summary>
        ThousandNoDecimal = Thousands,
    }
}
