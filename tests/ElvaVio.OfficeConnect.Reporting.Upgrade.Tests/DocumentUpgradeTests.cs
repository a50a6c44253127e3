/*
 * Builds an in-memory document like one saved at version 21, with one row hierarchy and one column
 * hierarchy. It runs the upgrade tasks exported by the upgrade assembly through DocumentUpgrader,
 * then checks the options each hierarchy ends up with and the instance recorded on the document.
 * OldDocument reports the old version and records whether the upgrader stamped it as upgraded.
 * NoElements plays the data source: element requests return nothing, and every other member
 * throws. As a result, the test fails if the upgrade asks the source for anything beyond elements.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Reporting.DataAdapter.AP;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade.Tests
{
    /// <summary>
    /// Opening a workbook saved by an older version: the add-in's DocumentUpgrader runs the tasks
    /// that this assembly exports (from the add-in folder by file name, as AddInInitialization does).
    /// </summary>
    public class DocumentUpgradeTests
    {
        [Fact]
        public void AnOldDocumentGetsItsHierarchiesDirectionDepthAndExcludeOptions()
        {
            // The session's instance; the last assertion expects the upgrade to copy its Id onto
            // the document definition.
            var instance = new DataInstance(new StringIdentity("North America"), "North America", 0);
            var document = new Document { Name = "Budget.xlsx" };
            // The final assertion reads the instance identity back from this
            // ReportDocumentDefinition.
            document.AddDefinition(new ReportDocumentDefinition());
            var sheet = document.AddSheet("Report");
            var definition = new ReportSheetDefinition();
            sheet.AddDefinition(definition);
            // Reuses the sheet's Id and name so the row and column locations point at this sheet.
            var sheetInfo = new SheetInfo(sheet.Id, 1, sheet.Name);
            // Rows 2 and 3 and columns 2 and 3 become locations. Each one gets a part with empty
            // criteria, so every location used in a hierarchy is also a report part.
            var rows = new[] { 2, 3 }.Select(r => LocationFactory.Create(new RowLocationInfo(r, sheetInfo, "Budget.xlsx"))).ToArray();
            var columns = new[] { 2, 3 }.Select(c => LocationFactory.Create(new ColumnLocationInfo(c, sheetInfo, "Budget.xlsx"))).ToArray();
            foreach (var location in rows.Concat(columns))
            {
                definition.AddPart(location, new ReportCriteria());
            }

            // Each hierarchy is created at the first row or column, with the other one as its
            // child, and both share the same parent identity.
            var parent = new[] { new StringEntityIdentity("Total") };
            definition.CreateHierarchy(rows[0], parent, new[] { rows[1] });
            definition.CreateHierarchy(columns[0], parent, new[] { columns[1] });
            // Reports CurrentVersion 21 with IsLatestVersion false, and the upgrader chooses which
            // exported tasks to run from these values.
            var upgradeDocument = new OldDocument(document, version: 21);

            // The DirectoryCatalog finds MEF exports only in the upgrade assembly file inside the
            // test's base folder. The same kind of empty provider is given to both the upgrader
            // and the session.
            var upgrader = new DocumentUpgrader(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "ElvaVio.OfficeConnect.Reporting.Upgrade.dll"), new NoElements());
            var result = upgrader.UpgradeDocument(new DataSession(instance, new NoElements()), upgradeDocument);

            // No messages plus a call to UpdateVersion together show that the upgrade finished
            // without reporting a problem.
            Assert.Empty(result.Messages);
            Assert.True(upgradeDocument.Upgraded);
            var rowOptions = definition.GetHierarchyOptions(rows[0]);
            var columnOptions = definition.GetHierarchyOptions(columns[0]);
            // Both hierarchies are expected to become a depth-1 tree that does not include the
            // root injected on descendants. They differ only in ExpandAfter, which is true for
            // rows and false for columns.
            Assert.Equal((HierarchyType.Tree, 1, true, false), (rowOptions.Type, rowOptions.Depth, rowOptions.ExpandAfter, rowOptions.IncludeRootInjectedOnDescendants));
            Assert.Equal((HierarchyType.Tree, 1, false, false), (columnOptions.Type, columnOptions.Depth, columnOptions.ExpandAfter, columnOptions.IncludeRootInjectedOnDescendants));
            // The upgrade is also expected to record the session's instance identity on the
            // document definition.
            Assert.Equal(instance.Id, document.GetDefinition<ReportDocumentDefinition>().InstanceInfo.InstanceIdentity);
        }

        /// <summary>
        /// Presents the document as an old one: never the latest, at revision 0, with a version
        /// chosen by the test.
        /// </summary>
        private sealed class OldDocument : IUpgradeDocument
        {
            public OldDocument(Document document, int version)
            {
                this.Document = document;
                this.CurrentVersion = version;
            }

            public Document Document { get; }

            public bool IsLatestVersion => false;

            public int CurrentVersion { get; }

            public int CurrentRevision => 0;

            public bool Upgraded { get; private set; }

            /// <summary>
            /// Sets the flag the test reads to learn that the upgrader stamped the document as
            /// upgraded.
            /// </summary>
            public void UpdateVersion() => this.Upgraded = true;
        }

        /// <summary>A data source that has no elements (the upgrade then keeps report groups as they are).</summary>
        private sealed class NoElements : IInstanceDataProvider
        {
            /// <summary>
            /// Event subscriptions are accepted and dropped, because this source never raises
            /// events.
            /// </summary>
            public event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated { add { } remove { } }

            public event EventHandler<DataInstanceEventArgs> GetElementsStarted { add { } remove { } }

            public event EventHandler<Controller.ElementResultCompletedEventArgs> ElementResultCompleted { add { } remove { } }

            public bool IsLoggedIn => true;

            /// <summary>
            /// Both overloads complete at once with a null result instead of a pending or faulted
            /// task.
            /// </summary>
            public Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken) => Task.FromResult<ReportElementResult>(null);

            public Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, bool checkIfElementsCurrent, CancellationToken cancellationToken) => Task.FromResult<ReportElementResult>(null);

            public ReportElementResult GetElements(DataInstance dataInstance) => null;

            /// <summary>
            /// Reports that no element request is ever in progress.
            /// </summary>
            public bool IsGettingElements(DataInstance dataInstance) => false;

            /// <summary>
            /// Each remaining member throws NotSupportedException, so the test fails if the upgrade
            /// reaches for calendars, values, instances, settings or credentials.
            /// </summary>
            public CalendarManager GetCalendarManager(DataInstance dataInstance) => throw new NotSupportedException();
            public void TrackTelemetry(TelemetryData telemetryData) => throw new NotSupportedException();
            public Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ReportValueRequest reportValueRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken) => throw new NotSupportedException();
            public Task<SetValuesResult> SetValuesAsync(DataInstance dataInstance, SetValuesRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
            public ReportCoordinateResult GetWritableCoordinates(DataInstance dataInstance, ReportRequest reportRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken) => throw new NotSupportedException();
            public Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(DataInstance dataInstance) => throw new NotSupportedException();
            public bool HasInstanceData(DataInstance dataInstance) => throw new NotSupportedException();
            public Task<bool> ValidateCredentialAsync() => throw new NotSupportedException();
            public string GetDataSourceName() => throw new NotSupportedException();
            public string GetAdapterTitle() => throw new NotSupportedException();
            public void InvalidateCredential() => throw new NotSupportedException();
            public Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance) => throw new NotSupportedException();
            public IReportSettings GetReportSettings() => throw new NotSupportedException();
            public void CleanUpInstance(DataInstance dataInstance) => throw new NotSupportedException();
            public DataInstanceResult GetInstances(bool forceUpdate) => throw new NotSupportedException();
            public DataInstance GetInstance(Identity instanceIdentity) => throw new NotSupportedException();
            public DataInstance GetInstance(Identity instanceIdentity, System.Collections.Generic.IEnumerable<InstancePropertyValueIdentity> instanceProperties) => throw new NotSupportedException();
            public DataInstanceResult GetInstances() => throw new NotSupportedException();
        }
    }
}
