/*
 * Builds the WPF manage-groups panel and hosts it in a floating Office custom task pane, one per
 * workbook identity. CreateUserControl first checks that the container is a workbook with a data
 * session and a document. It then wires the group editing services and command into a
 * ManageGroupsViewModel, stores that view model in the base ViewModels map under the container
 * identity, and wraps the WPF control in an ElementHost inside a WinForms UserControl.
 * StyleCustomTaskPane sizes the pane by the display scale factor, and when the pane becomes
 * visible it is centered and focus moves into the WPF control. When the pane's control is
 * disposed, the view model is closed and unregistered.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using EnableDisableGroupElementsInput = ElvaVio.OfficeConnect.Reporting.Services.EnableDisableGroupElementsInput;
using UpdateLocationsService = ElvaVio.OfficeConnect.Reporting.Services.UpdateLocationsService;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>Manages the creation of a manage groups <see cref="ManageGroupsTaskPaneContainerClient" /> container. One per workbook.</summary>
    public class ManageGroupsTaskPaneContainerClient :
        TaskPaneContainerClient<IManageGroupsViewModel, ISpreadsheetApplicationClient>
    {
        /// <summary>
        /// Supplies the DocumentManager and the data session for each identity, which validation
        /// and service wiring both use.
        /// </summary>
        private readonly ApplicationSession applicationSession;
        /// <summary>
        /// Overwritten by every CreateUserControl call, so it refers to the most recently created
        /// pane, while ViewModels keeps one view model per identity.
        /// </summary>
        private ManageGroupsViewModel manageGroupsViewModel;
        /// <summary>
        /// Passed to every EditGroupCommand this client creates.
        /// </summary>
        private readonly IReportHighlightViewModel reportHighlightViewModel;

        /// <summary>
        /// Set once in the constructor from the resource string.
        /// </summary>
        protected override string Title { get; set; }

        /// <summary>Initializes a new instance of the <see cref="ManageGroupsTaskPaneContainerClient" /> class.</summary>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="customTaskPanes">The task panes.</param>
        /// <param name="applicationSession">The application session.</param>
        /// <param name="reportHighlightViewModel">The report highlight view model.</param>
        /// <exception cref="System.ArgumentNullException">
        /// applicationClient
        /// or
        /// customTaskPanes
        /// or
        /// applicationSession
        /// </exception>
        public ManageGroupsTaskPaneContainerClient(ISpreadsheetApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes, ApplicationSession applicationSession, IReportHighlightViewModel reportHighlightViewModel)
            : base(applicationClient, customTaskPanes)
        {
            // Null checks for the remaining dependencies run after the base constructor, before
            // the title is assigned.
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.reportHighlightViewModel = reportHighlightViewModel ??
                                throw new ArgumentNullException(nameof(reportHighlightViewModel));
            this.Title = Properties.Resources.ManageGroupsTaskPaneName;
        }

        /// <summary>
        /// Removes this task pane.
        /// </summary>
        /// <param name="containerIdentity">The container identity.</param>
        public override void RemoveTaskPane(Identity containerIdentity)
        {
            // Unregisters the view model before the base removes the pane; unlike
            // OnTaskPaneControlDisposed, this path does not call Close on it.
            this.RemoveViewModel(containerIdentity);
            base.RemoveTaskPane(containerIdentity);
        }

        /// <summary>Creates the specified container.</summary>
        /// <param name="containerClient">The container.</param>
        /// <returns>A newly created user control.</returns>
        /// <exception cref="System.ArgumentException">$"Value must be of type {typeof(IWorkbookClient)}".</exception>
        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            // Validation throws before any service or control is built, so a rejected container
            // leaves nothing registered in ViewModels.
            this.ValidateContainerClient(containerClient, out var workbookClient, out var dataSession, out var document);
            // This identity is the key for ViewModels; the same cast already ran during
            // validation, so a container that fails it never gets this far.
            var identity = ((IDocumentContainerClientAsync)containerClient).Identity;

            // Create action for editing groups in a workbook
            var editGroupDialog = new ReportGroupElementSelectionClient(
                Strings.EditGroup,
                new WorkbookClientWindowInfoProvider(workbookClient),
                this.ApplicationClient.DialogClient);
            // One instance is shared by the update-groups service and the enable/disable input, so
            // both act on this workbook's location manager and document.
            var updateLocationsService = new UpdateLocationsService(workbookClient.LocationManager, this.applicationSession.DocumentManager, document);
            var manageReportGroupsService = new ManageReportGroupsService(this.applicationSession.DocumentManager);

            var updateGrouptService = new UpdateReportGroupsService(
                this.applicationSession.DocumentManager,
                dataSession,
                this.ApplicationClient,
                updateLocationsService);

            // Shared by the edit command and the item creator, so both read element results from
            // the same data session.
            var reportElementResultProvider = new ReportElementResultProvider(dataSession);
            var operationInput = new EnableDisableGroupElementsInput(
                this.ApplicationClient,
                document,
                workbookClient,
                dataSession,
                updateLocationsService);

            // The view model invokes this command; it combines the edit dialog, the group
            // services, the dialog client and the highlight view model.
            var command = new EditGroupCommand(operationInput, editGroupDialog, manageReportGroupsService, updateGrouptService, reportElementResultProvider, ApplicationClient.DialogClient, reportHighlightViewModel);

            var manageGroupViewModelItemCreator =
                new ManageGroupsViewModelItemCreator(reportElementResultProvider, workbookClient.FullName, workbookClient.LocationManager);

            var viewModel = new ManageGroupsViewModel(
                this.applicationSession.DocumentManager,
                workbookClient,
                command,
                manageReportGroupsService,
                manageGroupViewModelItemCreator,
                ApplicationClient.DialogClient,
                applicationSession);

            // The host's child is the WPF ManageGroupsControl bound to the view model, docked to
            // fill the host.
            var elementHost = GeneralUtility.SafeDisposableExecute(
                host =>
                {
                    host.Child = new ManageGroupsControl(viewModel);
                    host.Dock = DockStyle.Fill;
                },
                () => new ElementHost());

            // The indexer replaces any earlier entry for the same identity instead of throwing on
            // a duplicate key.
            this.ViewModels[identity] = viewModel;
            manageGroupsViewModel = viewModel;


            // The ElementHost must stay the first child of this UserControl, because
            // SetInitialFocus finds it with GetNextControl.
            return GeneralUtility.SafeDisposableExecute(
                userControl =>
                {
                    userControl.Dock = DockStyle.Fill;
                    userControl.Controls.Add(elementHost);
                },
                () => new UserControl());
        }

        /// <summary>Styles the custom task pane.</summary>
        /// <param name="customTaskPane">The custom task pane.</param>
        /// <exception cref="System.ArgumentNullException">customTaskPane</exception>
        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // Gives the pane's control the pane title as its accessible name.
            customTaskPane.Control.AccessibleName = customTaskPane.Title;
            // Floating rather than docked, so OnTaskPaneVisibleChanged can center it.
            customTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionFloating;

            using (var currentGraphics = customTaskPane.Control.CreateGraphics())
            {
                // The base size of 800 by 310 is scaled by this factor; for example, a factor of
                // 1.5 gives 1200 by 465, and the int cast truncates any fraction.
                var scaleFactor = GraphicsUtility.GetScaleFactor(currentGraphics);
                customTaskPane.Width = (int)(800 * scaleFactor);
                customTaskPane.Height = (int)(310 * scaleFactor);
            }
        }

        /// <summary>Handles the TaskPaneVisibilityChanged event.
        /// Resizes and centers the newly visible task pane.</summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        /// <param name="customTaskPane">The custom task pane.</param>
        /// <exception cref="System.ArgumentNullException">workbookIdentity
        /// or
        /// customTaskPane</exception>
        /// <exception cref="ArgumentNullException">
        /// workbookIdentity
        /// or
        /// customTaskPane
        /// </exception>
        protected override void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // Only the hidden-to-visible transition acts; hiding the pane does nothing here.
            if (customTaskPane.Visible)
            {
                CenterTaskPane(customTaskPane);
                this.SetInitialFocus(workbookIdentity, customTaskPane);
            }
        }

        /// <summary>Handles the CustomTaskPaneControlDisposed event.</summary>
        /// <param name="workbookIdentity">The customTaskPane identity parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="workbookIdentity"/> is <see langword="null"/>.</exception>
        protected override void OnTaskPaneControlDisposed(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            // Closes the view model registered for this workbook.
            if (this.ViewModels.TryGetValue(workbookIdentity, out var workbookViewModel))
            {
                (workbookViewModel as ManageGroupsViewModel)?.Close();
            }
            // Runs whether or not a view model was found, before the base handles disposal.
            RemoveViewModel(workbookIdentity);
            base.OnTaskPaneControlDisposed(workbookIdentity);
        }

        /// <summary>
        /// Checks run in order: null container, workbook type, data session, identity, document.
        /// Each failure throws, and the out values are assigned only after every check passes.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1611:Element parameters should be documented", Justification = "False positive due to 'out' prefixes.")]
        private void ValidateContainerClient(IDocumentContainerClient containerClient, out IWorkbookClient workbookClient, out DataSession dataSession, out Document document)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            if (!(containerClient is IWorkbookClient workbookClient1))
            {
                throw new ArgumentException($"Value must be of type {typeof(IWorkbookClient)}", nameof(containerClient));
            }

            // The data session is looked up by the container's identity.
            var validatedDataSession = applicationSession.GetDataSession(((IDocumentContainerClientAsync)containerClient).Identity);
            if (validatedDataSession == null)
            {
                throw new InvalidOperationException("Manage Groups dialog expects a data session.");
            }

            if (((IDocumentContainerClientAsync)containerClient).Identity == null)
            {
                throw new InvalidOperationException($"Identity of the {nameof(containerClient)} must not be null");
            }

            // The document is looked up by the container's document id, not by its identity.
            var validatedDocument = applicationSession.DocumentManager.GetDocument(containerClient.GetDocumentId());
            if (validatedDocument == null)
            {
                throw new InvalidOperationException("Manage Groups dialog expects a document.");
            }

            workbookClient = workbookClient1;
            dataSession = validatedDataSession;
            document = validatedDocument;
        }

        private void SetInitialFocus(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            this.Focus(workbookIdentity);

            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            if (customTaskPane.Control != null)
            {
                // GetNextControl with forward true returns the UserControl's first child in tab
                // order, which is the ElementHost added in CreateUserControl. If that layout
                // changes, the casts produce null and no focus is set.
                var manageGroupsHost =
                    customTaskPane.Control.GetNextControl(customTaskPane.Control, true) as ElementHost;
                var manageGroupsHostContent = manageGroupsHost?.Child as ManageGroupsControl;
                manageGroupsHostContent?.SetInitialFocus();
            }
        }
    }
}
