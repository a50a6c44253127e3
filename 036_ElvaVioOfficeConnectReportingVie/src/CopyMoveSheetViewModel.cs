using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The copy or move sheet dialog: the workbook the selected reports go to (none for a new
    /// workbook), the sheet they go before (none for the end), and whether they are copied.
    /// </summary>
    public class CopyMoveSheetViewModel : INotifyPropertyChanged
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IApplicationDataStorage applicationDataStorage;
        private string selectedBook;
        private string beforeSheet;
        private bool createCopy;

        public CopyMoveSheetViewModel(ISpreadsheetApplicationClient applicationClient, IApplicationDataStorage applicationDataStorage)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.applicationDataStorage = applicationDataStorage ?? throw new ArgumentNullException(nameof(applicationDataStorage));
            this.Books = applicationClient.GetAllOpenContainerClients().Select(w => w.FullName).ToList();
            this.SelectedBook = applicationClient.GetActiveWorkbookClient()?.FullName;
            this.OkCommand = new RelayCommand(_ => this.Ok());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<WindowClosingEventArgs> Close;

        /// <summary>Gets the open workbooks.</summary>
        public IEnumerable<string> Books { get; }

        /// <summary>Gets or sets the workbook the reports go to; null or empty for a new workbook.</summary>
        public string SelectedBook
        {
            get => this.selectedBook;
            set
            {
                this.selectedBook = value;
                this.BeforeSheet = null;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.Sheets));
            }
        }

        /// <summary>Gets the sheets of the chosen workbook.</summary>
        public IEnumerable<string> Sheets =>
            string.IsNullOrEmpty(this.SelectedBook)
                ? Enumerable.Empty<string>()
                : this.applicationClient.GetContainerClient(this.SelectedBook)?.AllVisibleSheetNames ?? Enumerable.Empty<string>();

        /// <summary>Gets or sets the sheet the reports go before; null or empty for the end of the workbook.</summary>
        public string BeforeSheet
        {
            get => this.beforeSheet;
            set
            {
                this.beforeSheet = value;
                this.OnPropertyChanged();
            }
        }

        public bool CreateCopy
        {
            get => this.createCopy;
            set
            {
                this.createCopy = value;
                this.OnPropertyChanged();
            }
        }

        public ICommand OkCommand { get; }

        /// <summary>
        /// The report document of the active workbook is stored first, so that the sheets copied
        /// or moved carry their current definitions.
        /// </summary>
        private void Ok()
        {
            IWorkbookClient workbookClient = this.applicationClient.GetActiveWorkbookClient();
            if (workbookClient != null && !this.applicationDataStorage.IsWorkbookMissingDocument(workbookClient))
            {
                this.applicationDataStorage.StoreDocument(workbookClient, false);
            }

            this.Close?.Invoke(this, WindowClosingEventArgs.True);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
