/*
 * Applies a report label expression to a set of spreadsheet locations after a chain of user-facing
 * checks. ApplyAsync first consults an optional business rule about the location selection. It
 * then checks the expression against the known label display texts and asks the user whether to
 * continue if any are unrecognized. Finally it parses the expression into a ReportLabel and hands
 * it to an ApplyReportLabelOperation. Every dialog goes through the workbook client captured in
 * the constructor, and a decline or a failed result ends with false rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{

    public class ApplyReportLabelClient : IApplyReportLabelClient
    {
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IDataAccessClient dataAccessClient;
        private readonly IWorkbookClientAsync workbookClient;
        private readonly ILocationProvider locationProvider;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        /// <summary>
        /// Optional; when null, the selection check in ApplyAsync is skipped entirely.
        /// </summary>
        private readonly IBusinessRule? locationSelectionChangedRule;

        public ApplyReportLabelClient(
            ISpreadsheetApplicationClientAsync applicationClient,
            DocumentManager documentManager,
            IDataAccessClient dataAccessClient,
            ILocationProvider locationProvider,
            ICriteriaAccessFactory criteriaAccessFactory)
            : this(
                applicationClient,
                documentManager,
                dataAccessClient,
                locationProvider,
                criteriaAccessFactory,
                null)
        {
        }

        public ApplyReportLabelClient(
            ISpreadsheetApplicationClientAsync applicationClient,
            DocumentManager documentManager,
            IDataAccessClient dataAccessClient,
            ILocationProvider locationProvider,
            ICriteriaAccessFactory criteriaAccessFactory,
            IBusinessRule? locationSelectionChangedRule)
        {
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.locationProvider = Throw.IfNull(locationProvider, nameof(locationProvider));
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));
            this.locationSelectionChangedRule = locationSelectionChangedRule;

            // The active workbook is read once here, so every later dialog goes to the workbook
            // that was active at construction. Construction fails with InvalidOperationException
            // when there is none.
            this.workbookClient = applicationClient.GetActiveWorkbookClient() ?? throw new InvalidOperationException("The workbook client should not be null.");
        }

        public async Task<bool> ApplyAsync(
            string? labelExpression,
            IEnumerable<ILocationInfo> locationInfos,
            IWorksheetClientAsync worksheetClient,
            IEnumerable<LabelDefinitionInfo> labelDefinitions)
        {
            Throw.IfNullOrEmpty(locationInfos, nameof(locationInfos));
            Throw.IfNull(worksheetClient, nameof(worksheetClient));
            Throw.IfNullOrEmpty(labelDefinitions, nameof(labelDefinitions));

            if (this.locationSelectionChangedRule != null)
            {
                var ruleResult = this.locationSelectionChangedRule.IsValid();

                if (!ruleResult.IsValid)
                {
                    // A failing rule with no message cancels silently; with a message the user is
                    // asked, and only a Yes lets the apply continue.
                    if (string.IsNullOrEmpty(ruleResult.ErrorMessage))
                    {
                        return false;
                    }
                    else if (
                        await this.workbookClient.DialogClient.GetYesNoInputAsync(ruleResult.ErrorMessage)
                            .ConfigureAwait(false) is false )
                    {
                        return false;
                    }
                }
            }

            // Unrecognized label names are not fatal: the user may choose to proceed anyway, and
            // only a No stops here.
            if (await this.PromptIfExpressionIsNotValidAsync(labelExpression, worksheetClient, labelDefinitions.Select(l => l.DisplayText)).ConfigureAwait(false) is false)
            {
                return false;
            }

            // A new operation is built on every call from the same dependencies this client
            // received.
            var operation = new ApplyReportLabelOperation(applicationClient, documentManager, dataAccessClient, locationProvider);

            ReportLabel? reportLabel = null;
            // A null, empty or whitespace-only expression leaves reportLabel null, and that null
            // is what the operation receives.
            if (!string.IsNullOrWhiteSpace(labelExpression))
            {
                var definitionLookup = GetLabelTextToDefinitionLookup(labelDefinitions);
                reportLabel = ReportLabel.CreateLabel(labelExpression!.Trim(), definitionLookup);
            }

            var applyResult = await operation.ApplyCoreAsync(locationInfos, reportLabel, worksheetClient)
                .ConfigureAwait(false);

            // A null result counts as success, as does any result whose IsValid is not false.
            if (applyResult?.IsValid != false)
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(applyResult.ErrorMessage))
            {
                // A failed result without an error message returns false without showing anything.
                await this.workbookClient.DialogClient.ShowMessageAsync(applyResult.ErrorMessage)
                    .ConfigureAwait(false);
            }
            return false;
        }

        private async Task<bool> PromptIfExpressionIsNotValidAsync(string? labelExpression, IWorksheetClientAsync worksheetClient, IEnumerable<string> definitions)
        {
            var unrecognizedLabels = LabelExpressionValidator.ValidateLabelExpression(labelExpression, definitions).ToArray();

            if (unrecognizedLabels.Length > 0)
            {
                // For unrecognized labels Foo and Bar this yields 'Foo', 'Bar', which is inserted
                // into the localized prompt.
                var labelList = "'" + string.Join("', '", unrecognizedLabels) + "'";
                return await workbookClient.DialogClient.GetYesNoInputAsync(string.Format(CultureInfo.CurrentCulture, Strings.UnrecognizedLabelMessage, labelList)).ConfigureAwait(false);
            }

            return true;
        }

        private static Dictionary<string, LabelDefinition> GetLabelTextToDefinitionLookup(IEnumerable<LabelDefinitionInfo> labelDefinitions)
        {
            // Keyed by display text, so two definitions sharing a display text make ToDictionary
            // throw ArgumentException. These are the same display texts the validator checked the
            // expression against.
            return labelDefinitions.ToDictionary(l => l.DisplayText, l => l.LabelDefinition);
        }
    }
}
