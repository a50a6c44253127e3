/*
 * Mirrors element update status into the UI while registered with the event-listener base class.
 * Each status change is passed on to the elements status client. When updating has finished, sheet
 * filters are reloaded.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	public class ElementEventsListenerClient : EventListenerClient
	{
		private readonly IUpdateElementsStatusProvider elementsStatusProvider;
		private readonly IElementsStatusClient elementsStatusClient;
		private readonly IWorkbookStatusClient workbookStatusClient;

		public ElementEventsListenerClient(IUpdateElementsStatusProvider elementsStatusProvider, IElementsStatusClient elementsStatusClient, IWorkbookStatusClient workbookStatusClient)
		{
			this.elementsStatusProvider = Throw.IfNull(elementsStatusProvider, nameof(elementsStatusProvider));
			this.elementsStatusClient = Throw.IfNull(elementsStatusClient, nameof(elementsStatusClient));
			this.workbookStatusClient = Throw.IfNull(workbookStatusClient, nameof(workbookStatusClient));
		}

		protected override void RegisterEventsCore()
		{
			this.elementsStatusProvider.UpdateElementStatusChanged += this.OnElementsStatusChanged;
		}

		protected override void UnregisterEventsCore()
		{
			this.elementsStatusProvider.UpdateElementStatusChanged -= this.OnElementsStatusChanged;
		}

		private void OnElementsStatusChanged(object sender, UpdateElementStatusChangedEventArgs e)
		{
			// Forwarded before the check below, so both the start and the end of an update reach
			// the status client.
			this.elementsStatusClient.SetElementsStatus(e.IsUpdating);

			if (e.IsUpdating)
			{
				return;
			}

			// The reload task is handed to TaskExtensions.ThrowIfFaulted instead of being awaited,
			// so this synchronous event handler returns without waiting for the reload.
			TaskExtensions.ThrowIfFaulted(this.workbookStatusClient.ReloadSheetFilters());
		}
	}
}
