// The Word host example: plays Office's part for a Word add-in over the Word stand-in. It creates
// the in-memory Word with one blank document, loads the add-in named on the command line, starts
// it, asks it for its ribbon, and then reads typed commands from standard input: ribbon,
// press <control id>, select <start> <end> | select <text>, type <text>, print, open <file.docx>,
// save <file.docx>, quit; while a dialog of the add-in is open: fill <control> <text>,
// check|uncheck <control>, click <control>, dialog (autoclick <button> answers every message box).
using System;

namespace WordHost
{
    /// <summary>
    /// Starts the host: <c>WordHost &lt;add-in&gt;</c>.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !AddInCatalog.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: WordHost <add-in>   (add-ins: {0})", string.Join(", ", AddInCatalog.Names));
                return 2;
            }

            using (var host = new HostSession(Console.In, Console.Out))
            {
                host.Load(AddInCatalog.Get(args[0]));
                host.Run();
            }

            return 0;
        }
    }
}
