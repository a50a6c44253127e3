/*
 * Shared helpers for the custom actions: a wrapper that turns any exception into a logged Failure
 * result, the folder that holds this assembly, and extraction of a Binary table stream to a file.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class Utility
    {
        /// <summary>
        /// Evaluated on every access from the assembly's Location. GetCertificates writes the
        /// extracted certificate files into this folder.
        /// </summary>
        public static string InstallationPath => Path.GetDirectoryName(typeof(Utility).Assembly.Location);

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Custom Action eats all exceptions.")]
        public static ActionResult TryCustomAction(Session session, Func<ActionResult> action)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            try
            {
                return action();
            }
            catch (Exception ex)
            {
                session.Log("Custom action failed with an exception: " + ex.ToString());
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Returns true after writing the Data stream of the Binary row named name to outputPath.
        /// Returns false when the view can't be opened, no row matches, or the installer API throws
        /// InstallerException. Argument errors throw, and other exception types, such as I/O errors
        /// while writing the file, are not caught here.
        /// </summary>
        public static bool ExtractBinary(Database database, string name, string outputPath)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            if (string.IsNullOrEmpty(outputPath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(outputPath));
            }

            if (database.IsClosed)
            {
                throw new ArgumentException($"The database must already be open.");
            }

            try
            {
                using (var view = database.OpenView("select `Data` from `Binary` where `Name` = ?"))
                {
                    if (view == null)
                    {
                        return false;
                    }

                    // The name is bound to the ? marker through a one-field record instead of
                    // being pasted into the query text. The record is disposed once Execute has
                    // used it.
                    using (var parameters = new Record(name))
                    {
                        view.Execute(parameters);
                    }

                    // Name is the primary key of the Binary table, so only the first fetched row
                    // is read. GetStream with a path writes the whole stream of field 1 to that
                    // file.
                    using (var record = view.Fetch())
                    {
                        // When no row matches, record is null and there is nothing to write.
                        if (record == null)
                        {
                            return false;
                        }

                        record.GetStream(1, outputPath);
                    }

                    return true;
                }
            }
            catch (InstallerException)
            {
                return false;
            }
        }
    }
}
