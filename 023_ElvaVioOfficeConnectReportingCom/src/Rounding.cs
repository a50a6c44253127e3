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
    }
}
