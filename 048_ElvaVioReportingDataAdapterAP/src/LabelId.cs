namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// This file contains the LabelId enumeration.
    /// 
    /// The LabelId enumeration is a list of the possible labels that can be passed in the request.
    /// </summary>
    public enum LabelId
    {
        /// <summary>
        /// The display label.
        /// </summary>
        DisplayName,

        /// <summary>
        /// The code label.
        /// </summary>
        Code,

        /// <summary>
        /// The name label.
        /// </summary>
        Name,

        /// <summary>
        /// The short name label.
        /// </summary>
        ShortName = 10,

        /// <summary>
        /// The start date label.
        /// </summary>
        StartDate = 20,

        /// <summary>
        /// The end date label.
        /// </summary>
        EndDate,

        /// <summary>
        /// Takes the implicit value 22, after EndDate (21), and ReferenceId gets 23. Adding a
        /// member above either one shifts the number of every member after it.
        /// </summary>
        ContraAccountIndicator,

        /// <summary>
        /// The model reference label
        /// </summary>
        ReferenceId
    }
}
