using System.Windows;
using System.Windows.Controls;

namespace Briterel.Crossfire.WordDesigner

{
	//! A user control showing the Paragraph marks in the document and whether they are tagged or not for impact. 
	public partial class DetailTaggingParagraphControl : UserControl
	{
		public DetailTaggingParagraphControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The grid handlers cast DataContext, so it is set before InitializeGrid hooks them.
		/// </summary>
		public DetailTaggingParagraphControl(DetailTaggingParagraphsViewModel context) : this()
		{
			this.DataContext = context;
			this.InitializeGrid();
		}
	}
}
