/*
 * Holds a workbook's name and creation time, with a modification time that is null until set.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    public class WorkbookRuntimeInfo
    {
        public DateTime CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string Name { get; set; }
    }
}
