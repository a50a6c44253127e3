/*
 * Tests ProcessConnectionConfig, which reads a connections config file and writes its values as
 * temporary rows of the Registry table. The first two tests use shipped table files, covering a
 * good config and one whose file is missing. The third writes its own config and table file into a
 * temporary folder. It varies the required value names to show that a connection lacking a
 * required value gets no rows even when it holds an optional one. Registry columns follow the
 * header written there: key, root, key path, name, value and component.
 */
using Microsoft.Deployment.WindowsInstaller;
using System.IO;
using System.Linq;
using Xunit;

namespace ElvaVio.Install.Common.CustomActions.Tests
{
    public class ConnectionActionsTests
    {
        [Fact]
        public void ProcessConnectionConfig_AddsRegistryRowsForEachConnectionWithEnoughValues()
        {
            Session session = TableSession.Open("connections.tables");

            Assert.Equal(ActionResult.Success, ConnectionActions.ProcessConnectionConfig(session));

            Table registry = session.Database.Tables.Single(table => table.Name == "Registry");
            // Turns each row into "key path|name=value" from columns 2, 3 and 4 so the whole
            // result can be compared as one array.
            string[] values = registry.TemporaryRows.Select(row => $"{row[2]}|{row[3]}={row[4]}").ToArray();
            // Each connection gets its own subkey under the connections key, named after the
            // connection.
            string production = Path.Combine(@"Software\ElvaVio\Connections", "production");
            string second = Path.Combine(@"Software\ElvaVio\Connections", "connection2");
            // Array equality is ordered, so rows must come connection by connection and value by
            // value; only production carries Timeout.
            Assert.Equal(
                new[]
                {
                    production + "|Url=https://planning.example.com",
                    production + "|Database=Finance",
                    production + "|Timeout=30",
                    second + "|Url=https://test.example.com",
                    second + "|Database=FinanceTest",
                },
                values);
            // -1 is the Windows Installer root that follows whether the installation is per-user
            // or per-machine.
            Assert.All(registry.TemporaryRows, row => Assert.Equal(-1, row[1]));
            Assert.All(registry.TemporaryRows, row => Assert.Equal("ConnectionsComponent", row[5]));
            // Five rows with five distinct primary keys, so no row overwrites another.
            Assert.Equal(5, registry.TemporaryRows.Select(row => row[0]).Distinct().Count());
        }

        [Fact]
        public void ProcessConnectionConfig_FailsOnARowWhoseConfigFileIsMissing()
        {
            Session session = TableSession.Open("connections-bad.tables");

            Assert.Equal(ActionResult.Failure, ConnectionActions.ProcessConnectionConfig(session));
            // Only the fixed start of the message and the file name at its end are matched, so the
            // full path in between may vary.
            Assert.Contains(session.LogMessages, message => message.StartsWith("The specified config file path is not valid.") && message.EndsWith("missing.config"));
        }

        /// <summary>
        /// "complete" has Server and Database, and "noDatabase" has Server and Timeout. With
        /// "Server=Url,Database" Server is stored under the name Url, and noDatabase lacks
        /// Database, so only complete gets rows. The trailing comma adds an empty name that changes
        /// nothing. With no required names, only the optional Timeout is written, and only
        /// noDatabase has one.
        /// </summary>
        [Theory]
        [InlineData("Server=Url,Database", "Url|complete,Database|complete")]
        [InlineData("Server=Url,Database,", "Url|complete,Database|complete")]
        [InlineData("", "Timeout|noDatabase")]
        public void ProcessConnectionConfig_LeavesOutAConnectionMissingARequiredValueThoughItHasAnOptionalOne(string requiredValueNames, string expected)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "connections.config"),
                "<connections><connection name=\"complete\"><Server>https://a.example.test</Server><Database>A</Database></connection>" +
                "<connection name=\"noDatabase\"><Server>https://b.example.test</Server><Timeout>30</Timeout></connection></connections>");
            string tables = Path.Combine(folder, "own.tables");
            // One ProcessConnectionConfig row with pipe-separated columns whose fourth column is
            // the case's required names and fifth is "Timeout"; the blank line ends that section
            // before the empty Registry table.
            File.WriteAllText(tables,
                "[ProcessConnectionConfig]\nConfigPath | RegistryKeyPath | ComponentName | RequiredValueNames | OptionalValueNames\n" +
                "[SourceDir]connections.config | Key | Component | " + requiredValueNames + " | Timeout\n\n" +
                "[Registry]\nRegistry | Root | Key | Name | Value | Component_\n");
            Session session = new Session(new Database(tables));
            // The trailing separator lets "[SourceDir]connections.config" resolve to the file in
            // this folder.
            session["SourceDir"] = folder + Path.DirectorySeparatorChar;

            Assert.Equal(ActionResult.Success, ConnectionActions.ProcessConnectionConfig(session));

            Table registry = session.Database.Tables.Single(table => table.Name == "Registry");
            // Pairs each row's value name with the last segment of its key path, which is the
            // connection name.
            Assert.Equal(expected, string.Join(",", registry.TemporaryRows.Select(row => row[3] + "|" + Path.GetFileName((string)row[2]))));
        }
    }
}
