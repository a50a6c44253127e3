namespace ElvaVio.Common
{
    /// <summary>
    /// Separator sets for <see cref="string.Split(char[], System.StringSplitOptions)"/>.
    /// </summary>
    public static class Separators
    {
        public static readonly char[] Comma = { ',' };
    }
}
