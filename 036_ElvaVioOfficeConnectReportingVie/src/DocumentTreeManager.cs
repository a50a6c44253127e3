namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System;

    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;

    /// <summary>
    /// Represents a report element management interface for the filters of a workbook (document).
    /// </summary>
    public class DocumentTreeManager : ElementsTreeManager
    {
        private readonly ReportDocumentDefinition definition;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentTreeManager"/> class.
        /// </summary>
        /// <param name="definition">The document definition whose filters are shown.</param>
        /// <param name="dataSession">The relevant data session.</param>
        public DocumentTreeManager(ReportDocumentDefinition definition, DataSession dataSession)
            : base(dataSession)
        {
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        /// <inheritdoc />
        protected override ICriteriaDefinition Definition => this.definition;
    }
}
