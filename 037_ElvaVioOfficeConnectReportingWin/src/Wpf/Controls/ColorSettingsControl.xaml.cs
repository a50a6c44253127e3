/*
 * Code-behind for a WPF user control whose constructor only loads its markup-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ColorSettingsControl.xaml
    /// </summary>
    public partial class ColorSettingsControl : UserControl
    {
        public ColorSettingsControl()
        {
            InitializeComponent();
        }
    }
}
