/*
 * Declares three parameterless commands, each showing one kind of report content detail.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface IReportContentHelper
    {
        void ShowLabelSuppressions();
        void ShowSelectionProperties();
        void ShowLabelDefinitions();
    }
}
