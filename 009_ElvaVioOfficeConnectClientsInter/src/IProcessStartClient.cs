/*
 * Declares one method for starting something from a given Uri.
 */
using System;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface IProcessStartClient
    {
        void Start(Uri uri);
    }
}
