/*
 * Lets the user change which elements of an existing report group are enabled, starting from a
 * manage-groups list item. ExecuteInternal refuses groups whose parts are not contiguous cells,
 * and groups whose first tier has no element the result provider can resolve. It then lets the
 * user pick elements. On acceptance it raises GroupEdited and works while busy and without screen
 * updates. It either removes the whole group, raising GroupRemoved, or rewrites the enabled and
 * disabled sets before refreshing the group.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using EnableDisableGroupElementsInput = ElvaVio.OfficeConnect.Reporting.Services.EnableDisableGroupElementsInput;
using IUpdateReportGroupsService = ElvaVio.OfficeConnect.Reporting.Services.IUpdateReportGroupsService;
using EditReportGroupResult = ElvaVio.OfficeConnect.Reporting.Services.EditReportGroupResult;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class EditGroupCommand : BaseCommand
	{
		private readonly IReportGroupElementSelectionClient elementSelectionClient;

		private readonly IManageReportGroupsService manageReportGroupsService;

		private readonly IUpdateReportGroupsService updateReportGroupsService;

		private readonly EnableDisableGroupElementsInput enableDisableInput;

		private readonly IReportElementResultProvider reportElementResultProvider;

		private readonly IDialogClient dialogClient;

		private readonly IReportHighlightViewModel reportHighlightViewModel;

		/// <summary>
		/// Both events start with an empty delegate, so they have a handler even before anyone
		/// subscribes.
		/// </summary>
		internal event EventHandler<ReportGroupEditedEventArgs> GroupRemoved = delegate
		{
		};

		internal event EventHandler<ReportGroupEditedEventArgs> GroupEdited = delegate
		{
		};

		public EditGroupCommand(EnableDisableGroupElementsInput enableDisableInput, IReportGroupElementSelectionClient elementSelectionClient, IManageReportGroupsService manageReportGroupsService, IUpdateReportGroupsService updateReportGroupsService, IReportElementResultProvider reportElementResultProvider, IDialogClient dialogClient, IReportHighlightViewModel reportHighlightViewModel)
		{
			this.enableDisableInput = enableDisableInput ?? throw new ArgumentNullException("enableDisableInput");
			this.elementSelectionClient = elementSelectionClient ?? throw new ArgumentNullException("elementSelectionClient");
			this.manageReportGroupsService = manageReportGroupsService ?? throw new ArgumentNullException("manageReportGroupsService");
			this.updateReportGroupsService = updateReportGroupsService ?? throw new ArgumentNullException("updateReportGroupsService");
			this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException("reportElementResultProvider");
			this.dialogClient = dialogClient ?? throw new ArgumentNullException("dialogClient");
			this.reportHighlightViewModel = reportHighlightViewModel ?? throw new ArgumentNullException("reportHighlightViewModel");
		}

		/// <summary>
		/// Enabled only for a ManageGroupsViewModelItem whose ReportGroupInfo exists and reports
		/// HasReportGroup; a null info yields false.
		/// </summary>
		protected override bool CanExecuteInternal(object parameter)
		{
			if (parameter is ManageGroupsViewModelItem manageGroupsViewModelItem)
			{
				return manageGroupsViewModelItem.ReportGroupInfo?.HasReportGroup ?? false;
			}
			return false;
		}

		protected override void ExecuteInternal(object parameter)
		{
			ManageGroupsViewModelItem manageGroupsViewModelItem = parameter as ManageGroupsViewModelItem;
			if (manageGroupsViewModelItem == null)
			{
				return;
			}
			// Editing needs the cell addresses of all group parts to form one contiguous block;
			// otherwise the user is told and nothing changes.
			if (!(from p in manageGroupsViewModelItem.ReportGroupInfo.Group.Parts
			select p.Location.GetCellAddress()).AreContiguous())
			{
				dialogClient.ShowMessage(Strings.GroupLocationsNotContiguousCantEdit);
				return;
			}
			// Only the first tier is edited; First throws if the group has no tiers.
			ReportGroupTier selectedTier = manageGroupsViewModelItem.ReportGroupInfo.Group.ReportGroupTiers.First();
			int allElementsCount = selectedTier.Elements.Count();
			// An element counts as unknown when the result provider returns no node for it.
			// Example: 5 elements with 2 unresolved gives 5 and 2. A tier with no elements gives 0
			// >= 0 and is refused below.
			int unknownElementsCount = selectedTier.Elements.Count((ReportElementIdentity identity) => reportElementResultProvider.GetNode(identity) == null);
			if (unknownElementsCount >= allElementsCount)
			{
				dialogClient.ShowMessage(Strings.GroupContainsOnlyUnknownsCantEdit);
				return;
			}
			ElementSelectionResult elementSelectionResult = elementSelectionClient.GetElementSelection(enableDisableInput.DataSession, manageGroupsViewModelItem.ReportGroupInfo.Group, manageGroupsViewModelItem.PrimaryEntityName);
			if (!elementSelectionResult.Accepted)
			{
				return;
			}
			// GroupEdited fires as soon as the selection is accepted, before any workbook change.
			GroupEdited?.Invoke(this, new ReportGroupEditedEventArgs(manageGroupsViewModelItem));
			enableDisableInput.SpreadsheetApplicationClient.ExecuteAsBusy(delegate
			{
				enableDisableInput.SpreadsheetApplicationClient.ExecuteWithoutScreenUpdates(delegate
				{
					// With nothing added or removed, the enable/disable step is skipped, but the
					// group is still updated and the item invalidated below.
					if (elementSelectionResult.AddedElements.Any() || elementSelectionResult.RemovedElements.Any())
					{
						// Set semantics drop duplicates. Example: enabled {A,B,C}, disabled {D},
						// removed {B}, added {D} gives enabled {A,C,D} and disabled {B}.
						IEnumerable<ReportElementIdentity> enableElements = selectedTier.EnabledElements.Except(elementSelectionResult.RemovedElements).Union(elementSelectionResult.AddedElements);
						IEnumerable<ReportElementIdentity> disabledElements = selectedTier.DisabledElements.Except(elementSelectionResult.AddedElements).Union(elementSelectionResult.RemovedElements);
						// The group is removed when nothing stays enabled or when disabled plus
						// unknown elements cover the tier. Example: 5 elements, 2 unknown, 3
						// disabled gives 5 >= 5. This return skips UpdateGroup and Invalidate.
						if (enableElements == null || !enableElements.Any() || disabledElements.Count() + unknownElementsCount >= allElementsCount)
						{
							manageReportGroupsService.RemoveGroups(enableDisableInput.Document, new ReportGroupInfo[1] { manageGroupsViewModelItem.ReportGroupInfo });
							GroupRemoved?.Invoke(this, new ReportGroupEditedEventArgs(manageGroupsViewModelItem));
							return;
						}
						// Without a worksheet client for the group's sheet, the element change is
						// skipped and only the update below runs.
						IWorksheetClient worksheetClient = enableDisableInput.WorkbookClient.GetWorksheetClient(manageGroupsViewModelItem.ReportGroupInfo.Sheet.Id);
						if (worksheetClient != null)
						{
							// If some sheets were not updated because of limits, the user is
							// warned, and processing still continues to the update.
							reportHighlightViewModel.ExecuteWithoutFormatting(enableDisableInput.WorkbookClient, worksheetClient, delegate
							{
								EditReportGroupResult editReportGroupResult = manageReportGroupsService.EnableDisableGroupElements(enableDisableInput, manageGroupsViewModelItem.ReportGroupInfo, enableElements, disabledElements);
								if (editReportGroupResult.SheetsNotUpdatedDueToLimitations)
								{
									dialogClient.ShowMessage(Strings.EditGroupsSheetLimitsExceededMessage);
								}
							});
						}
					}
					// Runs on both the changed and the unchanged path, refreshing the group before
					// the item is invalidated.
					updateReportGroupsService.UpdateGroup(enableDisableInput.WorkbookClient, manageGroupsViewModelItem.ReportGroupInfo);
					manageGroupsViewModelItem.Invalidate();
				});
			});
		}
	}
}
