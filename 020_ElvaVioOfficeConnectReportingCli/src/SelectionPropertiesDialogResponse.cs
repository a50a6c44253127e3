namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The suppression settings chosen in the selection properties dialog; null leaves a setting
    /// as it is.
    /// </summary>
    public class SelectionPropertiesDialogResponse
    {
        public SelectionPropertiesDialogResponse(bool? suppressRounding, bool? suppressNull, bool? suppressZero)
        {
            SuppressRounding = suppressRounding;
            SuppressNull = suppressNull;
            SuppressZero = suppressZero;
        }

        public bool? SuppressRounding { get; }

        public bool? SuppressNull { get; }

        public bool? SuppressZero { get; }
    }
}
