using System.Runtime.CompilerServices;

// The document upgrade tasks re-key the report groups through the internal group members.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.Upgrade")]

// The document actions build the report settings of a new document through AdapterObjectCreator.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions")]
