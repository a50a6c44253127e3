using System.Runtime.CompilerServices;

// The tests check the internal business rules that the apply and group operations run.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.Operations.Tests")]
