namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System.Collections.Generic;

    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Represents a report element management interface for the element selection dialog: it
    /// records the elements added to and removed from the selection the dialog started with.
    /// </summary>
    public class ElementSelectionTreeManager : ElementsTreeManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementSelectionTreeManager"/> class with nothing selected.
        /// </summary>
        /// <param name="dataSession">The relevant data session.</param>
        public ElementSelectionTreeManager(DataSession dataSession)
            : base(dataSession)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementSelectionTreeManager"/> class.
        /// </summary>
        /// <param name="selectedIdentities">The identities selected when the dialog opens.</param>
        /// <param name="dataSession">The relevant data session.</param>
        public ElementSelectionTreeManager(IEnumerable<ReportElementIdentity> selectedIdentities, DataSession dataSession)
            : base(selectedIdentities, dataSession)
        {
        }
    }
}
