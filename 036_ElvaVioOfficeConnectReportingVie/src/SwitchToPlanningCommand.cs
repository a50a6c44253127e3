/*
 * Switches the shared session to the planning task pane, but only while planning is loaded.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Windows;
using Sheet = ElvaVio.OfficeConnect.DocumentModel.Sheet;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class SwitchToPlanningCommand : BaseCommand
	{
        protected override bool CanExecuteInternal(object parameter)
		{
			if (!SharedSessionData.Instance.IsPlanningLoaded)
			{
				return false;
			}

            // A non-Sheet parameter, including null, is accepted. A Sheet is accepted only if it
            // has no ReportSheetDefinition.
            return !(parameter is Sheet sheet) || sheet.GetDefinition<ReportSheetDefinition>() == null;
		}

		protected override void ExecuteInternal(object parameter)
		{
			SharedSessionData.Instance.ActiveTaskPane = TaskPaneType.Planning;
		}
	}
}
