/*
 * Builds the grouped list of labels a spreadsheet user can insert: one group of system labels, one
 * group of instance labels when the current data instance supports any, and one group per report
 * element type used by the sheet. GetLabelTypesAsync first fetches the data instance, element
 * access and calendar provider, then resolves a report definition and a criteria provider. After
 * that it walks each group in order. Every display name goes through GetLabelDefinitionNameAsync
 * with one shared name set, so a name that collides with an earlier one gets a number. Element
 * types are filtered by GetResolvedElementTypesAsync, and only one calendar type is kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class LabelDefinitionProviderCore : ILabelDefinitionProvider
    {
        #region Constructor

        public LabelDefinitionProviderCore(ISpreadsheetApplicationClientAsync applicationClient, IDataAccessClient dataAccessClient, ICriteriaAccessFactory criteriaAccessFactory, string bookName)
        {
            this.applicationClient = applicationClient.IfNull("applicationClient");
            this.dataAccessClient = dataAccessClient.IfNull("dataAccessClient");
            this.criteriaAccessFactory = criteriaAccessFactory.IfNull("criteriaAccessFactory");
            this.bookName = Throw.IfNullOrEmpty(bookName, "bookName");
        }

        #endregion

        #region ILabelDefinitionProvider Implementation

        public IEnumerable<LabelTypeInfo> GetLabelTypes(Document document, Sheet sheet)
        {
            // Blocks on the async version. Every await inside uses ConfigureAwait(false), so its
            // continuations do not need the caller's synchronization context while this thread
            // waits.
            return this.GetLabelTypesAsync(document, sheet).GetAwaiter().GetResult();
        }

        public async Task<IEnumerable<LabelTypeInfo>> GetLabelTypesAsync(Document document, Sheet sheet)
        {
            var result = new List<LabelTypeInfo>();

            DataInstance currentDataInstance = await this.dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            IReportElementAccess reportElementAccess = await this.dataAccessClient.CreateElementAccessAsync().ConfigureAwait(false);

            ICalendarInfoProviderAsync calendarInfoProvider = await this.dataAccessClient.CreateCalendarInfoProviderAsync().ConfigureAwait(false);

            // When there is no data instance this falls back to an empty sequence, so the instance
            // group further down is skipped.
            IEnumerable<LabelDefinition> supportedLabels = currentDataInstance?.SupportedLabels ?? Enumerable.Empty<LabelDefinition>();

            IReportSettings dataAdapterReportSettings = DataAdapterDefinitionProvider.Instance.GetReportSettings(currentDataInstance.DataAdapterId);

            ReportOptions reportOptions = new ReportOptions(dataAdapterReportSettings.AreDatesRelativeDefault)
            {
                EnableUnknownFilters = dataAdapterReportSettings.EnableUnknownFilters
            };
            // The returned options are the ones kept, so the fallback report definition below uses
            // the adapter defaults as read against the application settings.
            reportOptions = reportOptions.ReadSettings(this.applicationClient.ApplicationSettings);

            // A definition stored on the document wins. Only when there is none, or no document,
            // is a fallback built, and only then is the calendar asked for a valid report date
            // based on the current local time.
            ReportDocumentDefinition reportDefinition = document?.GetDefinition<ReportDocumentDefinition>()
                ?? new ReportDocumentDefinition(
                    await calendarInfoProvider.GetValidReportDateAsync(DateTime.Now).ConfigureAwait(false),
                    new ReportInstanceInfo(currentDataInstance),
                    reportOptions);
            // The criteria provider is only used to find the element types on the sheet, which
            // decide the report groups below.
            ICriteriaProvider criteriaProvider = await this.criteriaAccessFactory.CreateCriteriaProviderAsync(currentDataInstance, this.bookName, reportDefinition).ConfigureAwait(false);

            // This set is shared by all three groups, so a name already taken by a system label
            // forces a numbered variant on a later instance or element label with the same text.
            var labelDefinitionNames = new HashSet<string>();

            // system labels
            var labelInfo = new List<LabelDefinitionInfo>();
            // Each SystemLabel value becomes one entry, and CanApply sets its applicability flag,
            // which derived classes can narrow.
            foreach (SystemLabel systemLabel in Enum.GetValues(typeof(SystemLabel)).OfType<SystemLabel>())
            {
                var definiton = new SystemLabelDefinition(systemLabel);
                labelInfo.Add(new LabelDefinitionInfo(
                    await this.GetLabelDefinitionNameAsync(definiton, currentDataInstance, reportElementAccess, labelDefinitionNames).ConfigureAwait(false),
                    definiton,
                    this.CanApply(systemLabel)));
            }
            result.Add(new LabelTypeInfo(Strings.SystemVariable, GetLabelIdentifier(LabelType.System), labelInfo));

            // instance labels
            if (supportedLabels.Any())
            {
                string labelName = currentDataInstance.LabelCategoryName;
                labelInfo = new List<LabelDefinitionInfo>();
                // Cast requires every supported label to be an InstanceLabelDefinition; a label of
                // any other type throws InvalidCastException here.
                foreach (InstanceLabelDefinition definiton in supportedLabels.Cast<InstanceLabelDefinition>())
                {
                    labelInfo.Add(new LabelDefinitionInfo(
                        await this.GetLabelDefinitionNameAsync(definiton, currentDataInstance, reportElementAccess, labelDefinitionNames).ConfigureAwait(false),
                        definiton));
                }

                result.Add(new LabelTypeInfo(labelName, GetLabelIdentifier(LabelType.Instance), labelInfo));
            }

            // knowledge element type labels
            var reportStateElementTypes = new HashSet<ReportElementType>(criteriaProvider.GetReportElementTypes(sheet, true, true));
            IEnumerable<ReportElementType> elementTypes = await GetResolvedElementTypesAsync(reportElementAccess, reportStateElementTypes).ConfigureAwait(false);

            bool calendarTypeAdded = false;
            foreach (ReportElementType elementType in elementTypes)
            {
                if (elementType == null)
                {
                    continue;
                }

                // Only the first calendar element type gets a group, and later calendar types are
                // skipped, so the result holds at most one calendar group.
                if (elementType.KnownElementType == KnownElementType.Calendar)
                {
                    if (calendarTypeAdded)
                    {
                        continue;
                    }
                    calendarTypeAdded = true;
                }

                labelInfo = new List<LabelDefinitionInfo>();
                // The foreach casts each supported label to ReportElementLabelDefinition, so a
                // label of another type throws here.
                foreach (ReportElementLabelDefinition definiton in elementType.SupportedLabels)
                {
                    labelInfo.Add(new LabelDefinitionInfo(
                        await this.GetLabelDefinitionNameAsync(definiton, currentDataInstance, reportElementAccess, labelDefinitionNames).ConfigureAwait(false),
                        definiton));
                }

                // The identifier adds the element type's own identifier to the report type prefix,
                // which keeps the groups of different element types apart.
                result.Add(new LabelTypeInfo(elementType.Name, GetLabelIdentifier(LabelType.Report, elementType), labelInfo));
            }

            return result;
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Hook for derived providers. The base class lets every system label apply.
        /// </summary>
        protected virtual bool CanApply(SystemLabel label)
        {
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Generate a label definition key for instance, system and knowledge element type variables.
        /// For each new Label Definition created, we need to validate if the name is unique since a knowledge element type with the same 
        /// name as one of the others, will have the same label.
        /// </summary>
        private async Task<string> GetLabelDefinitionNameAsync(LabelDefinition labelDefinition, DataInstance dataInstance, IReportElementAccess reportElementAccess, HashSet<string> labelDefinitionNames)
        {
            // The first attempt has no suffix. HashSet.Add returns false when the name is already
            // taken, and that starts the numbered retries; the same Add call records the winning
            // name.
            string definitionName = await LabelDefinitionProviderCore.GetLabelDefinitionTextAsync(reportElementAccess, labelDefinition, dataInstance).ConfigureAwait(false);

            int suffixInt = 0;
            // For example, if the text built from "Period" is taken, suffix 1 builds it from
            // "Period1"; if that is also taken it tries "Period2", and so on until Add succeeds.
            while (labelDefinitionNames.Add(definitionName) == false)
            {
                suffixInt++;
                definitionName = await LabelDefinitionProviderCore.GetLabelDefinitionTextAsync(reportElementAccess, labelDefinition, dataInstance, suffixInt).ConfigureAwait(false);
                // A null or empty retry text, such as when an element type cannot be found, falls
                // back to the bare number, e.g. "1". If that is also taken, the loop goes on to
                // "2".
                if (string.IsNullOrEmpty(definitionName))
                {
                    definitionName = suffixInt.ToString(CultureInfo.CurrentCulture);
                }
            }

            return definitionName;
        }

        /// <summary>
        /// The suffix, when given, is appended to the raw display name before formatting, not to
        /// the formatted text. The result is an empty string for a label type not listed here, and
        /// null for a report label whose element type is not found.
        /// </summary>
        private static async Task<string> GetLabelDefinitionTextAsync(IReportElementAccess reportElementAccess, LabelDefinition labelDefinition, DataInstance dataInstance, int? suffix = null)
        {
            if (labelDefinition == null)
            {
                throw new ArgumentNullException("labelDefinition");
            }

            var text = string.Empty;

            switch (labelDefinition.LabelType)
            {
                case LabelType.Instance:
                    // Requires a non-null dataInstance and a definition that really is an
                    // InstanceLabelDefinition. Otherwise this member access throws
                    // NullReferenceException.
                    text = dataInstance.GetLabelDisplayName((labelDefinition as InstanceLabelDefinition).Id);
                    text = GetFormattedLabelText(suffix.HasValue ? text + suffix.ToString() : text);
                    break;
                case LabelType.System:
                    var systemLabelDefinition = labelDefinition as SystemLabelDefinition;
                    text = systemLabelDefinition?.DisplayText;
                    text = GetFormattedLabelText(suffix.HasValue ? text + suffix.ToString() : text);
                    break;
                case LabelType.Report:
                    var reportElementLabelDefinition = labelDefinition as ReportElementLabelDefinition;
                    text = await GetElementLabelFullNameAsync(reportElementAccess, reportElementLabelDefinition, suffix).ConfigureAwait(false);
                    break;
                default:
                    break;
            }

            return text;
        } 

        #region Resolved Report Element Types

        /// <summary>
        /// Returns the fully resolved form of each requested type, and only when that form has at
        /// least one supported label. A type found by id counts only if its lookup result is not
        /// null, and such a type with a null result is dropped. A type not found by id counts only
        /// when its resolved form is a calendar type.
        /// </summary>
        private static async Task<IEnumerable<ReportElementType>> GetResolvedElementTypesAsync(IReportElementAccess reportElementAccess, IEnumerable<ReportElementType> reportElementTypes)
        {
            var result = new List<ReportElementType>();

            // Populated from GetReportElementTypes
            IKeyedResult<Identity, ReportElementType> resolvedReportElementTypes = await reportElementAccess.GetElementTypesAsync(reportElementTypes.Select(e => e.Id)).ConfigureAwait(false);

            // Fully resolved report element
            IKeyedResult<ReportElementType, ReportElementType> completeReportElementTypes = await reportElementAccess.GetResolvedElementTypesAsync(reportElementTypes).ConfigureAwait(false);

            // Remove any types not visible in this instance
            foreach (ReportElementType elementType in reportElementTypes)
            {
                ReportElementType et;
                // Found by id means the type is visible in the current instance.
                if (resolvedReportElementTypes.TryGetResult(elementType.Id, out et) == true)
                {
                    if (et != null)
                    {
                        ReportElementType completeElementType;
                        if (completeReportElementTypes.TryGetResult(elementType, out completeElementType) == true)
                        {
                            if (completeElementType != null)
                            {
                                if (completeElementType.SupportedLabels?.Any() == true)
                                {
                                    result.Add(completeElementType);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Not found by id: only calendar types pass, and only when the resolved lookup
                    // holds them.
                    ReportElementType completeElementType;
                    if (completeReportElementTypes.TryGetResult(elementType, out completeElementType) == true)
                    {
                        if (completeElementType != null && completeElementType.KnownElementType == KnownElementType.Calendar)
                        {
                            if (completeElementType.SupportedLabels?.Any() == true)
                            {
                                result.Add(completeElementType);
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Looks the element type up by the label's element type id and takes the first result,
        /// returning null when nothing comes back. Otherwise the suffix goes on the label part
        /// only, so element "Account" with label "Name" and suffix 1 formats "Account" and "Name1".
        /// </summary>
        private static async Task<string> GetElementLabelFullNameAsync(IReportElementAccess reportElementAccess, ReportElementLabelDefinition elementLabel, int? suffix = null)
        {
            IKeyedResult<Identity, ReportElementType> creElementTypes = await reportElementAccess.GetElementTypesAsync(new[] { elementLabel.ElementTypeId }).ConfigureAwait(false);

            ReportElementType creElementType = creElementTypes?.AllResults.FirstOrDefault();
            if (creElementType == null)
            {
                return null;
            }

            string labelDisplayName = creElementType.GetLabelDisplayName(elementLabel.Id);
            return GetFormattedLabelText(creElementType.Name, suffix.HasValue ? labelDisplayName + suffix.ToString() : labelDisplayName);
        }

        private static string GetFormattedLabelText(string text)
        {
            // Used for system and instance labels, which have no element type name to include.
            return string.Format(CultureInfo.CurrentCulture, Strings.LabelTagFormat, text);
        }

        private static string GetFormattedLabelText(string elementTypeName, string labelName)
        {
            return string.Format(CultureInfo.CurrentCulture, Strings.ReportElementLabelTextFormat, elementTypeName, labelName);
        }

        private static string GetLabelIdentifier(LabelType labelType)
        {
            // A label type whose numeric value is 2 gives "type-2".
            return $"{LabelIdentifierPrefix}-{(int)labelType}";
        }

        private static string GetLabelIdentifier(LabelType labelType, ReportElementType reportElementType)
        {
            return $"{GetLabelIdentifier(labelType)}-{reportElementType.GetLabelIdentifier()}";
        }

        #endregion

        #region Fields

        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly IDataAccessClient dataAccessClient;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        /// <summary>
        /// Set once by the constructor and passed to the criteria provider factory on each call.
        /// </summary>
        private readonly string bookName;

        /// <summary>
        /// Shared prefix for every group identifier built by GetLabelIdentifier.
        /// </summary>
        private const string LabelIdentifierPrefix = "type";

        #endregion
    }
}
