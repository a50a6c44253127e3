namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// The kind of object a <see cref="LinkSource"/> refers to in its workbook.
    /// </summary>
    public enum LinkSourceType
    {
        /// <summary>
        /// A defined name of the workbook.
        /// </summary>
        DefinedName,

        /// <summary>
        /// A chart on a sheet of the workbook.
        /// </summary>
        Chart,
    }
}
