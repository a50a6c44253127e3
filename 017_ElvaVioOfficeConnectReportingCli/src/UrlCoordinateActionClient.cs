/*
 * A coordinate action client that handles its result by passing the returned URI value to a
 * display client.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
   public class UrlCoordinateActionClient : CoordinateActionClient
   {
      private readonly IUriDisplayClient processStartClient;

      public UrlCoordinateActionClient(CoordinateAction coordinateAction, ICoordinateOperationFactory coordinateOperationFactory, IUriDisplayClient uriDisplayClient) : base(coordinateAction, coordinateOperationFactory)
      {
         this.processStartClient = Throw.IfNull(uriDisplayClient, nameof(uriDisplayClient));
      }

      protected override async Task HandleResult(CoordinateActionResult result)
      {
         // Narrows the general result to UriCoordinateActionResult so that its Value can be handed
         // to the display client.
         var urlResult = Throw.IfNotOfType<UriCoordinateActionResult>(result, nameof(result));

         await this.processStartClient.DisplayAsync(urlResult.Value)
                   .ConfigureAwait(false);
      }
   }
}
