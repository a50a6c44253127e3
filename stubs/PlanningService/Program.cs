// Stands in for the maker's planning service: starts the stand-in server on 127.0.0.1.
namespace PlanningService
{
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// The program: <c>mono PlanningService.exe [port] [model file]</c>.
    /// </summary>
    public static class Program
    {
        private const int DefaultPort = 8090;

        /// <summary>
        /// Loads the model and serves it.
        /// </summary>
        /// <param name="args">The port (default 8090) and the model file (default model.xml beside the program).</param>
        /// <returns>The exit code.</returns>
        public static int Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0 && !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("Usage: PlanningService.exe [port] [model file]");
                return 2;
            }

            string modelPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.xml");
            ServiceState.Model = ServiceModel.Load(modelPath);
            ServiceState.Tickets = new TicketStore(TimeSpan.FromMinutes(ServiceState.Model.SessionTimeoutMinutes));
            new PlanningServer(port).Run();
            return 0;
        }
    }
}
