/*
 * Contract that asynchronously displays a given Uri and returns a Task.
 */
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IUriDisplayClient
{
    Task DisplayAsync(Uri uri);
}
