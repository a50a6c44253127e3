/*
 * Tests shared helpers: spreadsheet column names, the sequence extensions for cartesian products
 * and ordering by a given list, and the XML file settings writer and provider. The settings test
 * writes into a fresh folder under the temp path and deletes it at the end. It saves with two
 * writers one after the other on the same file, to show that the second save merges into what the
 * first left.
 */
using System;
using System.IO;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Common.Spreadsheet;
using Xunit;

namespace ElvaVio.Common.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Columns are numbered from 1; 27 rolls over to "AA" (26·1 + 1), the last Excel column
        /// 16384 gives "XFD", and 0 gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(52, "AZ")]
        [InlineData(703, "AAA")]
        [InlineData(16384, "XFD")]
        [InlineData(0, "")]
        public void GetColumnName_GivesTheLettersOfTheColumn(int column, string expected)
        {
            Assert.Equal(expected, SpreadsheetUtility.GetColumnName(column));
        }

        /// <summary>
        /// Every combination of one element from each axis, in order; an empty axis gives none.
        /// </summary>
        [Theory]
        [InlineData("ab|12", "a1,a2,b1,b2")]
        [InlineData("ab|12|x", "a1x,a2x,b1x,b2x")]
        [InlineData("ab||12", "")]
        public void CartesianProduct_CombinesOneItemOfEachSequence(string sequences, string expected)
        {
            // Each part between bars becomes one axis of characters, so "ab|12" is the axes {a,b}
            // and {1,2}, and "ab||12" has an empty middle axis.
            var axes = sequences.Split('|').Select(s => s.ToCharArray().AsEnumerable());

            // The first axis varies slowest, giving a1, a2, b1, b2 for "ab|12".
            var combinations = axes.CartesianProduct().Select(c => new string(c.ToArray()));

            Assert.Equal(expected, string.Join(",", combinations));
        }

        [Fact]
        public void SortBy_FollowsTheGivenOrderAndPutsTheOthersLastAsTheyWere()
        {
            var items = new[] { "x", "c", "a", "y", "b" };

            // a, b and c come first in the given order; x and y are not in it and follow in their
            // original relative order.
            Assert.Equal(new[] { "a", "b", "c", "x", "y" }, items.SortBy(new[] { "a", "b", "c" }));
        }

        /// <summary>
        /// Settings written by one client are read by the next start; a save merges its own
        /// changes into the file as it is then, and a null string deletes a setting.
        /// </summary>
        [Fact]
        public void XmlFileSettings_SavedValuesAreReadBackAndSavesMerge()
        {
            // A new GUID folder keeps runs apart; it is not created here, so Save has to create it
            // before the Delete below can succeed.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "shared.config");
            var id = Guid.NewGuid();
            var first = new XmlFileSettingsWriter(file, "settings");
            first.SetValue("AllowTenantSelection", true);
            first.SetValue("LastConnectionId", id);
            first.SetValue("LastLoginProviderId", "web");
            first.SetValue("Retries", 3);
            first.Save();
            var second = new XmlFileSettingsWriter(file, "settings");
            // A null string removes the key, so the provider later returns the default passed to
            // GetValue.
            second.SetValue("LastLoginProviderId", (string)null);
            second.SetValue("Retries", 4);
            second.Save();

            using (var provider = new XmlFileSettingsProvider(file, "settings"))
            {
                Assert.True(provider.GetValue("AllowTenantSelection", false));
                Assert.Equal(id, provider.GetValue("LastConnectionId", Guid.Empty));
                Assert.Null(provider.GetValue("LastLoginProviderId", (string)null));
                // The second writer changed only Retries and LastLoginProviderId; the values
                // written by the first writer survive its save.
                Assert.Equal(4, provider.GetValue("Retries", 0));
                // A key that was never written gives back the default argument, here 7.
                Assert.Equal(7, provider.GetValue("Missing", 7));
            }

            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
