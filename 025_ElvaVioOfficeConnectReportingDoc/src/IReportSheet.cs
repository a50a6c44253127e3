/*
 * A sheet with a Guid key and a name, whose report parts can be cleared or added.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public interface IReportSheet
    {
        Guid Key { get; }
        string Name { get; }
        IEnumerable<IReportPart> ReportParts { get; }
        void ClearParts();
        void AddPart(IReportPart reportPart);
    }
}
