/*
 * Declares one asynchronous operation that applies a label expression to the given locations
 * through a worksheet client, using the supplied label definitions, and returns a boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
   public interface IApplyReportLabelClient
   {
      Task<bool> ApplyAsync(string labelExpression, IEnumerable<ILocationInfo> locationInfos, IWorksheetClientAsync worksheetClient, IEnumerable<LabelDefinitionInfo> labelDefinitions);
   }
}
