/*
 * Abstract base for add-in view models that keeps a public add-in reference and raises
 * PropertyChanged when subclasses call NotifyPropertyChanged.
 */
using System.ComponentModel;

namespace ElvaVio.Planning.ExcelAddIn
{
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public ThisAddIn m_addIn;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
