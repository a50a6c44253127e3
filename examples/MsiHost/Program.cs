/*
 * Runs one custom action outside an installation and reports what it did. Main builds a session
 * over the given table file and seeds it with the package's location and the command line's
 * properties. It then looks up the action by name among the attributed public static methods of a
 * custom-action assembly in the host's folder and invokes it. Finally it prints the result, every
 * property, each table's temporary rows and the log. The exit code is 2 for a usage error, 0 for
 * Success and 1 for any other result.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MsiHost
{
    /// <summary>
    /// Plays msiexec's part for the installer's custom actions: loads their assembly, starts a
    /// session on a table file, calls the named action and prints the resulting properties,
    /// temporary rows and log.
    /// </summary>
    public static class Program
    {
        private const string CustomActionsAssembly = "ElvaVio.Install.Common.CustomActions.dll";

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: MsiHost <table file> <custom action> [PROPERTY=VALUE ...]");
                return 2;
            }

            string tableFile = Path.GetFullPath(args[0]);
            Session session = new Session(new Database(tableFile));

            // Like msiexec: the package's path and folder, then the command line's properties.
            session["OriginalDatabase"] = tableFile;
            // SourceDir gets a trailing separator: for C:\pkg\tables.xml it is C:\pkg\.
            session["SourceDir"] = Path.GetDirectoryName(tableFile) + Path.DirectorySeparatorChar;

            foreach (string argument in args.Skip(2))
            {
                // Splitting at the first '=' lets values contain '=': A=b=c sets A to b=c. A
                // missing '=' (-1) or an empty name (0) is rejected. Later pairs overwrite earlier
                // ones and the two properties set above.
                int equals = argument.IndexOf('=');
                if (equals <= 0)
                {
                    Console.Error.WriteLine("Not a PROPERTY=VALUE pair: " + argument);
                    return 2;
                }

                session[argument.Substring(0, equals)] = argument.Substring(equals + 1);
            }

            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CustomActionsAssembly));
            // Only public static methods of exported types that carry CustomActionAttribute
            // directly count as actions, and the same list names the choices when the lookup
            // fails.
            MethodInfo[] actions = assembly.GetExportedTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(method => method.IsDefined(typeof(CustomActionAttribute), false))
                .ToArray();
            // Names are matched case-sensitively, and the first match wins if two types declare
            // the same name.
            MethodInfo action = actions.FirstOrDefault(method => method.Name == args[1]);

            if (action is null)
            {
                Console.Error.WriteLine("No custom action {0}; there are: {1}", args[1], string.Join(", ", actions.Select(method => method.Name)));
                return 2;
            }

            // The session is the only argument; an exception thrown inside the action reaches the
            // caller wrapped in a TargetInvocationException.
            ActionResult result = (ActionResult)action.Invoke(null, new object[] { session });

            Console.WriteLine("{0}: {1}", action.Name, result);
            Console.WriteLine("Properties:");
            // Sorting by ordinal key makes the listing independent of the order in which the
            // session stores its properties.
            foreach (var property in session.Properties.OrderBy(property => property.Key, StringComparer.Ordinal))
            {
                Console.WriteLine("  {0} = {1}", property.Key, property.Value);
            }

            Console.WriteLine("Temporary rows:");
            foreach (Table table in session.Database.Tables.Where(table => table.TemporaryRows.Count > 0))
            {
                Console.WriteLine("  {0} ({1})", table.Name, string.Join(" | ", table.Columns));
                foreach (object[] row in table.TemporaryRows)
                {
                    Console.WriteLine("    " + string.Join(" | ", row));
                }
            }

            Console.WriteLine("Log:");
            foreach (string message in session.LogMessages)
            {
                Console.WriteLine("  " + message);
            }

            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
