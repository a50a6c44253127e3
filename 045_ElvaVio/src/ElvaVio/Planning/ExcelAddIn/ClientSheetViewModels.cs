/*
 * Three commands connect a selection in a tree to the planning sheet controller. Each command
 * reads the Value of the TreeItem passed as its parameter. CanExecute allows the command only when
 * that value has the expected type and the controller reports that the current sheet may be
 * overwritten. Execute then passes the value to the matching controller call: SetVersion,
 * SetAccount or SetLevelAndRefresh. The commands keep no state beyond the injected controller, and
 * Execute throws ArgumentNullException for a null parameter.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using ElvaVio.OfficeConnect.ViewModels;
    using ElvaVio.Planning.Client;
    using Version = ElvaVio.Planning.Client.Version;

    internal class SetVersionCommand: ICommand
    {
        public event EventHandler CanExecuteChanged;
        IPlanningSheetController sheetController;

        public SetVersionCommand(IPlanningSheetController sheetController)
        {
            this.sheetController = sheetController;
        }

        public bool CanExecute(Object parameter)
        {
            // If the parameter is not a TreeItem, or its Value is not a Version, this yields null
            // and CanExecute returns false without calling the controller.
            Version version = (parameter as TreeItem)?.Value as Version;
            // The && chain short-circuits, so the controller checks CanSelectVersion first and
            // CanOverwriteCurrentSheet second, and only for a non-null version.
            return (version != null) && sheetController.CanSelectVersion(version) && sheetController.CanOverwriteCurrentSheet();
        }

        public void Execute(Object parameter)
        {
            if (parameter == null) { throw new ArgumentNullException("parameter"); }
            sheetController.SetVersion(((parameter as TreeItem)?.Value as Version));
        }
    }

    internal class SetAccountCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        IPlanningSheetController sheetController;

        public SetAccountCommand(IPlanningSheetController sheetController)
        {
            this.sheetController = sheetController;
        }

        public bool CanExecute(Object parameter)
        {
            return ((parameter as TreeItem)?.Value is Account) && sheetController.CanOverwriteCurrentSheet();
        }

        public void Execute(Object parameter)
        {
            if (parameter == null) { throw new ArgumentNullException("parameter"); }
            sheetController.SetAccount((parameter as TreeItem)?.Value as Account);
        }
    }

    public sealed class SetLevelCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        IPlanningSheetController sheetController;

        public SetLevelCommand(IPlanningSheetController sheetController)
        {
            this.sheetController = sheetController;
        }

        public bool CanExecute(Object parameter)
        {
            return ((parameter as TreeItem)?.Value is Level) && sheetController.CanOverwriteCurrentSheet();
        }

        public void Execute(Object parameter)
        {
            if (parameter == null) { throw new ArgumentNullException("parameter"); }
            sheetController.SetLevelAndRefresh((parameter as TreeItem)?.Value as Level);
        }
    }
}
