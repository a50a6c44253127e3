using System.Windows.Controls;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ReviewControl.xaml
    /// </summary>
    public partial class ReviewControl
    {
        /// <summary>
        /// Holds only the review tree; no code-behind logic beyond loading the XAML.
        /// </summary>
        public ReviewControl()
        {
            InitializeComponent();
        }
    }
}
