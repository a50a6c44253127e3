namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Property of an XL cell's format to extract
    /// </summary>
    public enum FormatProperty
    {
        /// <summary>
        /// Cell background color
        /// </summary>
        BackgroundColor,
        /// <summary>
        /// Cell foreground color (as in font color)
        /// </summary>
        FontColor,
        CellFill = BackgroundColor,
        FillColor = BackgroundColor,
        FontStyle = FontColor
    }
}
