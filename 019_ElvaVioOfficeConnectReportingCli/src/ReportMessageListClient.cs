/*
 * Shows report messages in a task pane per workbook, keyed by the workbook identity in the task
 * pane container. Adding, displaying and clearing messages are run through the main thread
 * dispatcher; Close and CleanUp call the container directly. GetViewModel creates a pane the first
 * time a workbook receives messages, and hooks its settings event. Filter toggles made in the pane
 * are then written back into the shared MessageSettings. DisplayExistingMessages copies those
 * settings into the view model and shows or hides the pane.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
  /// <summary>
  /// The report message list client class.
  /// </summary>
  /// <seealso cref="ReportMessageClient" />
  public sealed class ReportMessageListClient : ReportMessageClient
  {
    private readonly IDispatcher mainThreadDispatcher;
    private readonly ITaskPaneContainerClient<IMessageListViewModel> taskPaneContainerClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportMessageListClient"/> class.
    /// </summary>
    /// <param name="mainThreadDispatcher">The main thread dispatcher.</param>
    /// <param name="taskPaneContainerClient">The task pane container client.</param>
    /// <param name="messagesSettings">The messages settings.</param>
    public ReportMessageListClient(IDispatcher mainThreadDispatcher, ITaskPaneContainerClient<IMessageListViewModel> taskPaneContainerClient, MessagesSettings messagesSettings)
        : base(messagesSettings)
    {
      this.mainThreadDispatcher = Throw.IfNull(mainThreadDispatcher, nameof(mainThreadDispatcher));
      this.taskPaneContainerClient = Throw.IfNull(taskPaneContainerClient, nameof(taskPaneContainerClient));
    }

    /// <summary>
    /// Add messages
    /// </summary>
    /// <param name="workbookIdentity">The workbook identity.</param>
    /// <param name="reportMessages">The report messages.</param>
    /// <returns>The task.</returns>
    protected override async Task AddMessagesCore(Identity workbookIdentity, IEnumerable<ReportMessage> reportMessages)
    {
      // Awaited so the caller resumes only after the messages are in the view model; GetViewModel
      // may create the pane here.
      await this.mainThreadDispatcher.InvokeAsync(() =>
      {
        var messageListViewModel = this.GetViewModel(workbookIdentity);
        messageListViewModel.AddMessages(reportMessages);
      });
    }

    /// <summary>
    /// Displays any existing messages
    /// </summary>
    /// <param name="workbookIdentity">The workbook identity.</param>
    /// <returns>The task.</returns>
    public override async Task DisplayExistingMessages(Identity workbookIdentity)
    {
      // Never creates a pane, so a workbook that has had no messages added is left alone.
      if (this.taskPaneContainerClient.Exists(workbookIdentity))
      {
        await this.mainThreadDispatcher.InvokeAsync(() =>
        {
          var viewModel = this.GetViewModel(workbookIdentity);
          // The three flags are set first, then HasVisibleMessage is read, so the show or hide
          // choice sees the updated view model.
          viewModel.ShowErrors = MessageSettings.ShowErrors;
          viewModel.ShowWarnings = MessageSettings.ShowWarnings;
          viewModel.ShowInformation = MessageSettings.ShowInformation;

          if (viewModel.HasVisibleMessage)
          {
            taskPaneContainerClient.Show(workbookIdentity);
          }
          else
          {
            taskPaneContainerClient.Hide(workbookIdentity);
          }
        });
      }
    }

    /// <summary>
    /// Closes the specified workbook identity.
    /// </summary>
    /// <param name="workbookIdentity">The workbook identity.</param>
    public override void Close(Identity workbookIdentity)
    {
      // Removes the pane for this workbook only; unlike the message methods this call is not
      // dispatched.
      Throw.IfNull(workbookIdentity, nameof(workbookIdentity));
      this.taskPaneContainerClient.RemoveTaskPane(workbookIdentity);
    }

    /// <summary>
    /// Dispose any resources here
    /// </summary>
    public override void CleanUp()
    {
      this.taskPaneContainerClient.RemoveAll();
    }

    /// <summary>
    /// Clears the messages.
    /// </summary>
    /// <param name="workbookIdentity">The workbook identity.</param>
    public override void ClearMessages(Identity workbookIdentity)
    {
      if (this.taskPaneContainerClient.Exists(workbookIdentity))
      {
        // Uses a synchronous Invoke and reads the view model directly from the container, so
        // clearing never creates a pane.
        this.mainThreadDispatcher.Invoke(() =>
        {
          var viewModel = this.taskPaneContainerClient.GetViewModel(workbookIdentity);
          viewModel.ClearMessages();
        });
      }
    }

    /// <summary>
    /// Callers run this inside the dispatcher. The SettingsChanged handler is attached only when
    /// the pane is created, so each pane gets one subscription.
    /// </summary>
    private IMessageListViewModel GetViewModel(Identity workbookIdentity)
    {
      if (!this.taskPaneContainerClient.Exists(workbookIdentity))
      {
        var viewModel = this.taskPaneContainerClient.AddTaskPane(workbookIdentity);
        viewModel.SettingsChanged += (sender, e) => ViewModelSettingsChanged(e);
        return viewModel;
      }

      return this.taskPaneContainerClient.GetViewModel(workbookIdentity);
    }

    private void ViewModelSettingsChanged(MessageListSettingsChangedEventArgs e)
    {
      // Writes the toggled filter into the matching MessageSettings flag; any other message type
      // leaves the settings unchanged.
      switch (e.ResultMessageType)
      {
        case ElvaVio.Common.ResultMessageType.Error:
          MessageSettings.ShowErrors = e.IsEnabled;
          break;
        case ElvaVio.Common.ResultMessageType.Warning:
          MessageSettings.ShowWarnings = e.IsEnabled;
          break;
        case ElvaVio.Common.ResultMessageType.Information:
          MessageSettings.ShowInformation = e.IsEnabled;
          break;
      }
    }
  }
}
