using System.Runtime.CompilerServices;

// The hosted report result service fills the document and sheet results through their internal members.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.Services.Hosted")]

// The report group and apply operations validate their input with the internal business rules.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.Operations")]

// The tests check the internal scope update and the group apply rules.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.Services.Tests")]
