/*
 * Loads the mock adapter's default instance and element trees, applies the first scenario to row 3
 * of Sheet1, then gives the sheet criteria in which the first account is switched off.
 * RepeatingReportService then makes one copy of the sheet for each of the first two accounts. Each
 * copy must hold exactly its own account among elements of that type, and enabled, even the copy
 * for the account that the original sheet had switched off. The data session answers
 * GetElementsAsync with the elements loaded here; the refresh runner handles no call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Operations.Tests
{
    /// <summary>
    /// Repeating Reports makes a copy of the report sheet for each chosen element, filtered on that
    /// element (on the Excel stand-in, with the mock adapter's elements).
    /// </summary>
    public class RepeatingReportServiceTests
    {
        [Fact]
        public async Task EachCopyIsFilteredOnItsOwnElementOnlyWhenTheSheetHasOneOfItsTypeSwitchedOff()
        {
            // The loader is set before the apply below, which creates the document and its report
            // definitions.
            DocumentDefinitionAccessor.SetLoader(new DocumentDefinitionProvider());
            var (instance, elements) = LoadMockData();
            var application = new Excel.ApplicationClass();
            application.Workbooks.Add();
            // The same settings object goes to the application client and to the apply action.
            var settings = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
            var applicationClient = new ApplicationClient(application, null, null, settings, null, null);
            var book = applicationClient.GetActiveWorkbookClient();
            var documentManager = new DocumentManager();

            // A report: the Actual scenario on row 3, with the first account switched off in the
            // sheet's criteria.
            var sheetInfo = new SheetInfo(Guid.Empty, 1, "Sheet1");
            var scenario = elements.ElementTrees.Single(t => t.Value.Name == "Scenarios").Children.First();
            // TotalLocationCount is 1 to match the single row location added below.
            var input = new ApplyActionInput { Instance = instance, ReportDate = new DateTime(2015, 6, 30), TotalLocationCount = 1 };
            input.EntityIdentityInfoList.Add(new EntityIdentityInfo { Identity = (ReportElementIdentity)scenario.Value.Id, Name = scenario.Value.Name, IsSelectable = true });
            input.Locations.Add(new RowLocationInfo(3, sheetInfo, "Book1"));
            // ReplacePromptResponse.None is used because row 3 holds no report part yet.
            var apply = new ApplyMultipleLocationAction((IWorkbookClientAsync)book, documentManager, input, new ReportInstanceInfo(instance), ReplacePromptResponse.None, settings);
            Assert.Equal(ActionEndState.Success, (await apply.ExecuteAsync()).EndState);
            ((Excel.Worksheet)application.ActiveWorkbook.Worksheets["Sheet1"]).Activate();
            // Sheet1 is activated just above so that the active worksheet client is the report
            // sheet and not another sheet left active by the apply.
            var worksheet = book.GetActiveWorksheetClient();
            var document = documentManager.GetDocument(book.GetDocumentId());
            var definition = document.GetSheet(worksheet.GetSheetId()).GetDefinition<ReportSheetDefinition>();
            // The first two children of the Accounts tree; their order is the order the copies are
            // expected in.
            var accounts = elements.ElementTrees.Single(t => t.Value.Name == "Accounts").Children.Take(2).Select(n => (ReportElementIdentity)n.Value.Id).ToList();
            definition.Criteria = new ReportCriteria(instance, accounts[0]);
            // Switching accounts[0] off gives the sheet an account entry that is disabled, so the
            // first copy can only pass if Create enables its own account again.
            definition.Criteria.GetElementSet(instance).EnableElementIdentity(accounts[0], false);

            // Only GetElementsAsync is answered, with the elements loaded above; other calls
            // return null.
            var dataSession = new DataSession(instance, Stand<IInstanceDataProvider>.Of((name, args) => name == nameof(IInstanceElementsProvider.GetElementsAsync) ? Task.FromResult(elements) : null));
            new RepeatingReportService(dataSession, applicationClient, documentManager, Stand<IRefreshRunner>.Of())
                .Create(book, worksheet, new RepeatingReportSelectionResult(new RepeatingReportNameFormat(false, " "), accounts, false), document);

            // Every sheet other than Sheet1 is a copy; two accounts should give exactly two.
            var copies = document.Sheets.Where(s => s.Name != "Sheet1").ToList();
            Assert.Equal(2, copies.Count);
            for (int i = 0; i < 2; i++)
            {
                var elementSet = copies[i].GetDefinition<ReportSheetDefinition>().Criteria.GetElementSet(instance);
                // Among all identities of the account type, enabled or disabled, copy i keeps only
                // accounts[i], so the other account is neither enabled nor carried as disabled.
                Assert.Equal(new[] { accounts[i] }, elementSet.ElementIdentities(ReportElementFilterOptions.EnabledOrDisabled).Where(e => e.ElementType.Equals(accounts[i].ElementType)));
                Assert.True(elementSet.IsElementEnabled(accounts[i]));
            }
        }

        /// <summary>
        /// Reaches the mock adapter as adapter 0 at a localhost address, validates a credential
        /// before asking for instances, and waits on each call in turn to return the default
        /// instance and its element trees.
        /// </summary>
        private static (DataInstance, ReportElementResult) LoadMockData()
        {
            // The loader reads the DataAdapters folder of the working folder (the add-in's folder).
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            DataAdapterDefinitionProvider.InitializeInstance(new CompositionDataAdapterLoader());
            // The settings provider factory handles no call.
            var accessor = new DataAdapterAccessor(Stand<IDataAdapterSettingsProviderFactory>.Of(), new CompositionDataAdapterLoader());
            var adapter = accessor.GetAdapter(0, new ConnectionInfo(new Uri("http://localhost/mock"), 0), false);
            adapter.ValidateCredentialAsync(new UserCredential("mock.user", "secret")).GetAwaiter().GetResult();
            var instance = adapter.GetDataInstancesAsync().GetAwaiter().GetResult().GetDefaultInstance();
            return (instance, adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None).GetAwaiter().GetResult());
        }
    }
}
