namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The way the remaining cells shift when a range is deleted.
    /// </summary>
    public enum DeleteDirection
    {
        Up,

        Left
    }
}
