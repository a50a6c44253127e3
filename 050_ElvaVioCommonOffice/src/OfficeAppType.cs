namespace ElvaVio.Common.Office
{
    /// <summary>
    /// The Office application a document belongs to.
    /// </summary>
    public enum OfficeAppType
    {
        Excel,
        Word,
        PowerPoint
    }
}
