/*
 * Code-behind for a user control whose only work is loading its XAML layout when constructed.
 */
namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class InstancePropertyControl : UserControl
    {
        public InstancePropertyControl()
        {
            InitializeComponent();
        }
    }
}
