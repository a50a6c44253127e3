namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Threading.Tasks;
	using ElvaVio.Common;
	using ElvaVio.Connection;
	using ElvaVio.OfficeConnect.DocumentModel;
	using ElvaVio.OfficeConnect.Locations;
	using ElvaVio.OfficeConnect.Reporting.Common;
	using ElvaVio.OfficeConnect.Reporting.DocumentModel;
	using ElvaVio.OfficeConnect.Reporting.Services.Common;
	using ElvaVio.Reporting.DataAdapter;

	/// <summary>
	/// Refreshes the reports of a document through the data adapter services, for the data
	/// instance the document is bound to.
	/// </summary>
	public class ReportRefreshService
	{
		private readonly IInstanceDataAdapterService instanceService;
		private readonly IGetValuesDataAdapterService getValuesService;
		private readonly IReportElementAccess elementAccess;
		private readonly ICalendarElementAccessAsync calendarElementAccess;
		private readonly ICalendarInfoProviderAsync calendarInfoProvider;

		public ReportRefreshService(
			IDataAdapterAccessor adapterAccessor,
			IDataAdapterActionExecuter actionExecuter,
			IReportElementAccess elementAccess,
			ICalendarElementAccessAsync calendarElementAccess,
			ICalendarInfoProviderAsync calendarInfoProvider)
		{
			this.instanceService = new InstanceDataAdapterService(adapterAccessor, actionExecuter);
			this.getValuesService = new GetValuesDataAdapterService(adapterAccessor, actionExecuter);
			this.elementAccess = Throw.IfNull(elementAccess, nameof(elementAccess));
			this.calendarElementAccess = Throw.IfNull(calendarElementAccess, nameof(calendarElementAccess));
			this.calendarInfoProvider = Throw.IfNull(calendarInfoProvider, nameof(calendarInfoProvider));
		}

		/// <summary>
		/// Runs the reports of the scope and returns the results of the document and of each sheet
		/// as they complete. Nothing is returned when the document's instance is no longer offered
		/// by its data adapter. A structure updater, if given, creates the rows and columns of the
		/// dynamic hierarchies in the scope.
		/// </summary>
		public async IAsyncEnumerable<IReportResult> RefreshDocument(
			Document document,
			ReportScope scope,
			ILocationManagerAsync locationManager,
			LocationCacheCollection locationCache,
			WorkbookRuntimeInfo workbookInfo,
			ConnectionInfo connectionInfo,
			ICredential credential,
			IReportStructureUpdater structureUpdater,
			IProgress<ProgressStatus> progress,
			[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			Throw.IfNull(document, nameof(document));
			Throw.IfNull(scope, nameof(scope));
			Throw.IfNull(workbookInfo, nameof(workbookInfo));

			var instanceInfo = document.GetDefinition<ReportDocumentDefinition>().InstanceInfo;
			var instances = await this.instanceService.GetInstancesAsync(instanceInfo.DataAdapterId, connectionInfo, credential).ConfigureAwait(false);
			var instance = instances?.GetInstance(instanceInfo.InstanceIdentity);
			if (instance == null)
			{
				yield break;
			}

			// The document's own instance property values apply to this refresh only.
			instance = instance.ShallowClone();
			instance.SetPropertyValues(instanceInfo.PropertyValues);

			var dataAccess = new RefreshInstanceDataAccess(instance, connectionInfo, credential, this.instanceService, this.getValuesService, this.elementAccess, this.calendarElementAccess, this.calendarInfoProvider);
			var labelRefreshService = new LabelRefreshService(dataAccess, document, workbookInfo, new LabelDefinitionResolverFactory(), DateTimeFormatInfo.CurrentInfo);
			var resultService = new ReportResultService(workbookInfo.Name, dataAccess, document, locationManager, labelRefreshService, Guid.NewGuid(), null);

			await foreach (var result in resultService.GetReportResults(scope, progress, locationCache, structureUpdater, cancellationToken).ConfigureAwait(false))
			{
				yield return result;
			}
		}
	}
}
