/*
 * Builds the coordinate writing services for whichever workbook is active when a create method is
 * called. Each call looks up the active workbook client, gets that workbook's data session from
 * ApplicationSession by its Identity, wraps the session in a ClientInstanceDataAccess, and pairs
 * it with the workbook's LocationManager. Nothing is cached, so services created after a workbook
 * switch are bound to the new workbook.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	public class SetValuesCoreServicesFactory : ISetValuesCoreServicesFactory
	{
		private readonly ApplicationSession applicationSession;
		private readonly ISpreadsheetApplicationClient applicationClient;

		public SetValuesCoreServicesFactory(ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient)
		{
			this.applicationSession = Throw.IfNull(applicationSession, nameof(applicationSession));
			this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
		}

		public IWritableCoordinatesService CreateWritableCoordinateService()
		{
			var workbook = GetActiveWorkbookClient();
			return new WritableCoordinatesService(GetInstanceDataAccess(workbook.Identity), workbook.LocationManager);
		}

		public IWriteCoordinatesService CreateWriteCoordinatesService()
		{
			var workbook = GetActiveWorkbookClient();
			return new WriteCoordinatesService(GetInstanceDataAccess(workbook.Identity), workbook.LocationManager);
		}

		private IWorkbookClient GetActiveWorkbookClient()
		{
			// With no active workbook, both create methods throw InvalidOperationException instead
			// of passing null on.
			return applicationClient.GetActiveWorkbookClient() ?? throw new InvalidOperationException("No active workbook found.");
		}

		private ClientInstanceDataAccess GetInstanceDataAccess(ElvaVio.Common.Identity workbookIdentity)
		{
			// A new ClientInstanceDataAccess is created on each call around the session for that
			// workbook identity.
			var dataSession = applicationSession.GetDataSession(workbookIdentity);
			return new ClientInstanceDataAccess(dataSession);
		}
	}
}
