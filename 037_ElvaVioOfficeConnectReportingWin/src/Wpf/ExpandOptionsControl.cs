namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.ViewModels;
    using System.Windows.Controls;

#pragma warning disable 1591

    /// <summary>
    /// Represents a control that enables user to choose whether to expand before 
    /// or after the selection.
    /// </summary>
    public partial class ExpandOptionsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExpandOptionsControl"/> class.
        /// </summary>
        public ExpandOptionsControl()
        {
            // The two radio buttons share one GroupName, so exactly one direction stays checked
            // after the user picks one. Neither is checked at start.
            this.InitializeComponent();            
        }
    }
#pragma warning restore 1591
}
