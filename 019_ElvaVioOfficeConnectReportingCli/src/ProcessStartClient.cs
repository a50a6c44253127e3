/*
 * Rejects a null URI and passes its string form to Process.Start, discarding the returned process.
 */
using ElvaVio.OfficeConnect.Clients.Interfaces;
using System;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class ProcessStartClient : IProcessStartClient
    {
        public void Start(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Process.Start(uri.ToString());
        }
    }
}
