// The Excel host example: plays Office's part for an Excel add-in over the Excel stand-in. It
// creates the in-memory Excel, loads the add-in named on the command line, starts it, asks it for
// its ribbon, and then reads typed commands from standard input: ribbon, press <control id>,
// select <range>, type <cell> <value>, rightclick <range>, key <keys>, sheets, activate <sheet>, print [sheet],
// open <file>, save <file>, quit; while a dialog of the add-in is open: fill <control> <text>,
// check|uncheck <control>, click <control>, dialog (autoclick <button> answers every message box).
using System;
using System.Collections.Generic;
using System.IO;

namespace ExcelHost
{
    /// <summary>
    /// Starts the host: <c>ExcelHost &lt;add-in&gt; [--setting Name=Value ...]</c>.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0 || !AddInCatalog.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: ExcelHost <add-in> [--setting Name=Value ...]   (add-ins: {0})", string.Join(", ", AddInCatalog.Names));
                return 2;
            }

            var settings = new List<KeyValuePair<string, string>>();
            for (int i = 1; i < args.Length; i++)
            {
                int equals = i + 1 < args.Length ? args[i + 1].IndexOf('=') : -1;
                if (args[i] != "--setting" || equals <= 0)
                {
                    Console.Error.WriteLine("unknown argument: {0}", args[i]);
                    return 2;
                }

                settings.Add(new KeyValuePair<string, string>(args[i + 1].Substring(0, equals), args[i + 1].Substring(equals + 1)));
                i++;
            }

            var entry = AddInCatalog.Get(args[0]);
            if (entry.ConfigurationFile != null && AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                // As Office does, the add-in runs in a domain whose configuration is its own file.
                var setup = new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry.ConfigurationFile),
                };
                AppDomain domain = AppDomain.CreateDomain(args[0], null, setup);
                return domain.ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }

            entry.WriteSettings(settings);
            using (var host = new HostSession(Console.In, Console.Out))
            {
                host.Load(entry);
                host.Run();
            }

            return 0;
        }
    }
}
