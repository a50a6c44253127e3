namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Drop-down list of colors, each shown as a swatch with its name.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(nameof(Items), typeof(ICollection<ColorPickerItem>), typeof(ColorPicker));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(ColorPickerItem), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).OnSelectedItemChanged((ColorPickerItem)e.OldValue, (ColorPickerItem)e.NewValue)));

        public ColorPicker()
        {
            var swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(WidthProperty, 16d);
            swatch.SetValue(HeightProperty, 16d);
            swatch.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            swatch.SetValue(MarginProperty, new Thickness(0, 0, 6, 0));
            swatch.SetBinding(Border.BackgroundProperty, new Binding(nameof(ColorPickerItem.Color)) { Converter = new DrawingColorToBrushConverter() });
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(ColorPickerItem.Name)));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(swatch);
            panel.AppendChild(name);

            var comboBox = new ComboBox { ItemTemplate = new DataTemplate { VisualTree = panel } };
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(Items)) { Source = this });
            comboBox.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            Content = comboBox;
        }

        public ICollection<ColorPickerItem> Items
        {
            get => (ICollection<ColorPickerItem>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public ColorPickerItem SelectedItem
        {
            get => (ColorPickerItem)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        private void OnSelectedItemChanged(ColorPickerItem oldItem, ColorPickerItem newItem)
        {
            if (oldItem != null)
            {
                oldItem.Selected = false;
            }

            if (newItem != null)
            {
                newItem.Selected = true;
            }
        }

        private sealed class DrawingColorToBrushConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is System.Drawing.Color color
                    ? new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B))
                    : Brushes.Transparent;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
