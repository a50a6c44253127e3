using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Client for discriminator element selection.
    /// </summary>
    /// <seealso cref="ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IExpandClient" />
    internal class PartElementSelectionClient : IExpandClient
    {
        private readonly ProductFeatures supportedFeatures;
        private readonly string viewTitle;
        private readonly IWindowInfoProvider parentWindowInfoProvider;
        private readonly IDialogClient dialogClient;
        private readonly ReportCriteriaTreeItemHelper treeItemHelper;
        private readonly ILocationInfo locationInfo;
        private readonly HierarchyOptions hierarchyOptions;
        private readonly bool isDescendant;
        private readonly LocationOverrideInfo locationOverrideInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartElementSelectionClient"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="supportedFeatures">The supported product features.</param>
        /// <param name="viewTitle">The view title.</param>
        /// <param name="parentWindowInfoProvider">The parent window information provider.</param>
        /// <param name="dialogClient">The dialog client for showing the message.</param>
        /// <param name="reportDate">The date that the OLAP data should be picked from.</param>
        /// <param name="expandInput">The expand input.</param>
        /// <param name="orderedSelectedEntities">The ordered entities selected for the report part. May be an empty collection but must not be null</param>
        /// <exception cref="System.ArgumentException">Value can't be null or empty. - viewTitle</exception>
        /// <exception cref="ArgumentException">viewTitle</exception>
        /// <exception cref="ArgumentNullException">
        /// session
        /// or
        /// parentWindowInfoProvider
        /// or
        /// dialogClient
        /// or
        /// expandInput
        /// or
        /// orderedSelectedEntities
        /// </exception>
        public PartElementSelectionClient(
            DataSession session,
            ProductFeatures supportedFeatures,
            string viewTitle,
            IWindowInfoProvider parentWindowInfoProvider,
            IDialogClient dialogClient,
            DateTime reportDate,
            ExpandClientInput expandInput,
            IEnumerable<EntityIdentity> orderedSelectedEntities)
        {
            // The title is checked before the other arguments, so with several bad arguments this
            // exception is the one thrown.
            if (string.IsNullOrEmpty(viewTitle))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(viewTitle));
            }

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (expandInput == null)
            {
                throw new ArgumentNullException(nameof(expandInput));
            }

            if (orderedSelectedEntities == null)
            {
                throw new ArgumentNullException(nameof(orderedSelectedEntities));
            }

            this.supportedFeatures = supportedFeatures;
            this.viewTitle = viewTitle;
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            // Only these four values are taken from the input; the input itself is not kept.
            this.locationInfo = expandInput.ExpandLocation;
            this.hierarchyOptions = expandInput.HierarchyOptions;
            this.isDescendant = expandInput.IsDescendant;
            this.locationOverrideInfo = expandInput.LocationOverrideInfo;

            // The tree helper is built once per client, so every GetExpandOptions call reuses the
            // same session, report date, target location and selected entities.
            this.treeItemHelper = new ReportCriteriaTreeItemHelper(
                session,
                new ReportElementResultProvider(session),
                reportDate,
                LocationHelper.GetTargetLocationInfoIdentity(this.locationInfo),
                orderedSelectedEntities);
        }

        /// <summary>
        /// Gets the expand options.
        /// </summary>
        /// <param name="reportCriteria">The report part criteria.</param>
        /// <returns>Expand dialog result that contains the new criteria and the expand options</returns>
        /// <exception cref="System.ArgumentNullException">
        /// reportCriteria
        /// </exception>
        public ExpandDialogResult GetExpandOptions(ReportCriteria reportCriteria)
        {
            if (reportCriteria == null)
            {
                throw new ArgumentNullException(nameof(reportCriteria));
            }

            // SelectableItems may be null; the validator is given it as is, and the view model
            // treats null as not having more than one item.
            var result = this.treeItemHelper.GetTreeItems(reportCriteria);
            // verifyIsSelected and showError are forwarded unchanged to the validator.
            var validator = new AtLeastOneTreeItemChosenValidator(
                result.SelectableItems,
                this.dialogClient,
                ElvaVio.OfficeConnect.Reporting.Windows.Strings.ExpandElementSelectionErrorMessage,
                verifyIsSelected: true,
                showError: true);

            // The first argument is true only when the expand location targets rows.
            var expandOptionsViewModel = new ExpandOptionsViewModel(
                (Identity)this.locationInfo.TargetIdentity == (Identity)LocationInfo.RowLocationInfoIdentity,
                 this.supportedFeatures.HasFlag(ProductFeatures.FeatureEliminationExpansion),
                 this.hierarchyOptions,
                 this.isDescendant);
            var viewModel = new PartElementSelectionViewModel(
                this.viewTitle,
                Strings.PartElementSelectionInstructionText,
                result.Items,
                result.SelectedItems,
                result.SelectableItems?.HasMoreThanOneItem() ?? false,
                new[] { validator },
                expandOptionsViewModel,
                this.dialogClient,
                this.locationOverrideInfo);

            var window = new PartElementSelectionWindow { DataContext = viewModel };

            // Because this dialog is modal, we should open it with the normal dialog cursor not the
            // working arrow cursor. (Mostly an issue in Excel because we use that arrow cursor by default.)
            bool? dialogResult;
            // The override cursor is disposed when the method returns, after the dialog closes.
            using var cursor = new WpfOverrideCursor(Dispatcher.CurrentDispatcher);

            // ShowDialog blocks until the user closes the window; the value is read without a null
            // check below, so a null result would throw there.
            dialogResult = window.ShowDialog(this.parentWindowInfoProvider.WindowHandle);

            // ReSharper disable once PossibleInvalidOperationException
            if (dialogResult.Value)
            {
                // Selections are returned in the order of the items' indexes, not the order the
                // user clicked them.
                var selectedEntities = viewModel.SelectedItemsInIndexOrder.Select(i => i.Value as ReportElementIdentity);
                return new ExpandDialogResult(
                    selectedEntities,
                    new ExpandDialogOptions(
                        expandOptionsViewModel.ExpandAfter,
                        expandOptionsViewModel.ExcludeNoDataDescendants,
                        expandOptionsViewModel.IncludeRootInjectedOnDescendants,
                        expandOptionsViewModel.ExcludeUncategorized,
                        expandOptionsViewModel.ExcludeElimination),
                    expandOptionsViewModel.BlockedExpandWithOverrides);
            }

            // For a false or null result only the blocked-with-overrides flag is passed back, with
            // no entities or options.
            return new ExpandDialogResult(dialogResult ?? false, expandOptionsViewModel.BlockedExpandWithOverrides);
        }
    }
}
