/*
 * Declares the operations a location-definition view can run on report content: building the
 * definition tree, then deleting, viewing, finding or switching calendars on items picked from it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface ILocationDefinitionFacade
    {
        ObservableCollection<TreeItem> GetReportDefinitionTree();
        void Delete(ICollection<ReportContentTreeItem> items);
        void View(ReportContentTreeItem item);
        void Find(ICollection<ReportContentTreeItem> items, bool replace);
        void SwitchCalendar(ICollection<ReportContentTreeItem> items, bool toRelative);
    }
}
