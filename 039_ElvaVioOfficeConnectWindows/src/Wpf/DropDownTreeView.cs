namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using ElvaVio.OfficeConnect.ViewModels;

    /// <summary>
    /// Drop-down whose list is a tree of <see cref="TreeItem"/>s. The box shows the name of the
    /// <see cref="SelectedItem"/>; choosing a selectable item in the tree selects it and closes
    /// the tree.
    /// </summary>
    public class DropDownTreeView : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(DropDownTreeView));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(TreeItem), typeof(DropDownTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly Popup popup;

        public DropDownTreeView()
        {
            var toggle = new ToggleButton { HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(4, 2, 4, 2) };
            toggle.SetBinding(ContentProperty, new Binding(nameof(SelectedItem) + "." + nameof(TreeItem.Name)) { Source = this });

            var template = new HierarchicalDataTemplate(typeof(TreeItem)) { ItemsSource = new Binding(nameof(TreeItem.Children)) };
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(TreeItem.Name)));
            template.VisualTree = text;

            var itemStyle = new Style(typeof(TreeViewItem));
            itemStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(TreeItem.IsExpanded)) { Mode = BindingMode.TwoWay }));

            var tree = new TreeView { ItemTemplate = template, ItemContainerStyle = itemStyle, MaxHeight = 300 };
            tree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            tree.SelectedItemChanged += (sender, e) =>
            {
                if (e.NewValue is TreeItem item && item.IsSelectable && popup.IsOpen)
                {
                    SelectedItem = item;
                    popup.IsOpen = false;
                }
            };

            popup = new Popup { Child = new Border { Child = tree, BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Background = SystemColors.WindowBrush }, StaysOpen = false, PlacementTarget = toggle, Placement = PlacementMode.Bottom };
            popup.SetBinding(FrameworkElement.MinWidthProperty, new Binding(nameof(ActualWidth)) { Source = toggle });
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(ToggleButton.IsChecked)) { Source = toggle, Mode = BindingMode.TwoWay });

            var panel = new Grid();
            panel.Children.Add(toggle);
            panel.Children.Add(popup);
            Content = panel;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public TreeItem SelectedItem
        {
            get => (TreeItem)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }
    }
}
