namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents the type of instance label.
    /// </summary>
    public enum InstanceLabel
    {
        /// <summary>
        /// Represents no label.
        /// </summary>
        None,

        /// <summary>
        /// Represents the model effective date label.
        /// </summary>
        ModelEffectiveDate
    }
}
