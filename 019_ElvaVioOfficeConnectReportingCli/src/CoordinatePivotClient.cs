/*
 * Asks the user, in a modal WPF dialog owned by the parent window, to choose an element, an
 * element type, a hierarchy type and a level, and returns that choice, or null when the dialog is
 * not confirmed. The elements feed an expand-level view model with the row dimension dropdown
 * enabled. A coordinate pivot view model wraps it and is handed to the window. After the dialog
 * closes, the result is read back from those two view models.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.Common;
    using ElvaVio.Common.Windows;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Reporting.Windows;
    using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
    using ElvaVio.OfficeConnect.Windows.Wpf;
    using ElvaVio.Reporting.DataAdapter;
    using ReportingStrings = ElvaVio.OfficeConnect.Reporting.Windows.Strings;

    /// <summary>
    /// This class implements the ICoordinatePivotClient interface. 
    /// It shows the CoordinatePivotWindow as a dialog and returns the user selection.
    /// </summary>
    public class CoordinatePivotClient : ICoordinatePivotClient
    {
        private readonly IWindowInfoProvider parentWindowInfoProvider;

        public CoordinatePivotClient(IWindowInfoProvider parentWindowInfoProvider)
        {
            this.parentWindowInfoProvider = Throw.IfNull(parentWindowInfoProvider, nameof(parentWindowInfoProvider));
        }

        public CoordinatePivotUserSelection ShowDialog(IEnumerable<ElementInfo> elements, IReportElementNavigation reportElementNavigation)
        {
            if (elements.IsNullOrEmpty())
            {
                throw new ArgumentException($"Value cant be null or empty", nameof(elements));
            }

            // Injected elements are filtered out lazily, so the empty check above covers only the
            // input, and the view model can still receive an empty sequence if every element is
            // injected.
            var validElements = elements.Where(i => !i.IsInjected);

            var expandLevelViewModel = new ExpandLevelViewModel(validElements, parentElement: null, reportElementNavigation, 0, false, 
                ReportingStrings.ViewByRowDropdownLabel, ReportingStrings.ViewByLevelDropdownLabel, false, _sortElementsAccordingToParent: true, 
                // these 2 parameters enable the "row" dimension dropdown
                enableQualifyingElementType: true, _enableEmptyLevels: true);

            var coordinatePivotViewModel = new CoordinatePivotViewModel(expandLevelViewModel);
            var window = new CoordinatePivotWindow(coordinatePivotViewModel);
            // ShowDialog returns a nullable bool, and both false and null are treated as a cancel.
            if (window.ShowDialog(parentWindowInfoProvider.WindowHandle) != true)
            {
                return null;
            }

            // SelectedElement is read without a null check, so it must be set once the dialog is
            // confirmed. With no level selected, the hierarchy type falls back to
            // HierarchyType.None and the level to 0.
            return new CoordinatePivotUserSelection(
                coordinatePivotViewModel.ExpandLevelViewModel.SelectedElement.Id,
                coordinatePivotViewModel.SelectedElementType,
                coordinatePivotViewModel.ExpandLevelViewModel.SelectedLevel?.HierarchyType ?? HierarchyType.None,
                coordinatePivotViewModel.ExpandLevelViewModel.SelectedLevel?.Level ?? 0);
        }
    }
}
