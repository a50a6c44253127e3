/*
 * Single-step replace for find/replace. It replaces or removes the current occurrence of the
 * searched-for elements, then moves the workbook selection to the next match in the scope.
 * ExecuteInternal unpacks the parameter with the same helpers as the replace-all command and asks
 * the service to Replace or Remove. HandleReplaceResult then turns the outcome into either a new
 * selection or a message through the dialog client. Execution is timed with ReplaceCommand timing
 * events.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;
using Location = ElvaVio.OfficeConnect.Locations.Location;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
   public class ReplaceCommand : BaseCommand
   {
      public ReplaceCommand(IFindReplaceService findReplaceService, IWorkbookClient workbookClient, IDialogClient dialogClient)
      {
         this.findReplaceService = findReplaceService ?? throw new ArgumentNullException(nameof(findReplaceService));
         this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
         this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
      }

      protected override bool CanExecuteInternal(object parameter)
      {
         if (null == parameter)
         {
            return false;
         }

         (_, var existingItems, var replacementItems, var removeMode) = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);

         // Same rule as the replace-all command: remove mode needs identities only on the existing
         // items.
         if (!removeMode)
         {
            return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(existingItems)
                   && FindReplaceCommandUtilitites.DoAllHaveElementIdentity(replacementItems);
         }
      
         return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(existingItems);
      }

      protected override void ExecuteInternal(object parameter)
      {
         TimingEventSource.Log.EventStarted(EventType.ReplaceCommand, string.Empty);

         if (null == parameter)
         {
            return;
         }

         (var findReplaceScope, var existingItems, var replacementItems, var removeMode) = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);
         var scope = FindReplaceCommandUtilitites.GetFindReplaceScope(findReplaceScope);
         var existingIdentities = FindReplaceCommandUtilitites.GetElementIdentities(existingItems);
         // Replacement identities are computed even in remove mode, but only AttemptReplacement
         // uses them.
         var newIdentities = FindReplaceCommandUtilitites.GetElementIdentities(replacementItems);

         var replaceResult = removeMode
            ? this.AttemptRemoval(existingIdentities)
            : this.AttemptReplacement(existingIdentities, newIdentities);

         this.HandleReplaceResult(replaceResult, scope, existingIdentities);

         TimingEventSource.Log.EventCompleted(EventType.ReplaceCommand, string.Empty);
      }

      private ReplaceResult AttemptRemoval(IEnumerable<ReportElementIdentity> existingIdentities)
      {
         return this.findReplaceService.Remove(existingIdentities);
      }

      private ReplaceResult AttemptReplacement(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
      {
         return this.findReplaceService.Replace(existingIdentities, newIdentities);
      }

      /// <summary>
      /// Success and NotFound both try to select the next match of the existing identities. They
      /// differ only when no match remains: NotFound tells the user, while Success does nothing
      /// further.
      /// </summary>
      private void HandleReplaceResult(ReplaceResult result, FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities)
      {
         switch (result)
         {
            case ReplaceResult.Success:
            {
               var findResult = this.findReplaceService.FindNext(scope, existingIdentities);
               if (findResult != null)
               {
                  this.workbookClient.SelectLocation(findResult.LocationInfo);
                  return;
               }

               break;
            }
            case ReplaceResult.NotFound:
            {
               var findResult = this.findReplaceService.FindNext(scope, existingIdentities);
               if (findResult != null)
               {
                  this.workbookClient.SelectLocation(findResult.LocationInfo);
                  return;
               }

               this.dialogClient.ShowMessage(Strings.FindReplaceElementNotFound);
               return;
            }
            // This outcome is shown to the user as a message, and the selection is not moved.
            case ReplaceResult.ReplaceExistingTypeCollisionFailure:
               this.dialogClient.ShowMessage(Strings.ReplaceFailedMultipleElementsOfSameTypeNotAllowed);
               return;
            // Any ReplaceResult value not listed here throws. Noop, although it is placed after
            // default, is still matched and does nothing.
            default:
               throw new ArgumentException("An unexpected value was encountered.", nameof(result));
            case ReplaceResult.Noop:
               break;
         }
      }

      private readonly IFindReplaceService findReplaceService;
      private readonly IWorkbookClient workbookClient;
      private readonly IDialogClient dialogClient;
   }
}
