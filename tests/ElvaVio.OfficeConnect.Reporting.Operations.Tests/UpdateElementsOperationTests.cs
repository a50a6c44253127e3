/*
 * Tracks which features UpdateElementsOperation switches off through UpdateAvailability and the
 * updating state it sets, then makes the element download fail with a TimeoutException. The
 * exception must reach the caller, three features must have been off while the download ran, and
 * afterwards none may stay off and the state must no longer be updating.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Operations.Tests
{
    /// <summary>
    /// Update Elements switches itself and the refresh features off while the elements download.
    /// </summary>
    public class UpdateElementsOperationTests
    {
        [Fact]
        public async Task AFailedDownloadTurnsUpdateAndRefreshBackOn()
        {
            var disabled = new HashSet<string>();
            var availability = Stand<IFeatureAvailabilityClient>.Of((name, args) =>
            {
                if (name == nameof(IFeatureAvailabilityClient.UpdateAvailability))
                {
                    // The first argument's names leave the disabled set and the second's join it;
                    // a name in both ends up disabled, since the union runs last.
                    disabled.ExceptWith((IEnumerable<string>)args[0]);
                    disabled.UnionWith((IEnumerable<string>)args[1]);
                }

                return null;
            });
            bool updating = false;
            var status = Stand<IUpdateElementsStatusProvider>.Of((name, args) =>
            {
                if (name == nameof(IUpdateElementsStatusProvider.SetElementUpdatingState))
                {
                    updating = (bool)args[0];
                }

                // IsUpdating reports the last state the operation set, false until then.
                return name == "get_IsUpdating" ? (object)updating : null;
            });
            var offDuringDownload = new List<string>();
            var dataAccess = Stand<IDataAccessClient>.Of((name, args) =>
            {
                // Any call on the data access client takes a snapshot of the features off at that
                // moment, before the download fails.
                offDuringDownload.AddRange(disabled);
                return Task.FromException<IReportElementAccess>(new TimeoutException("no network"));
            });
            var operation = new UpdateElementsOperation(dataAccess, status, availability);

            await Assert.ThrowsAsync<TimeoutException>(operation.UpdateElementsAsync);

            // Three names were off during the download; if the set had been cleared before the
            // download began, this count would be zero.
            Assert.Equal(3, offDuringDownload.Count);
            Assert.Empty(disabled);
            Assert.False(updating);
        }
    }
}
