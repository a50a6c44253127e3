/*
 * Gathers label information for the active worksheet of the active workbook: the available label
 * types, the selected locations and one label expression shared by those locations.
 * GetLabelInfoAsync first resolves the worksheet id, book name, document and sheet. It then asks
 * the label definition provider for label types, the location provider for the selection and the
 * expression provider for the expression, and bundles all of it into a LabelInfoResult. Both
 * providers may be injected; when they are null, fresh default instances are built on each call
 * for the current book name. The workbook client is read once in the constructor, and every later
 * call works against it.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    using System;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Reads the label definitions information
    /// </summary>
    public class ReportLabelInfoProvider : IReportLabelInfoProvider
    {
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IDataAccessClient dataAccessClient;
        private readonly IWorkbookClientAsync workbookClient;
        private readonly ILocationProvider locationProvider;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        private readonly ILabelDefinitionProvider labelDefinitionProvider;
        private readonly IReportLabelExpressionProvider reportLabelExpressionProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportLabelInfoProvider"/> class.
        /// </summary>
        /// <param name="applicationClient">The spreadsheet application client.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="dataAccessClient">The data access client.</param>
        /// <param name="locationProvider">The location provider to get locations.</param>
        /// <param name="criteriaAccessFactory">The criteria access factory.</param>
        public ReportLabelInfoProvider(
            ISpreadsheetApplicationClientAsync applicationClient,
            DocumentManager documentManager,
            IDataAccessClient dataAccessClient,
            ILocationProvider locationProvider,
            ICriteriaAccessFactory criteriaAccessFactory)
            : this(applicationClient, documentManager, dataAccessClient, locationProvider, criteriaAccessFactory, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportLabelInfoProvider"/> class.
        /// </summary>
        /// <param name="applicationClient">The spreadsheet application client.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="dataAccessClient">The data access client.</param>
        /// <param name="locationProvider">The location provider to get locations.</param>
        /// <param name="criteriaAccessFactory">The criteria access factory.</param>
        /// <param name="labelDefinitionProvider">The label definition provider.</param>
        /// <param name="reportLabelExpressionProvider">The report label expression provider.</param>
        public ReportLabelInfoProvider(
            ISpreadsheetApplicationClientAsync applicationClient,
            DocumentManager documentManager,
            IDataAccessClient dataAccessClient,
            ILocationProvider locationProvider,
            ICriteriaAccessFactory criteriaAccessFactory,
            ILabelDefinitionProvider labelDefinitionProvider,
            IReportLabelExpressionProvider reportLabelExpressionProvider)
        {
            // Throw.IfNull returns its argument, so each field is checked and assigned in one
            // step.
            this.applicationClient = Throw.IfNull(applicationClient, "applicationClient");
            this.documentManager = Throw.IfNull(documentManager, "documentManager");
            this.dataAccessClient = Throw.IfNull(dataAccessClient, "dataAccessClient");
            this.locationProvider = Throw.IfNull(locationProvider, "locationProvider");
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, "criteriaAccessFactory");
            // Construction fails with InvalidOperationException when there is no active workbook
            // client at that moment.
            this.workbookClient = applicationClient.GetActiveWorkbookClient() ?? throw new InvalidOperationException("The workbook client should not be null.");
            // Both providers are optional; null here selects the per-call defaults further down.
            this.labelDefinitionProvider = labelDefinitionProvider;
            this.reportLabelExpressionProvider = reportLabelExpressionProvider;
        }

        /// <summary>
        /// This method is deprecated; please use GetLabelInfoAsync instead.
        /// </summary>
        /// <returns>The label info result.</returns>
        public LabelInfoResult GetLabelInfo()
        {
            // Blocks the calling thread until the async version finishes.
            return this.GetLabelInfoAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the information about labels.
        /// </summary>
        /// <returns>The label info result.</returns>
        public async Task<LabelInfoResult> GetLabelInfoAsync()
        {
            var worksheetClient = await this.workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);

            // The worksheet identifier is passed unchanged into the result, separate from the Guid
            // sheet id used to find the sheet below.
            string worksheetId = worksheetClient.GetSheetIdentifier();
            string bookName = await this.workbookClient.GetNameAsync().ConfigureAwait(false);
            var documentId = await this.workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
            // The document can be null; execution continues, and the null document is handed on to
            // both providers.
            var document = this.documentManager.GetDocument(documentId);
            Sheet sheet = null;

            if (document != null)
            {
                var sheetId = await worksheetClient.GetSheetIdAsync().ConfigureAwait(false);
                // Guid.Empty counts as having no sheet id, so sheet stays null and no lookup is
                // made.
                if (sheetId != Guid.Empty)
                {
                    sheet = await document.GetSheetAsync(sheetId).ConfigureAwait(false);
                }
            }

            // Receives the document and sheet even when either is null.
            var labelTypeInfos = await this.GetLabelDefinitionProvider(bookName).GetLabelTypesAsync(document, sheet).ConfigureAwait(false);
            // The cast requires the injected location provider to also implement
            // ILocationProviderAsync; otherwise it throws InvalidCastException.
            var locationInfos = await ((ILocationProviderAsync)this.locationProvider).GetSelectedLocationsAsync().ConfigureAwait(false);
            var reportLabelExpressionProvider = this.GetReportLabelExpressionProvider(bookName);
            var dataInstance = await this.dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            // With the default ReportLabelExpressionProvider, the result is null when the document
            // or sheet is null, or when the selected locations resolve to different label texts.
            // If two selected cells carry the same label, its formatted text is returned. That
            // provider also throws if labelTypeInfos is null or empty, so the label types from
            // above must be non-empty.
            var selectedExpression = await reportLabelExpressionProvider.GetExpressionAsync(dataInstance, document, sheet, labelTypeInfos, locationInfos).ConfigureAwait(false);

            return new LabelInfoResult(labelTypeInfos, selectedExpression, worksheetId, locationInfos);
        }

        private IReportLabelExpressionProvider GetReportLabelExpressionProvider(string bookName)
        {
            // A new instance is built on each call when none was injected, tied to the
            // application's location manager and this call's book name.
            return this.reportLabelExpressionProvider ?? new ReportLabelExpressionProvider(this.criteriaAccessFactory, this.applicationClient.LocationManagerAsync, bookName);
        }

        private ILabelDefinitionProvider GetLabelDefinitionProvider(string bookName)
        {
            // Likewise creates a default label definition provider per call, bound to the book
            // name read in GetLabelInfoAsync.
            return this.labelDefinitionProvider ?? new LabelDefinitionProviderCore(this.applicationClient, this.dataAccessClient, this.criteriaAccessFactory, bookName);
        }
    }
}
