/*
 * Replace-all command for find/replace. It checks that the searched-for items, and the replacement
 * items when replacing, carry element identities. It then replaces every match in the chosen
 * scope, or removes them all in remove mode. ExecuteInternal unpacks the parameter, converts the
 * items to identities and calls the find/replace service inside a timing event. It then counts the
 * per-part results and shows a summary message through the dialog client. The results are also
 * passed to the base command's Action: an empty sequence when every match succeeded or nothing was
 * found, and the full results when some failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
   public class ReplaceAllCommand : RelayCommand
   {
      public ReplaceAllCommand(IFindReplaceService findReplaceService, IDialogClient dialogClient, Action<object> execute) : base(execute)
      {
         this.findReplaceService = findReplaceService ?? throw new ArgumentNullException(nameof(findReplaceService));
         this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
      }

      /// <summary>
      /// Requires a non-null parameter. In remove mode only the existing items need identities,
      /// since nothing replaces them.
      /// </summary>
      protected override bool CanExecuteInternal(object parameter)
      {
         if (null == parameter)
         {
            return false;
         }

         (_, var existingItems, var replacementItems, var removeMode) = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);

         if (!removeMode)   
         { 
            return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(existingItems)
                   && FindReplaceCommandUtilitites.DoAllHaveElementIdentity(replacementItems);
         }
      
         return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(existingItems);
      }

      protected override void ExecuteInternal(object parameter)
      {
         if (null == parameter)
         {
            return;
         }

         (var findReplaceScope, var existingItems, var replacementItems, var removeMode) = FindReplaceCommandUtilitites.CastReplaceParameter(parameter);
         var scope = FindReplaceCommandUtilitites.GetFindReplaceScope(findReplaceScope);
         var existingIdentities = FindReplaceCommandUtilitites.GetElementIdentities(existingItems);
         // In remove mode newIdentities stays null, which makes ReplaceOrRemove pick RemoveAll.
         var newIdentities = removeMode ? null : FindReplaceCommandUtilitites.GetElementIdentities(replacementItems);

         var replaceResults = ReplaceOrRemove(scope, existingIdentities, newIdentities);
         (var totalPossibleReplacements, var successfulReplacements) = GetTotalsFromResults(replaceResults);

         var messageToDisplay = GetReplacementMessage(totalPossibleReplacements, successfulReplacements, replaceResults);
         if (!string.IsNullOrEmpty(messageToDisplay))
         {
            this.dialogClient.ShowMessage(messageToDisplay);
         }
      }

      /// <summary>
      /// ReplaceAll is chosen only when there is at least one replacement identity; a null or empty
      /// list falls through to RemoveAll. The finally block completes the timing event even if the
      /// service throws.
      /// </summary>
      private IEnumerable<ReportPartReplaceResult> ReplaceOrRemove(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
      {
         TimingEventSource.Log.EventStarted(EventType.ReplaceAllService, string.Empty);
         try
         {
            if (null != newIdentities && newIdentities.Any())
            {
               return this.findReplaceService.ReplaceAll(scope, existingIdentities, newIdentities);
            }
   
            return this.findReplaceService.RemoveAll(scope, existingIdentities);
         }
         finally
         {
            TimingEventSource.Log.EventCompleted(EventType.ReplaceAllService, string.Empty);
         }
      }

      /// <summary>
      /// Every result counts as a possible replacement, and those equal to ReplaceResult.Success
      /// also count as successful. For example, three results with two successes give (3, 2). Null
      /// or empty input gives (0, 0).
      /// </summary>
      private static (int, int) GetTotalsFromResults(IEnumerable<ReportPartReplaceResult> replaceResults)
      {
         if (replaceResults.IsNullOrEmpty())
         {
            return (0, 0);
         }

         var totalPossibleReplacements = 0;
         var successfulReplacements = 0;
         foreach (var replaceResult in replaceResults)
         {
            totalPossibleReplacements++;
            if (ReplaceResult.Success == replaceResult.ReplaceResult)
            {
               successfulReplacements++;
            }
         }

         return (totalPossibleReplacements, successfulReplacements);
      }

      /// <summary>
      /// Returns null when some replacements failed, so ExecuteInternal shows no message and the
      /// full results go to Action. For (3, 3) it formats the multiple-occurrence text with 3, for
      /// (1, 1) it uses the single-occurrence text, and for (0, 0) it reports that the element was
      /// not found.
      /// </summary>
      private string GetReplacementMessage(int totalPossibleReplacements, int successfulReplacements, IEnumerable<ReportPartReplaceResult> replaceResults)
      {
         string messageToDisplay = null;

         if (totalPossibleReplacements > 0)
         {
            if (totalPossibleReplacements == successfulReplacements)
            {
               messageToDisplay = successfulReplacements == 1
                  ? Strings.ReplaceAllSuccessMessageSingleOccurrenceSingleElement
                  : string.Format(
                     System.Globalization.CultureInfo.CurrentCulture,
                     Strings.ReplaceAllSuccessMessageMultipleOccurrencesSingleElement,
                     successfulReplacements);
               this.Action(emptyReplaceResults);
            }
            else
            {
               this.Action(replaceResults);
            }
         }
         else
         {
            messageToDisplay = Strings.FindReplaceElementNotFound;
            this.Action(emptyReplaceResults);
         }

         return messageToDisplay;
      }

      private static readonly IEnumerable<ReportPartReplaceResult> emptyReplaceResults = Enumerable.Empty<ReportPartReplaceResult>();
      private readonly IFindReplaceService findReplaceService;
      private readonly IDialogClient dialogClient;
   }
}
