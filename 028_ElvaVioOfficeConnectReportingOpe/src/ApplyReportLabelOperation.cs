using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Provides an apply operation for <see cref="ReportLabel"/> data type to the selected cells.
    /// </summary>
    public class ApplyReportLabelOperation : IApplyReportPartContentAsync<ReportLabel>, IFeatureEnablement
    {
        /// <summary>
        /// The key associated with this feature.
        /// </summary>
        public string Identifier { get; } = SwitchableFeature.ApplyLabels.ToFeatureKey();

        /// <summary>
        /// The application client.
        /// </summary>
        private readonly ISpreadsheetApplicationClientAsync applicationClient;

        /// <summary>
        /// The document manager.
        /// </summary>
        private readonly DocumentManager documentManager;

        /// <summary>
        /// The data access client.
        /// </summary>
        private readonly IDataAccessClient dataAccessClient;

        /// <summary>
        /// The application settings.
        /// </summary>
        private readonly IApplicationSettings applicationSettings;

        /// <summary>
        /// The workbook client.
        /// </summary>
        private readonly IWorkbookClientAsync workbookClient;

        /// <summary>
        /// The location provider.
        /// </summary>
        private readonly ILocationProvider locationProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyReportLabelOperation"/> class.
        /// </summary>
        /// <param name="applicationClient">The spreadsheet application client.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="dataAccessClient">The data access client.</param>
        /// <param name="locationProvider">The location provider.</param>
        public ApplyReportLabelOperation(
            ISpreadsheetApplicationClientAsync applicationClient,
            DocumentManager documentManager,
            IDataAccessClient dataAccessClient,
            ILocationProvider locationProvider)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.dataAccessClient = dataAccessClient.IfNull(nameof(dataAccessClient));
            // The active workbook is captured once, at construction. Every later call (documents,
            // locations, sheet counts, names) works against that workbook, not whichever one is
            // active at call time.
            this.workbookClient = this.applicationClient.GetActiveWorkbookClient()
                ?? throw new InvalidOperationException("The workbook client should not be null.");
            // Construction fails fast if the client cannot supply settings, so
            // AddOrUpdateLabelAction can always be given a non-null settings object.
            this.applicationSettings = this.applicationClient.ApplicationSettings
                ?? throw new InvalidOperationException("The application settings should not be null.");
            this.locationProvider = locationProvider.IfNull(nameof(locationProvider));
        }

        /// <summary>
        /// The required associated features, if any.
        /// </summary>
        public IEnumerable<string> AssociatedFeatures => Array.Empty<string>();

        /// <summary>
        /// Builds the report content.
        /// </summary>
        /// <param name="locations">The locations.</param>
        /// <param name="dataToApply">The data to apply.</param>
        /// <returns>True if action is success, else false.</returns>
        public async Task<bool> ApplyAsync(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            var worksheetClient = await this.workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            RuleResult result = await ApplyCoreAsync(locations, dataToApply, worksheetClient).ConfigureAwait(false);
            // A null result counts as success here. A failed rule yields a RuleResult with IsValid
            // false, which maps to false.
            return result?.IsValid ?? true;
        }
        
        /// <summary>
        /// Builds the report content.
        /// </summary>
        /// <param name="locations">The locations.</param>
        /// <param name="dataToApply">The data to apply.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <returns>Rule result if apply operation failed due to rules., else null.</returns>
        public async Task<RuleResult> ApplyCoreAsync(
            IEnumerable<ILocationInfo> locations,
            ReportLabel dataToApply,
            IWorksheetClientAsync worksheetClient)
        {
            // Throws for a null or empty selection before any workbook call, so the validation
            // rules never see an empty set through this path.
            locations.IfNullOrEmpty(nameof(locations));
            worksheetClient.IfNull(nameof(worksheetClient));
            string bookName = await this.workbookClient.GetNameAsync().ConfigureAwait(false);
            TimingEventSource.Log.EventStarted(EventType.ApplyReportLabelOperation, bookName);

            // Validation runs again here, so a direct call is refused for the same selections
            // IsEnabledAsync would reject. On failure the rule result is returned unchanged and
            // nothing in the workbook is touched.
            var result = await this.ValidateAsync(locations).ConfigureAwait(false);

            if (!result.IsValid)
            {
                return result;
            }

            var instance = await this.dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            var document = await this.documentManager.GetDocumentAsync(workbookClient).ConfigureAwait(false);

            var calendarInfoProvider = await this.dataAccessClient.CreateCalendarInfoProviderAsync().ConfigureAwait(false);
            var calendarRange = await calendarInfoProvider.GetCalendarRangeAsync().ConfigureAwait(false);
            // The report date is clamped against the calendar range and document even on the
            // removal path. Only the add/update action consumes it.
            DateTime validReportDate = ApplyReportPartContentHelper.GetValidReportDate(calendarRange, document);
            // A null label means "remove". Labels at the locations are dropped and their cell
            // content is cleared, instead of a new label being applied.
            if (dataToApply == null)
            {
                // Without a document there are no labels to remove. Success is returned before the
                // removal action is created, so nothing is cleared.
                if (document == null)
                {
                    // Document will be null for sheets without reports, so this will be a no-op action.
                    return new RuleResult { IsValid = true };
                }

                // The removal action takes locations resolved through the workbook's location
                // manager, not the raw ILocationInfo values given by the caller.
                var action = new RemoveReportLabelAction(
                    this.documentManager,
                    document,
                    this.workbookClient.LocationManagerAsync,
                    await this.workbookClient.LocationManagerAsync.GetLocationsAsync(locations).ConfigureAwait(false));
                ActionResult actionResult = await action.ExecuteAsync().ConfigureAwait(false);

                // Only cells whose labels were actually removed get cleared. Other selected cells
                // keep their content, and an empty result skips the clear call entirely.
                if (action.RemovedContentLocations.Any())
                {
                    // Clearing runs after the removal action has executed. It depends on
                    // RemovedContentLocations, which is filled by ExecuteAsync.
                    await ClearContentHelper.ClearContentAsync(this.applicationClient, this.workbookClient, worksheetClient, document, action.RemovedContentLocations, this.documentManager).ConfigureAwait(false);
                }
            }
            else
            {
                // The add/update path passes the original locations unchanged, together with the
                // workbook name and the clamped report date computed above.
                var action = new AddOrUpdateLabelAction(
                        this.documentManager,
                        this.workbookClient,
                        worksheetClient,
                        bookName,
                        validReportDate,
                        new ReportInstanceInfo(instance),
                        dataToApply,
                        locations,
                        this.applicationSettings);
                ActionResult actionResult = await action.ExecuteAsync().ConfigureAwait(false);
            }

            TimingEventSource.Log.EventCompleted(EventType.ApplyReportLabelOperation, bookName);
            return RuleResult.Valid;
        }

        /// <summary>
        /// Returns true if <see cref="ApplyAsync"/> is allowed; else false.
        /// </summary>
        /// <returns>.</returns>
        public async Task<bool> IsEnabledAsync()
        {
            var locations = await this.locationProvider.GetSelectedLocationsAsync().ConfigureAwait(false);
            var result = await ValidateAsync(locations).ConfigureAwait(false);
            // Unlike ApplyAsync, a null validation result here disables the feature. Enablement
            // defaults to false, while apply defaults to true.
            return result?.IsValid ?? false;
        }

        /// <summary>
        /// Returns true if a valid apply operation can performed on the grid range provided.
        /// </summary>
        /// <param name="locations">The locations associated with the apply action.</param>
        /// <returns>True if overall content is valid and content can be applied to grid range; else false.</returns>
        public async Task<bool> CanApplyAsync(IEnumerable<ILocationInfo> locations)
        {
            return await this.CanApplyAsync(locations, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true if a valid apply operation can performed on the grid range provided.
        /// </summary>
        /// <param name="locations">The locations associated with the apply action.</param>
        /// <param name="dataToApply">The <see cref="ReportLabel"/> data to be applied.</param>
        /// <returns>True if overall content is valid and content can be applied to grid range; else false.</returns>
        public async Task<bool> CanApplyAsync(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            // Validation depends only on the locations and the current workbook state. The label
            // passed in does not change the outcome.
            RuleResult result = await this.CanApplyCoreAsync(locations).ConfigureAwait(false);
            return result.IsValid;
        }

        public async Task<bool> IsApplyAllowedAsync(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            return await this.CanApplyAsync(locations, dataToApply).ConfigureAwait(false);
        }

        /// <summary>
        /// Determines whether this instance can apply operation on the specified locations.
        /// </summary>
        /// <param name="locations">The locations to be verified.</param>
        /// <returns>True if overall content is valid and content can be applied to grid range; else false.</returns>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            return this.Validate(locations, null);
        }

        /// <summary>
        /// Validates the specified locations.
        /// </summary>
        /// <param name="locations">The locations to validate.</param>
        /// <param name="dataToApply">The <see cref="ReportLabel"/> data to be applied.</param>
        /// <returns>True if overall content is valid and content can be applied to grid range; else false.</returns>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            // Blocks the calling thread until the async validation finishes, including the
            // workbook and document calls inside it.
            return this.ValidateAsync(locations, dataToApply).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Determines whether this instance can apply operation on the specified locations.
        /// </summary>
        /// <param name="locations">The locations to be verified.</param>
        /// <returns>True if overall content is valid and content can be applied to grid range; else false.</returns>
        public Task<RuleResult> ValidateAsync(IEnumerable<ILocationInfo> locations)
        {
            return this.ValidateAsync(locations, null);
        }

        /// <summary>
        /// Validates the specified locations.
        /// </summary>
        /// <param name="locations">The locations to validate.</param>
        /// <param name="dataToApply">The <see cref="ReportLabel"/> data to be applied.</param>
        /// <returns>True if overall content is valid and content can be applied to grid range; else false.</returns>
        public async Task<RuleResult> ValidateAsync(IEnumerable<ILocationInfo> locations, ReportLabel dataToApply)
        {
            return await this.CanApplyCoreAsync(locations).ConfigureAwait(false);
        }
        
        /// <summary>Retrieves the rules.</summary>
        /// <param name="locations">The locations.</param>
        /// <param name="countOfSheetsSelected">Number of Sheets Selected.</param>
        /// <returns>
        /// The set of business rules to apply to report instance parts.
        /// </returns>
        private static IBusinessRule[] RetrieveRules(IEnumerable<ILocationInfo> locations, int countOfSheetsSelected)
        {
            // Array order is evaluation order. The selection rule comes first, so later rules are
            // only asked about selections it accepted.
            return new IBusinessRule[]
            {
                new LocationSelectionRule(locations),
                new MultipleSheetSelectionRule(countOfSheetsSelected),
                new LocationTypeValidationRule(locations),
                new RowColumnCellSelectionRule(locations)
            };
        }

        /// <summary>
        /// Retrieves the async rules.
        /// </summary>
        /// <param name="locations">The locations to be validated.</param>
        /// <param name="document">The document.</param>
        /// <returns>Set of async business rules.</returns>
        private IBusinessRuleAsync[] RetrieveAsyncRules(IEnumerable<ILocationInfo> locations, Document document)
        {
            return new IBusinessRuleAsync[]
                 {
                     new ApplyCompatibilityRule(this.workbookClient.LocationManagerAsync, locations, document, elementsBeingApplied: false),
                 };
        }

        /// <summary>
        /// To validate the locations to apply.
        /// </summary>
        /// <param name="locations">The locations to validate.</param>
        /// <param name="document">The document to apply the data.</param>
        /// <param name="bookName">Name of the book.</param>
        /// <param name="countOfSheetsSelected">Count of Sheets Selected.</param>
        /// <returns>True if overall content is valid and content can be applied to grid range and false otherwise.</returns>
        private async Task<RuleResult> ValidateInternalAsync(
            IEnumerable<ILocationInfo> locations, 
            Document document,
            string bookName,
            int countOfSheetsSelected)
        {
            // We do not add throw clause to validate method. It is ok to take a very small risk of some of the validations throwing exception

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportLabelOperation, EventType.ValidateReportLabelOperation, bookName);
            // Synchronous rules run first, in array order, and the first failure is returned
            // without evaluating the rest. The async compatibility rule is reached only when every
            // synchronous rule passes.
            foreach (var rule in RetrieveRules(locations, countOfSheetsSelected))
            {
                var ruleResult = rule.IsValid();
                if (!ruleResult.IsValid)
                {
                    return ruleResult;
                }
            }

            foreach (IBusinessRuleAsync asyncRule in this.RetrieveAsyncRules(locations, document))
            {
                var ruleResult = await asyncRule.IsValidAsync().ConfigureAwait(false);
                if (!ruleResult.IsValid)
                {
                    return ruleResult;
                }
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportLabelOperation, EventType.ValidateReportLabelOperation, bookName);

            // Success carries an empty error message rather than null, so callers can read
            // ErrorMessage without a null check.
            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        private async Task<RuleResult> CanApplyCoreAsync(IEnumerable<ILocationInfo> locations)
        {
            // The sheet count, document and workbook name are read fresh on every validation.
            // Enablement therefore reflects the workbook's state at the moment of the check, not
            // at construction.
            var countOfSheetsSelected = await this.workbookClient.GetCountOfSheetsSelectedAsync().ConfigureAwait(false);
            var document = await this.documentManager.GetDocumentAsync(workbookClient).ConfigureAwait(false);
            string bookName = await this.workbookClient.GetNameAsync().ConfigureAwait(false);
            return await this.ValidateInternalAsync(locations, document, bookName, countOfSheetsSelected)
                                .ConfigureAwait(false);
        }
    }
}
