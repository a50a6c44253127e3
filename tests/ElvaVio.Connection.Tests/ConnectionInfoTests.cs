/*
 * Tests the connection model: reading and writing the connections file with Xml.SerializeData and
 * DeserializeData, turning an old adapter type property into an adapter id, how a collection adds
 * and synchronises connections matched by id or name, how IsEquivalentTo compares two connections,
 * and the domain check of a web login provider. Create builds connections with a data source, a
 * tenant property and a fixed login provider id, so two created connections differ only where a
 * test changes them. RoundTrip serialises to a StringWriter and parses the text back, so each
 * value in the file must survive the collection's own writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using Xunit;

namespace ElvaVio.Connection.Tests
{
    public class ConnectionInfoTests
    {
        [Fact]
        public void ConnectionsFile_ReadAndWrittenBack_KeepsEachConnection()
        {
            // The file carries the collection's modified time and selection flag, then two
            // connections: the first names its data source, adapter id and login provider, the
            // second only a tenant property.
            string xml = "<connections lastModified=\"2026-01-02T03:04:05\" requireSelection=\"true\">"
                + "<connectionInfo id=\"0f8fad5b-d9cb-469f-a165-70867728950e\" name=\"Main\" loginProviderId=\"userLogin\">"
                + "<property key=\"DataSourceUri\" value=\"https://data.example.com/api\" />"
                + "<property key=\"DataAdapterId\" value=\"3\" />"
                + "</connectionInfo>"
                + "<connectionInfo id=\"1f8fad5b-d9cb-469f-a165-70867728950e\" name=\"Other\"><property key=\"Tenant\" value=\"t2\" /></connectionInfo>"
                + "</connections>";

            var connections = Xml.DeserializeData<ConnectionInfoCollection>(new StringReader(xml));
            // LastModified is checked on the first read, before the round trip.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), connections.LastModified);
            var reread = RoundTrip(connections);

            Assert.True(reread.RequireConnectionSelection);
            Assert.Equal(2, reread.Count);
            // Connections are looked up by their Guid id.
            var connection = reread[Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e")];
            Assert.Equal(new Uri("https://data.example.com/api"), connection.DataSourceUri);
            // The property text "3" is read back as the integer adapter id.
            Assert.Equal(3, connection.DataAdapterId);
            // The reread connection is compared with the one read from the original text, so the
            // round trip must keep name, provider and every property.
            Assert.True(connection.IsEquivalentTo(connections.First()));
            Assert.Equal("t2", reread.Last().GetPropertyValue("Tenant"));
        }

        [Fact]
        public void ConnectionsFileWithNamespaceDeclarations_GetsNoExtraConnection()
        {
            // The root declares the xsi and xsd namespaces as attributes; they must not be taken
            // for a connection.
            string xml = "<connections xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" lastModified=\"2026-01-02T03:04:05\">"
                + "<connectionInfo id=\"0f8fad5b-d9cb-469f-a165-70867728950e\" name=\"Main\"><property key=\"Tenant\" value=\"t1\" /></connectionInfo>"
                + "</connections>";

            var connections = Xml.DeserializeData<ConnectionInfoCollection>(new StringReader(xml));

            Assert.Equal("Main", Assert.Single(connections).Name);
            // Reading a file must leave HasBeenModified false.
            Assert.False(connections.HasBeenModified);
        }

        /// <summary>
        /// Connections of an older version name their adapter by "Type"; a connection built from
        /// such properties gets the adapter id instead.
        /// </summary>
        [Theory]
        [InlineData("fins", 3)]
        [InlineData("FINANCIALS", 3)]
        [InlineData("reports", 2)]
        public void OldAdapterType_BecomesTheAdapterId(string type, int expectedAdapterId)
        {
            // Only the old "Type" property names the adapter; the constructor must turn it into a
            // DataAdapterId property and drop Type, keeping the data source as it was.
            var connection = new ConnectionInfo("Main", new ConnectionPropertyCollection(new[]
            {
                new ConnectionProperty("DataSourceUri", "https://data.example.com/api"),
                new ConnectionProperty("Type", type),
            }));

            Assert.Equal(expectedAdapterId, connection.DataAdapterId);
            Assert.Equal(expectedAdapterId.ToString(), connection.GetPropertyValue("DataAdapterId"));
            Assert.False(connection.HasProperty("Type"));
            Assert.Equal(new Uri("https://data.example.com/api"), connection.DataSourceUri);
        }

        [Fact]
        public void Add_ReplacesTheConnectionOfTheSameIdOrNameAndKeepsItsId()
        {
            // The third add differs from "Main" only in case and is kept as a separate connection,
            // so the count is 2 and the entry under the first id is still sameName.
            var connections = new ConnectionInfoCollection();
            var first = Create("Main", "https://a.example.com/");
            connections.Add(first);

            var sameName = Create("Main", "https://b.example.com/");
            connections.Add(sameName);
            connections.Add(Create("main", "https://c.example.com/"));

            Assert.Equal(2, connections.Count);
            // Adding a connection with a name already present writes the replaced connection's id
            // into the new one.
            Assert.Equal(first.Id, sameName.Id);
            Assert.Same(sameName, connections[first.Id]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Synchronize_TakesTheSeededPropertiesOfConnectionsMatchedByNameAndAddsTheNewOnes(bool removeNonMatches)
        {
            var main = Create("Main", "https://old.example.com/");
            var local = new ConnectionInfoCollection { main, Create("Own", "https://own.example.com/") };
            var seeded = new ConnectionInfoCollection { Create("MAIN", "https://new.example.com/"), Create("Added", "https://added.example.com/") };
            seeded.RequireConnectionSelection = true;

            // Here "MAIN" in the seeded set matches the local "Main" despite the different case.
            local.Synchronize(seeded, removeNonMatches);

            // The matched connection stays the same object under its id but takes the seeded name
            // and data source.
            Assert.Same(main, local[main.Id]);
            Assert.Equal("MAIN", main.Name);
            Assert.Equal("https://new.example.com/", main.GetPropertyValue("DataSourceUri"));
            Assert.Contains(local, c => c.Name == "Added");
            // Own has no match in the seeded set; it stays only when removeNonMatches is false,
            // while Added is added either way.
            Assert.Equal(!removeNonMatches, local.Any(c => c.Name == "Own"));
            Assert.True(local.RequireConnectionSelection);
        }

        [Theory]
        [InlineData("same", true)]
        [InlineData("name", false)]
        [InlineData("provider", false)]
        [InlineData("value", false)]
        [InlineData("extra", false)]
        public void IsEquivalentTo_ComparesNameProviderAndEveryProperty(string change, bool expected)
        {
            // other is built so that exactly one aspect differs per case: the name, the login
            // provider, the data source value or an extra property; "same" changes nothing and
            // must be equivalent.
            var connection = Create("Main", "https://a.example.com/");
            var other = new ConnectionInfo(
                change == "name" ? "Other" : "Main",
                new ConnectionPropertyCollection(new[]
                {
                    new ConnectionProperty("DataSourceUri", change == "value" ? "https://b.example.com/" : "https://a.example.com/"),
                    new ConnectionProperty("Tenant", "t1"),
                    change == "extra" ? new ConnectionProperty("Extra", "x") : null,
                }));
            other.LoginProviderId = change == "provider" ? "web" : "userLogin";

            Assert.Equal(expected, connection.IsEquivalentTo(other));
        }

        [Theory]
        [InlineData("https://example.com/login", true)]
        [InlineData("https://LOGIN.Example.com/", true)]
        [InlineData("https://badexample.com/", false)]
        [InlineData("https://example.com.evil.net/", false)]
        public void IsExpectedDomain_AcceptsTheDomainAndItsSubdomainsOnly(string uri, bool expected)
        {
            // The provider expects one domain: the domain itself and its subdomains pass in any
            // case, while a name that only ends in the same letters, or the domain followed by
            // further labels, is rejected.
            Assert.Equal(expected, new ExampleWebLoginProvider().IsExpectedDomain(new Uri(uri)));
        }

        /// <summary>
        /// Builds the baseline connection with a data source, tenant "t1" and the userLogin
        /// provider, which the equivalence and collection tests vary.
        /// </summary>
        private static ConnectionInfo Create(string name, string uri)
        {
            var connection = new ConnectionInfo(name, new ConnectionPropertyCollection(new[]
            {
                new ConnectionProperty("DataSourceUri", uri),
                new ConnectionProperty("Tenant", "t1"),
            }));
            connection.LoginProviderId = "userLogin";
            return connection;
        }

        /// <summary>
        /// Writes the collection to a string and reads it back with the same Xml helpers, returning
        /// a new collection.
        /// </summary>
        private static ConnectionInfoCollection RoundTrip(ConnectionInfoCollection connections)
        {
            var writer = new StringWriter();
            Xml.SerializeData(writer, connections);
            return Xml.DeserializeData<ConnectionInfoCollection>(new StringReader(writer.ToString()));
        }

        /// <summary>
        /// Only ExpectedDomains matters to the domain test; the display and size members return
        /// null, zero or the default mode.
        /// </summary>
        private sealed class ExampleWebLoginProvider : WebLoginProvider
        {
            public override string Id => "example";

            public override LoginDisplay LoginDisplay => null;

            public override int SuggestedBrowserHeight => 0;

            public override int SuggestedBrowserWidth => 0;

            public override int MinimumWindowHeight => 0;

            public override int MinimumWindowWidth => 0;

            public override WebLoginMode WebLoginMode => default;

            protected override IEnumerable<string> ExpectedDomains => new[] { "example.com" };
        }
    }
}
