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
            // The two radio buttons share one GroupName and are bound to ExpandAfter, so exactly
            // one direction is checked.
            this.InitializeComponent();            

            this.DataContextChanged += this.OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Columns are expanded to the left or right; rows above or below.
            if (e.NewValue is ExpandOptionsViewModel viewModel && !viewModel.IsRow)
            {
                this.expandBefore.Content = Strings.ExpandLeftRadioButtonText;
                this.expandAfter.Content = Strings.ExpandRightRadioButtonText;
                this.excludeNoData.Content = Strings.ExcludeNoDataColumnsCheckBoxText;
                this.includeRootInjected.Content = Strings.ApplyRootColumnInjectedCheckBoxText;
            }
        }
    }
#pragma warning restore 1591
}
