/*
 * Shows a modal element picker over the current data session and reports which elements were added
 * or removed. The tree manager starts from any existing report criteria, and the view model is
 * built from the session's elements and calendar. After the dialog closes, the added and removed
 * sets are read back from the manager.
 */
using System.Linq;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal class ElementSelectionClient : IElementSelectionClient
    {
        private readonly string viewTitle;
        private readonly string instructionText;
        private readonly IWindowInfoProvider parentWindowInfoProvider;
        private readonly DataSession session;

        /// <summary>
        /// This constructor first chains to the three-argument one, so its null checks run before
        /// the instruction text is stored. Without this overload the instruction text stays null.
        /// </summary>
        public ElementSelectionClient(DataSession session, string viewTitle, string instructionText, IWindowInfoProvider parentWindowInfoProvider) : this(session, viewTitle, parentWindowInfoProvider)
        {
            this.instructionText = instructionText;
        }

        public ElementSelectionClient(DataSession session, string viewTitle, IWindowInfoProvider parentWindowInfoProvider)
        {
            this.viewTitle = viewTitle ?? throw new System.ArgumentNullException("viewTitle");
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new System.ArgumentNullException("parentWindowInfoProvider");
            this.session = session ?? throw new System.ArgumentNullException("session");
        }

        public ElementSelectionResult ShowElementSelection(ReportCriteria reportCriteria)
        {
            TimingEventSource.Log.EventStarted(ElvaVio.OfficeConnect.Reporting.Common.EventType.ShowElementSelection, string.Empty);
            // Null criteria start an empty manager. Otherwise the manager starts from the element
            // identities already in the criteria, resolved against the session's data instance
            // with no filter options.
            ElementSelectionTreeManager elementSelectionManager = (reportCriteria == null) ? new ElementSelectionTreeManager(session) : new ElementSelectionTreeManager(reportCriteria.GetElementIdentities(session.DataInstance, ReportElementFilterOptions.None), session);
            ReportElementResult elementResult = session.GetElements();
            var viewModel = new ElementSelectionViewModel(viewTitle, instructionText, elementSelectionManager, new ElementTreeBuildInfo(elementResult, session.CalendarManager), HasMultipleTopLevelHierarchies(session.CalendarManager, elementResult));
            var window = new ElementSelectionWindow(viewModel);
            // The completed event is logged before the dialog opens, so the timing covers building
            // the view and not the time the window is open.
            TimingEventSource.Log.EventCompleted(ElvaVio.OfficeConnect.Reporting.Common.EventType.ShowElementSelection, string.Empty);
            return new ElementSelectionResult(window.ShowDialog(this.parentWindowInfoProvider.WindowHandle, true).GetValueOrDefault(), elementSelectionManager.AddedItems, elementSelectionManager.RemovedItems);
        }

        /// <summary>
        /// True if the calendar has more than one time hierarchy or any element tree has several
        /// top-level hierarchies. With no element trees, only the calendar decides.
        /// </summary>
        private static bool HasMultipleTopLevelHierarchies(CalendarManager calendarManager, ReportElementResult reportElementResult)
        {
            return calendarManager.HasMultipleTimeHierarchies || reportElementResult.ElementTrees.Any(x => x.HasMultipleTopLevelHierarchies);
        }
    }
}
