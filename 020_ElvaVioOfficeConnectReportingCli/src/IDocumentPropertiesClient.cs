/*
 * Shows the document properties dialog with the session, data access, settings, report definition
 * and earliest and latest calendar dates, returning a boolean.
 */
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDocumentPropertiesClient
    {
        bool ShowDialog(DataSession session, IDataAccessClient dataAccessClient, DocumentSettingsInfo documentSettingsInfo, ReportDocumentDefinition definition, DateTime earliestCalendarDate, DateTime latestCalendarDate);
    }
}
