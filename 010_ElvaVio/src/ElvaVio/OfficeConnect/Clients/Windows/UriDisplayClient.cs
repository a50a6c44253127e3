/*
 * Opens a URI by handing its text to Process.Start, then returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Clients.Windows
{
    public class UriDisplayClient : IUriDisplayClient
    {
        public Task DisplayAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            Process.Start(uri.ToString());
            // Callers awaiting this task do not wait for the launched program.
            return Task.CompletedTask;
        }
    }
}
