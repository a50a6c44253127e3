namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.ViewModels;

    using System.Windows.Controls;

#pragma warning disable 1591

    /// <summary>
    /// Represents a control that enables user to elect the hierarchy which needs to be 
    /// expanded and set the levels to expand to.
    /// </summary>
    public partial class ExpandLevelControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExpandLevelControl"/> class.
        /// </summary>
        public ExpandLevelControl()
        {
            // The element dropdown, the level dropdown and the ancestors checkbox come from the
            // XAML. Their texts are read once from Strings when the control loads.
            this.InitializeComponent();            
        }
    }
#pragma warning restore 1591
}
