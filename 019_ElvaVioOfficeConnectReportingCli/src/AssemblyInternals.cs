using System.Runtime.CompilerServices;

// The tests read cell values through the internal range helper.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Tests")]
