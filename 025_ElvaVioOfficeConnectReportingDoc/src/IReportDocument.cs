using ElvaVio.OfficeConnect.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represent the top level interface for Excel Reporting model.
    /// </summary>
    public interface IReportDocument : IVersionedDocument
    {
        string ContainerName { get; }
        IEnumerable<IReportSheet> Sheets { get; }
    }
}
