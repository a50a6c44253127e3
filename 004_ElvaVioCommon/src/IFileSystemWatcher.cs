/*
 * Internal disposable watcher contract with a Changed event and an EnableRaisingEvents switch,
 * matching FileSystemWatcher's members.
 */
using System;
using System.IO;

namespace ElvaVio.Common
{
    internal interface IFileSystemWatcher : IDisposable
    {
        event FileSystemEventHandler Changed;

        bool EnableRaisingEvents { get; set; }
    }
}
