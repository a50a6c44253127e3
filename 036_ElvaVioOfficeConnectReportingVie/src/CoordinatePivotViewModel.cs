using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Viewmodel for the Coordinates.xaml pivot view model.
    /// </summary>
    public class CoordinatePivotViewModel : INotifyDataErrorInfo, INotifyPropertyChanged
    {
        private ReportElementType selectedElementType;

        private string error;

        /// <summary>
        /// Gets the read-only view model of the expand level dimension.
        /// </summary>
        public ExpandLevelViewModel ExpandLevelViewModel { get; }

        /// <summary>
        /// Gets an observable collection of the distinct element types that are in expand level dimension.
        /// </summary>
        public ObservableCollection<ReportElementType> ElementTypes { get; }


        /// <summary>
        /// Event raised to close the dialog.
        /// </summary>
        public event EventHandler<WindowClosingEventArgs> Close;

        /// <summary>
        /// Event that is raised when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Provides information that the error state for an entity property has changed.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets or sets the row or column dimension element type.
        /// </summary>
        public ReportElementType SelectedElementType
        {
            get => selectedElementType;
            set
            {
                selectedElementType = value;

                // Validation runs before the change notification so that bindings reading
                // HasErrors or GetErrors already see the error for the new value.
                ValidateSelectedRowColumn();

                OnPropertyChanged();
                // WPF re-evaluates CanExecute only when asked, so this refreshes the OK button's
                // enabled state.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets the command to accept the dialog and set a value of the pivots coordinates.
        /// </summary>
        public ICommand OkCommand { get; }

        /// <summary>
        /// Gets a value that returns true if an error exists.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(error);

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        /// <param name="propertyName">The property to retrieve validation errors for.</param>
        /// <returns>The validation errors for the property.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // Only SelectedElementType is validated, so other properties report no errors.
            if (!string.Equals(propertyName, nameof(SelectedElementType), StringComparison.Ordinal))
            {
                return null;
            }

            return new string[] { error };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoordinatePivotViewModel" /> class.
        /// </summary>
        /// <param name="expandLevelViewModel">The expandLevelViewModel command parameter.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when expandLevelViewModel argument is null.</exception>
        public CoordinatePivotViewModel(ExpandLevelViewModel expandLevelViewModel)
        {
            ExpandLevelViewModel = expandLevelViewModel ?? throw new ArgumentNullException(nameof(expandLevelViewModel));

            ExpandLevelViewModel.PropertyChanged += ExpandLevelViewModel_PropertyChanged;

            // Filled once from the elements present now, with duplicate types collapsed. Nothing
            // in this class refreshes it afterwards.
            ElementTypes = new ObservableCollection<ReportElementType>(expandLevelViewModel.Elements.Select(i => i.Id.ElementType).Distinct());

            // OK closes the dialog with a positive result, and CanOkExecute decides when it may
            // run.
            OkCommand = new RelayCommand(
                _ => Close?.Invoke(this, WindowClosingEventArgs.True),
                CanOkExecute);
        }

        private bool CanOkExecute(object obj)
        {
            // A level is required only when the selected element's node has children, and a leaf
            // element can be confirmed without one. Any validation error still blocks
            // confirmation.
            if (SelectedElementType != null &&
                ExpandLevelViewModel.SelectedElement != null &&
                (!ExpandLevelViewModel.SelectedElement.Node.HasChildren || ExpandLevelViewModel.SelectedLevel != null))
            {
                return string.IsNullOrEmpty(error);
            }

            return false;
        }

        private void ExpandLevelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(ExpandLevelViewModel.SelectedElement), StringComparison.Ordinal))
            {
                // A new element can create or clear the same-type conflict with
                // SelectedElementType, so the error is recomputed before OK is requeried.
                ValidateSelectedRowColumn();
                CommandManager.InvalidateRequerySuggested();
            }
            else if (string.Equals(e.PropertyName, nameof(ExpandLevelViewModel.SelectedLevel), StringComparison.Ordinal))
            {
                // The level never affects the error, only whether OK may run, so no revalidation
                // is needed here.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void ValidateSelectedRowColumn()
        {
            // With no element selected there is nothing to conflict with, so the error is cleared.
            bool error = ExpandLevelViewModel.SelectedElement != null &&
                         ExpandLevelViewModel.SelectedElement.Id.ElementType.Equals(selectedElementType);

            this.error = error ? Strings.ViewBySameRowColumnErrorLabel : null;
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(SelectedElementType)));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
