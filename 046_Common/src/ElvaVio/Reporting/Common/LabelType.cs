namespace ElvaVio.Reporting.Common
{
    /// <summary>
    /// Values follow declaration order, starting with Element as zero.
    /// </summary>
    public enum LabelType
    {
        Element,
        System,
        Instance
    }
}
