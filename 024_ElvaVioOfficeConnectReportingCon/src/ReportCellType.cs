namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Enumerated possible cell types
    /// </summary>
    public enum ReportCellType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Criteria
        /// </summary>
        Criteria,

        /// <summary>
        /// Label
        /// </summary>
        Label,

        /// <summary>
        /// Other names of the criteria cell; a criteria cell is the one that holds an editable
        /// value.
        /// </summary>
        CriteriaCell = Criteria,
        Editable = Criteria,

        /// <summary>
        /// Other name of the label cell.
        /// </summary>
        LabelCell = Label
    }
}
