/*
 * Builds and manages one floating Find/Replace task pane per workbook. CreateUserControl checks
 * that the container is a workbook with a data session and a document, then, inside
 * ApplicationClient.ExecuteAsBusy, assembles a FindReplaceService and element-tree build info into
 * a FindReplaceViewModel. It stores that view model in ViewModels under the workbook identity and
 * wraps it in a host control that fills the pane. When the pane becomes visible it is centred and
 * focused; when it is hidden or its control is disposed, the view model is cleaned up and removed
 * before the base class finishes. If SetApplicationViewModel was never called, the labels feature
 * is treated as unsupported.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using Microsoft.Office.Tools;

using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Properties;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto {
	/// <summary>
	/// This class creates task panes which hold Find/Replace objects. It will handle 
	/// any interactions necessary with the task pane (disposing, displaying, etc.)
	/// </summary>
	public class FindReplaceTaskPaneContainerClient : TaskPaneContainerClient<FindReplaceViewModel, ISpreadsheetApplicationClient> {
		private readonly ApplicationSession applicationSession;
		/// <summary>
		/// Stays null until SetApplicationViewModel is called; it is only read while a view model
		/// is being built, and null there turns the labels feature off.
		/// </summary>
		private IApplicationViewModel applicationViewModel;

		public FindReplaceTaskPaneContainerClient(ISpreadsheetApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes, ApplicationSession applicationSession)
			: base(applicationClient, customTaskPanes) {
			if (applicationSession == null) {
				throw new ArgumentNullException("applicationSession");
			}

			this.applicationSession = applicationSession;
			Title = Resources.FindReplaceTaskPaneName;
		}

		protected override string Title {
			get;
			set;
		}

		/// <summary>
		/// The field is read when each pane is created, so only panes created after this call see
		/// the new value.
		/// </summary>
		public void SetApplicationViewModel(IApplicationViewModel applicationViewModel) {
			if (applicationViewModel == null) {
				throw new ArgumentNullException("applicationViewModel");
			}

			this.applicationViewModel = applicationViewModel;
		}

		/// <summary>
		/// Creates an instance of FindReplacePanel.
		/// </summary>
		/// <param name="containerClient">The client for the document.</param>
		/// <returns>An instance of UserControl hosting FindReplaceControl initialized with an instance of FindReplaceViewModel.</returns>
		protected override UserControl CreateUserControl(IDocumentContainerClient containerClient) {
			if (containerClient == null) {
				throw new ArgumentNullException("containerClient");
			}

			// Only workbook containers are accepted, because the service and the view model both
			// need the workbook client and its dialog client.
			var workbookClient = containerClient as IWorkbookClient;
			if (workbookClient == null) {
				throw new ArgumentException(FormattableString.Invariant($"Value must be of type {typeof(IWorkbookClient)}"), "containerClient");
			}

			// Without a data session there is nothing to search, so pane creation fails here
			// instead of producing an empty pane.
			var dataSession = applicationSession.GetDataSession(containerClient.Identity);
			if (dataSession == null) {
				throw new InvalidOperationException("Find/replace dialog expects a data session.");
			}

			Guid documentId = containerClient.GetDocumentId();
			Document document = applicationSession.DocumentManager.GetDocument(documentId);
			if (document == null) {
				throw new InvalidOperationException("Find/replace dialog expects a document.");
			}

			// Assigned inside the delegate passed to ExecuteAsBusy and read after that call
			// returns.
			FindReplaceViewModel viewModel = null;

			ApplicationClient.ExecuteAsBusy(() => {
				var reportElementResultProvider = new ReportElementResultProvider(dataSession);

				var findReplaceService = new FindReplaceService(
													ApplicationClient,
													workbookClient,
													new ReplaceUserClient(),
													dataSession,
													document,
													ApplicationClient.LocationProvider,
													LocationComparer.Instance,
													applicationSession.DocumentManager,
													reportElementResultProvider);

				var reportDocument = document.GetDefinition<ReportDocumentDefinition>();
				// The default report date comes from the report definition's date, or today if
				// there is no definition or no date, and is then passed through
				// GetValidReportDate. For example, a document without a ReportDocumentDefinition
				// hands DateTime.Today to the calendar manager.
				var buildInfo = new ElementTreeBuildInfo(dataSession.GetElements(), dataSession.CalendarManager) {
					DefaultReportDate = dataSession.CalendarManager.GetValidReportDate(reportDocument?.ReportDate ?? DateTime.Today)
				};

				var treeManager = new ElementsTreeManager(dataSession);
				// Labels are enabled only when an application view model is set and reports the
				// find/replace labels feature as supported; the last argument is passed as null.
				viewModel = new FindReplaceViewModel(this,
					findReplaceService,
					workbookClient.DialogClient,
					workbookClient,
					treeManager,
					buildInfo,
					applicationViewModel?.AreFeaturesSupported(ElvaVio.Reporting.Common.ProductFeatures.OfficeConnect_FindReplace_Labels) ?? false,
					null);
			});

			// Registered under the workbook identity, which RemoveViewModel later uses to look the
			// view model up and clean it up.
			ViewModels[containerClient.Identity] = viewModel;
			// The factory creates the host control, and the setup step docks it to fill the whole
			// pane.
			return GeneralUtility.SafeDisposableExecute(
				hostControl => hostControl.Dock = DockStyle.Fill,
				() => new FindReplaceTaskPaneHostControl(viewModel));
		}

		protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane) {
			if (customTaskPane == null) {
				throw new ArgumentNullException("customTaskPane");
			}

			// The accessible name mirrors the pane title, so assistive tools announce the same
			// text the pane shows.
			customTaskPane.Control.AccessibleName = customTaskPane.Title;
			customTaskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionFloating;
			customTaskPane.DockPositionRestrict = Microsoft.Office.Core.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;

			// The base size of 550 x 500 is multiplied by the screen scale factor and truncated;
			// for example, a factor of 1.5 gives 825 x 750.
			using (Graphics graphics = customTaskPane.Control.CreateGraphics()) {
				float scaleFactor = GraphicsUtility.GetScaleFactor(graphics);
				customTaskPane.Width = (int)(550F * scaleFactor);
				customTaskPane.Height = (int)(500F * scaleFactor);
			}
		}

		protected override void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane) {
			if (workbookIdentity == null) {
				throw new ArgumentNullException("workbookIdentity");
			}

			if (customTaskPane == null) {
				throw new ArgumentNullException("customTaskPane");
			}

			// Showing the pane centres and focuses it; hiding it removes both the pane and its
			// view model instead of keeping them.
			if (customTaskPane.Visible) {
				SetCenterLocation(workbookIdentity, customTaskPane);
				SetInitialFocus(workbookIdentity, customTaskPane);
			} else {
				RemoveTaskPane(workbookIdentity);
			}
		}

		protected override void OnTaskPaneControlDisposed(Identity workbookIdentity) {
			if (workbookIdentity == null) {
				throw new ArgumentNullException("workbookIdentity");
			}

			// The view model is cleaned up first, and then the base class handles the rest of the
			// disposal.
			RemoveViewModel(workbookIdentity);
			base.OnTaskPaneControlDisposed(workbookIdentity);
		}

		public override void RemoveTaskPane(Identity containerIdentity) {
			// Same order as disposal: the view model is cleaned up before the base removes the
			// pane.
			RemoveViewModel(containerIdentity);
			base.RemoveTaskPane(containerIdentity);
		}

		/// <summary>
		/// GetViewModel can return null when nothing is registered for this workbook, so CleanUp
		/// runs only when a view model exists.
		/// </summary>
		protected override void RemoveViewModel(Identity workbookIdentity) {
			var viewModel = GetViewModel(workbookIdentity);
			if (viewModel != null) {
				viewModel.CleanUp();
			}

			base.RemoveViewModel(workbookIdentity);
		}

		/// <summary>
		/// Focuses the workbook's pane, then reaches the WPF find/replace control inside the hosted
		/// ElementHost; each lookup step tolerates a missing control.
		/// </summary>
		private void SetInitialFocus(Identity workbookIdentity, CustomTaskPane customTaskPane) {
			Focus(workbookIdentity);
			if (customTaskPane == null) {
				throw new ArgumentNullException("customTaskPane");
			}

			if (customTaskPane.Control != null) {
				// GetNextControl with forward set to true gives the first child in tab order; if
				// that is not an ElementHost, the cast yields null and focus is left as it is.
				var hostElement = customTaskPane.Control.GetNextControl(customTaskPane.Control, true) as ElementHost;
				var findReplaceControl = hostElement?.Child as ElvaVio.OfficeConnect.Reporting.Windows.Wpf.FindReplaceControl;
				findReplaceControl?.SetInitialFocus();
			}
		}
	}
}
