namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Element and Label are content, the other four are suppression kinds.
    /// </summary>
    public enum ContentType
    {
        Element,
        Label,
        LabelSuppression,
        ZeroSuppression,
        NullSuppression,
        RoundingSuppression
    }
}
