using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    public class ManageConnectionsComboBox : ComboBox
    {
        /// <summary>
        /// Set only when Enter is pressed on a button item while the list is open.
        /// OnSelectionChanged and any other key reset it.
        /// </summary>
        private bool keyDownEnterPress;
        /// <summary>
        /// Holds the index from before the template was applied, so it can be restored once the
        /// popup has been measured.
        /// </summary>
        private int originalSelectedIndex;

        /// <summary>
        /// OnApply template event handler for this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Set it to show no selection
            originalSelectedIndex = SelectedIndex;
            // Showing no selection while measuring keeps the selected item's content from
            // affecting the measured width.
            SelectedIndex = -1;

            // We need to wait until it has loaded for the popup to be availbale
            Loaded += ManageConnectionsComboBoxLoaded;
        }

        private void ManageConnectionsComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ManageConnectionsComboBoxLoaded;

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // This assumes the template has a PART_Popup whose child is a FrameworkElement. A
            // custom template without it throws here.
            var popup = GetTemplateChild("PART_Popup") as Popup;
            var child = popup.Child as FrameworkElement;

            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Width is the popup content's natural width plus room for a vertical scrollbar and
            // the padding, for example 180 + 17 + 4 + 4 = 205.
            MinWidth = child.DesiredSize.Width + SystemParameters.VerticalScrollBarWidth
                       + Padding.Left + Padding.Right;

            // Restore selected index
            SelectedIndex = originalSelectedIndex;
        }

        /// <summary>
        /// Called when the selection of a combobox has changed.
        /// </summary>
        /// <param name="e">The args for the event.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // ClearValue is treated as selection change without any added items.
            if (e.AddedItems.Count == 0 && SelectedItem == null)
            {
                return;
            }

            // If there are items added to the collection
            if (e.AddedItems.Count > 0)
            {
                // Cast the item as a combobox item
                var selectedItem = e.AddedItems[0] as ComboBoxItem;

                // If this is not null
                if (selectedItem != null)
                {
                    // Get the content as a button - the item could be custom and 
                    // not contain the button. This effectively ignores all other
                    // items as it will always be the content of button 
                    // used for this control.
                    var button = selectedItem.Content as Button;
                    // A button item is never left selected: its command runs and the previous
                    // selection comes back.
                    if (button != null)
                    {
                        // If the user used the enter key or the drop down is open
                        if (keyDownEnterPress || IsDropDownOpen)
                        {
                            // Execute the command that was set on the button
                            button.Command?.Execute(null);
                        }

                        // Always clear the items and deselect anything selected
                        // The user can never select the button, only invoke it
                        e.AddedItems.Clear();
                        // Putting back the removed item raises a nested selection change. That
                        // change adds no button item, so it passes through without running a
                        // command.
                        SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                        e.Handled = true;
                    }
                }
            }

            keyDownEnterPress = false;
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Called when a key has been pressed. Here we just check the key type so 
        /// when an item is selected, we can determine how that item was selected.
        /// </summary>
        /// <param name="e">Args for the key event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Here we need to figure out if the enter key has been 
            // pressed while a button is selected. When this occurs, we 
            // want to invoke the command on the button.
            if (e.Key == Key.Return && IsDropDownOpen)
            {
                // Enter is only intercepted when the key event comes from a ComboBoxItem that
                // hosts a Button. Other items keep the normal Enter behavior.
                if (e.OriginalSource is ComboBoxItem comboBoxItem
                    && comboBoxItem.Content is Button)
                {
                    // We mark the event as handled so the selection doesn't occur
                    e.Handled = true;
                    // The flag has to be set before the base call so that a selection change it
                    // triggers sees Enter as the cause.
                    keyDownEnterPress = true;
                    base.OnKeyDown(e);
                    return;
                }
            }

            keyDownEnterPress = false;
            base.OnKeyDown(e);
        }
    }
}
