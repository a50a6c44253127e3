namespace ElvaVio.OfficeConnect.Windows.Wpf.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Message box that shows the text of an <see cref="ApplicationMessage"/> with one button for
    /// each of its buttons, in their order. <see cref="Result"/> holds the id of the button that was
    /// pressed; closing the box without pressing a button gives the message's default cancel button id.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox(ApplicationMessage message)
        {
            Throw.IfNull(message, nameof(message));

            InitializeComponent();

            this.Title = CommonStrings.ProductName;
            this.Result = message.DefaultCancelMessageButtonId;
            MessageText.Text = message.Message;
            foreach (ApplicationMessageButton messageButton in message.Buttons)
            {
                var button = new Button
                {
                    Content = messageButton.Label,
                    Tag = messageButton.Id,
                    MinWidth = 75,
                    Margin = new Thickness(8, 0, 0, 0),
                    IsCancel = messageButton.Id == message.DefaultCancelMessageButtonId
                };
                button.Click += this.HandleButtonClick;
                ButtonPanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Gets the id of the pressed button, or the default cancel button id when the box was closed.
        /// </summary>
        public string Result { get; private set; }

        private void HandleButtonClick(object sender, RoutedEventArgs e)
        {
            this.Result = (string)((Button)sender).Tag;
            this.DialogResult = true;
        }
    }
}
