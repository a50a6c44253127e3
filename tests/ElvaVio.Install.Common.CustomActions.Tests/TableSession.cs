using Microsoft.Deployment.WindowsInstaller;
using System;
using System.IO;

namespace ElvaVio.Install.Common.CustomActions.Tests
{
    /// <summary>
    /// Starts a session on one of the example's table files, as MsiHost does.
    /// </summary>
    internal static class TableSession
    {
        public static string TablePath(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tables", name);

        public static Session Open(string name)
        {
            string path = TablePath(name);
            Session session = new Session(new Database(path));
            session["SourceDir"] = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
            return session;
        }
    }
}
