using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// A labelled tree of items (versions, levels, accounts ...) with one selected item. Picking an
	/// item in the pane runs the command with that item; selecting an item from code (to show the
	/// sheet's current state) does not.
	/// </summary>
	public class EmbeddedSearchTreeViewModel : INotifyPropertyChanged
	{
		private readonly ObservableCollection<TreeItem> items = new ObservableCollection<TreeItem>();
		private TreeItem selectedItem;
		private bool isVisible = true;

		public EmbeddedSearchTreeViewModel(string label, ICommand selectCommand)
		{
			Label = label;
			SelectCommand = selectCommand ?? throw new ArgumentNullException(nameof(selectCommand));
			Items = new ReadOnlyObservableCollection<TreeItem>(items);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Label { get; }

		public ICommand SelectCommand { get; }

		public ReadOnlyObservableCollection<TreeItem> Items { get; }

		/// <summary>
		/// The item picked in the pane. Setting it runs the command when the command accepts the
		/// item; a refused item does not become the selection.
		/// </summary>
		public TreeItem SelectedItem
		{
			get
			{
				return selectedItem;
			}

			set
			{
				if (value == null || !value.IsSelectable || !SelectCommand.CanExecute(value))
				{
					OnPropertyChanged();
					return;
				}

				SelectItem(value);
				SelectCommand.Execute(value);
			}
		}

		public bool IsVisible
		{
			get
			{
				return isVisible;
			}

			set
			{
				if (isVisible != value)
				{
					isVisible = value;
					OnPropertyChanged();
				}
			}
		}

		public void AddRootItem(TreeItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			items.Add(item);
		}

		/// <summary>
		/// Makes the item the selection without running the command; null clears the selection.
		/// </summary>
		public void SelectItem(TreeItem item)
		{
			if (selectedItem != null && !ReferenceEquals(selectedItem, item))
			{
				selectedItem.IsSelected = false;
			}

			selectedItem = item;
			if (item != null)
			{
				item.IsSelected = true;
			}

			OnPropertyChanged(nameof(SelectedItem));
		}

		public void ClearAllSelections()
		{
			foreach (var item in Flatten(items).Where(i => i.IsSelected))
			{
				item.IsSelected = false;
			}

			SelectItem(null);
		}

		/// <summary>
		/// Selects the first item, depth first, with the given name; the selection is kept when no
		/// item matches.
		/// </summary>
		public void FindAndSelectTreeItem(string name)
		{
			FindAndSelectTreeItem(new ActionSearchCommand(item => string.Equals(item.Name, name, StringComparison.Ordinal)));
		}

		/// <summary>
		/// Selects the first item, depth first, that the search command matches; the selection is
		/// kept when no item matches.
		/// </summary>
		public void FindAndSelectTreeItem(ISearchCommand searchCommand)
		{
			if (searchCommand == null)
			{
				throw new ArgumentNullException(nameof(searchCommand));
			}

			var found = Flatten(items).FirstOrDefault(searchCommand.Match);
			if (found != null)
			{
				SelectItem(found);
			}
		}

		public void Clear()
		{
			SelectItem(null);
			items.Clear();
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private static IEnumerable<TreeItem> Flatten(IEnumerable<TreeItem> treeItems)
		{
			foreach (var item in treeItems)
			{
				yield return item;
				foreach (var child in Flatten(item.Children))
				{
					yield return child;
				}
			}
		}

		/// <summary>
		/// Matches the items a predicate accepts.
		/// </summary>
		private sealed class ActionSearchCommand : ISearchCommand
		{
			private readonly Func<TreeItem, bool> match;

			public ActionSearchCommand(Func<TreeItem, bool> match)
			{
				this.match = match;
			}

			public bool Match(TreeItem item) => match(item);
		}
	}
}
