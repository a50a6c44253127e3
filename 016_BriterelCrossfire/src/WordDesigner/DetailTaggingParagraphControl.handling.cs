/*
 * Handles drag and drop onto the paragraph grid. On drag enter, the view model turns the dragged
 * data into metadata; if it returns any, a copy drop is allowed and the row under the pointer is
 * selected. Leaving clears the selection, and a drop applies a link item only while a row is
 * selected. Rows get one-based headers as they load, and ParagraphGridItemModel wraps a paragraph
 * number item's value and context for binding, raising change notices. InitializeGrid must run for
 * any of this to happen.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Jalvono.MAX.Client.DocumentInterface.Data;
using DataGrid = System.Windows.Controls.DataGrid;
using System.Windows;
using System.Windows.Media;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using System.Windows.Controls.Primitives;


namespace Briterel.Crossfire.WordDesigner

{
	//! A user control showing the Paragraph marks in the document and whether they are tagged or not for impact. 
	public partial class DetailTaggingParagraphControl
	{	
		#region Dragging stuff
		/// <summary>
		/// Metadata from the latest drag enter, read again on drop; null means the drag was not
		/// accepted.
		/// </summary>
		private object dragDropData;

		private void InitializeGrid()
		{
			paragraphGrid.DragEnter += DragEnterCommand;
			paragraphGrid.Drop += DropCommand;
			paragraphGrid.DragLeave += DragLeaveCommand;
			paragraphGrid.LoadingRow += LoadingRowCommand;
		}
		
		private void DragEnterCommand(object sender, System.Windows.DragEventArgs dataEventArgument)
		{
			//start with the assumption that we cannot drop
			dataEventArgument.Effects = DragDropEffects.None; 

			dragDropData = ((DetailTaggingParagraphsViewModel) this.DataContext).GetDragDropMetaData(dataEventArgument.Data);
			
			if (dragDropData != null)
			{
				dataEventArgument.Effects = DragDropEffects.Copy;

				DependencyObject dataTarget = (DependencyObject) dataEventArgument.OriginalSource;

				// Climbs the visual tree from the element under the pointer, which is usually
				// content inside a cell, until a DataGridRow is found or the root is passed.
				while (dataTarget != null && !(dataTarget is DataGridRow))
				{
					dataTarget = VisualTreeHelper.GetParent (dataTarget);
				}

				if (dataTarget is DataGridRow dropRow)
					paragraphGrid.SelectedIndex = dropRow.GetIndex();
			}

		}

		private void DragLeaveCommand(object sender, System.Windows.DragEventArgs dataEventArgument)
		{
			dataEventArgument.Effects = DragDropEffects.None;
			// Clearing the selection to -1 makes a following drop skip applying the link item.
			paragraphGrid.SelectedIndex = -1;
		}

		private void DropCommand(object sender, System.Windows.DragEventArgs dataEventArgument)
		{
			if (dragDropData != null)
			{
				//needed to ignore the normal mouse up that occurs			
				ControlsInteractionManager<Jalvono.MAX.Crossfire.DesignerControls.WordControlsInteractionManager, Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes.TabbedPaneHostControl>.TheMgr.MyDragDrop.StopDragDrop();
				
				if (dragDropData is LinkItemInfo linkItem)
				{
					// SelectedIndex is set only by drag enter finding a row, so a drop outside any
					// row does nothing.
					if (paragraphGrid.SelectedIndex > -1)
					{
						((DetailTaggingParagraphsViewModel) this.DataContext).ApplyLinkTreeItem(linkItem.CrossfireLinkTreeItem, linkItem.Id);
					}
				}
			}
			paragraphGrid.Focus();
		}
		
		private void LoadingRowCommand(object sender, DataGridRowEventArgs e)
		{
			if (e.Row != null)
			{
				// GetIndex is zero-based, so the first row gets header 1 and the name "Row1".
				int index = e.Row.GetIndex() + 1;
				e.Row.Header = index;
				e.Row.Name = "Row" + index;

			}
		}
		
		#endregion
	}
	
	/// <summary>
	/// This is the model that binds the datagrid to the data on this page.
	/// </summary>
	public class ParagraphGridItemModel : INotifyPropertyChanged
	{
		private string value;
		private string valueContext;

		public ParagraphGridItemModel(ParagraphNumberItemBase numericItem)
		{
			// A null item leaves both Value and ValueContext null.
			this.Value = numericItem?.Value;
			this.ValueContext = numericItem?.ValueContext;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}


		public string Value
		{
			get => value;
			set
			{
				this.value = value;
				this.OnPropertyChanged();
			}
		}

		public string ValueContext
		{ 
			get => valueContext; 
			set
			{
				this.valueContext = value;
				this.OnPropertyChanged();
			}
		}

		public void UpdateValue(ParagraphNumberItemBase paragraphItem)
		{
			this.Value = paragraphItem?.Value;
			this.ValueContext = paragraphItem?.ValueContext;
		}
	}
}
