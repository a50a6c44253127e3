/*
 * Shows a modal "expand to level" dialog and turns the user's choices into a result. The view
 * models are built from the caller's input and the product feature flags given at construction.
 * The window then blocks inside the cursor scope until it closes. A dialog that was not confirmed
 * gives a cancel result; otherwise the chosen element, level and expansion options are read back
 * from the view models.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Reporting.Windows;
    using ElvaVio.OfficeConnect.Reporting.Windows.Wpf.Windows;
    using ElvaVio.OfficeConnect.Windows.Wpf;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;

    public class ExpandToLevelClient : IExpandToLevelClient
    {
        /// <summary>
        /// These are set once in the constructor, and only the Dxa flag is read, to decide which
        /// expand options the view model offers.
        /// </summary>
        private readonly ProductFeatures supportedFeatures;

        public ExpandToLevelClient(ProductFeatures supportedFeatures)
        {
            this.supportedFeatures = supportedFeatures;
        }

        public ExpandToLevelDialogResult GetExpandOptions(
            ExpandToLevelClientInput input,
            IntPtr windowHandle,
            IReportElementNavigation elementNavigation)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // The view model is told to auto-select an API-friendly name, and its labels come from
            // the shared string resources.
            var expandLevelViewModel = new ExpandLevelViewModel(
                elements: input.Elements,
                elementNavigation: elementNavigation,
                currentElement: input.CurrentElement,
                currentLevel: input.CurrentLevel,
                excludeIntermediateGenerations: input.ExcludeIntermediateGenerations,
                elementLabel: Strings.ElementDropdownLabel,
                levelLabel: Strings.LevelDropdownLabel,
                autoSelectApiFriendlyName: true);

            var expandOptionsViewModel = new ExpandOptionsViewModel(
                input.IsRow,
                this.supportedFeatures.HasFlag(ProductFeatures.Dxa),
                input.HierarchyOptions,
                input.IsDescendant);

            var viewModel = new ExpandToLevelViewModel(
                dialogClient: new DialogClient(),
                expandLevelViewModel: expandLevelViewModel,
                expandOptionsViewModel: expandOptionsViewModel,
                locationOverrideInfo: input.LocationOverrideInfo);

            var window = new ExpandToLevelWindow
            {
                DataContext = viewModel
            };

            bool? dialogResult;
            // The cursor override is disposed as soon as ShowDialog returns, before the result is
            // checked.
            using (new WpfOverrideCursor())
            {
                window.HideIcon();

                dialogResult = window.ShowDialog(windowHandle, true);
            }
            
            // A null result is treated the same as false, so closing the window without confirming
            // also cancels.
            if (!dialogResult.GetValueOrDefault())
            {
                return new ExpandToLevelDialogResult(cancel: true);
            }

            // Most options come from the expand-options view model. The intermediate-generation
            // flag and depth come from the level view model, so both must hold selections by the
            // time the dialog is confirmed.
            var selectedElementOptions = new ExpandToLevelDialogOptions(
                expandAfter: viewModel.ExpandOptionsViewModel.ExpandAfter,
                excludeNoDataDescendants: viewModel.ExpandOptionsViewModel.ExcludeNoDataDescendants,
                includeRootInjectedOnDescendants: viewModel.ExpandOptionsViewModel.IncludeRootInjectedOnDescendants,
                excludeUncategorized: viewModel.ExpandOptionsViewModel.ExcludeUncategorized,
                excludeElimination: viewModel.ExpandOptionsViewModel.ExcludeElimination,
                excludeIntermediateGenerations: viewModel.ExpandLevelViewModel.ExcludeIntermediateGenerations,
                depth: viewModel.ExpandLevelViewModel.SelectedLevel.Level);

            // The selected element is reported only by its Id, together with the options built
            // above.
            var result = new ExpandToLevelDialogResult(
                element: viewModel.ExpandLevelViewModel.SelectedElement.Id,
                expandToLevelOptions: selectedElementOptions);

            return result;
        }
    }
}
