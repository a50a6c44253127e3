using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExcelHost;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// The Planning add-in in the Excel host in this process, over the planning service stand-in:
    /// the example workbook opened, logged in and its sheet refreshed, as the README's script does.
    /// The tests then call <see cref="ThisAddIn"/> as the WPF task pane's view model does. The
    /// add-in reads its settings from the current user's registry and its connection from the
    /// application data folder, which the session points at a folder of its own.
    /// </summary>
    public sealed class PlanningAddInSession : IDisposable
    {
        private readonly HostSession host;
        private readonly StringWriter output = new StringWriter();
        private readonly string configurationHome;

        public PlanningAddInSession()
        {
            this.Service = new PlanningServiceProcess();
            this.Folder = Path.Combine(Path.GetTempPath(), "planning-addin-" + Guid.NewGuid().ToString("N"));
            string configuration = Path.Combine(this.Folder, ".config");
            Directory.CreateDirectory(Path.Combine(configuration, "ElvaVio"));
            File.Copy(Path.Combine(HostProcessBase.BaseDirectory, "planning", "connections.config"), Path.Combine(configuration, "ElvaVio", "connections.config"));
            this.configurationHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configuration);

            AddInCatalog entry = AddInCatalog.Get("planning");
            entry.WriteSettings(new Dictionary<string, string> { ["PlanningApiBaseUrl"] = this.Service.ApiUrl, ["PlanningLoginUrl"] = this.Service.LoginUrl });
            string script = string.Join(
                Environment.NewLine,
                "autoclick OK",
                "open " + Path.Combine(HostProcessBase.BaseDirectory, "planning", "expense-plan.xml"),
                "activate \"Expense Plan\"",
                "press LogInButton",
                "click Accept",
                "fill \"User name\" planner@example.test",
                "fill Password plan-2025",
                "click OK",
                "press RefreshSheetButton");
            this.host = new HostSession(new StringReader(script), this.output);
            this.host.Load(entry);
            this.host.Run();
            this.AddIn = (ThisAddIn)this.host.AddIn;
            this.ExpensePlan = this.Application.ActiveWorkbook;
            Assert.True(this.AddIn.loggedIn(), this.output.ToString());
        }

        internal PlanningServiceProcess Service { get; }

        public string Folder { get; }

        public ThisAddIn AddIn { get; }

        /// <summary>
        /// Gets the example workbook, in which the user logged in.
        /// </summary>
        public Excel.Workbook ExpensePlan { get; }

        public Excel.Application Application => this.host.Application;

        public AdaptiveSheet Sheet => this.AddIn.activeSheet;

        /// <summary>
        /// Runs host commands and returns what they showed.
        /// </summary>
        public string Run(params string[] commands)
        {
            return this.Shown(() =>
            {
                foreach (string command in commands)
                {
                    this.host.Execute(CommandLine.Split(command));
                }
            });
        }

        /// <summary>
        /// Does something in the session and returns what the host showed meanwhile.
        /// </summary>
        public string Shown(Action action)
        {
            int start = this.output.GetStringBuilder().Length;
            action();
            return this.output.ToString().Substring(start);
        }

        /// <summary>
        /// Opens a workbook whose one sheet is a planning sheet of the instance DEMO, version Budget
        /// 2026, as the task pane marks it, and refreshes it.
        /// </summary>
        public string OpenPlanningSheet(string sheet, int sheetId, string level, int levelId)
        {
            string workbook = Path.Combine(this.Folder, sheet.Replace(' ', '-') + ".xml");
            File.WriteAllText(
                workbook,
                "<workbook activeSheet=\"" + sheet + "\"><worksheet name=\"" + sheet + "\">" +
                "<property name=\"AdaptiveSheet\" value=\"" + Guid.NewGuid() + "\" /><property name=\"AdaptivePlanningSheet\" value=\"1\" />" +
                "<property name=\"INSTANCECODE\" value=\"DEMO\" /><property name=\"VERSION\" value=\"Budget 2026\" />" +
                "<property name=\"LEVEL\" value=\"" + level + "\" /><property name=\"LEVEL_ID_KEY\" value=\"" + levelId + "\" />" +
                "<property name=\"SHEETS\" value=\"" + sheet + "\" /><property name=\"SHEETID\" value=\"" + sheetId + "\" />" +
                "<property name=\"ASSUMPTION\" value=\"-1\" /></worksheet></workbook>");
            return this.Run("open " + workbook, "press RefreshSheetButton");
        }

        /// <summary>
        /// Gets the text of a cell of the active sheet.
        /// </summary>
        public string Cell(string reference)
        {
            return Convert.ToString(((Excel.Worksheet)this.Application.ActiveSheet).get_Range(reference).Value2, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Calls a member of an add-in object that the add-in keeps to itself.
        /// </summary>
        public static object Call(object target, string method, params object[] arguments)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, arguments);
            }
            catch (TargetInvocationException exception)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        public void Dispose()
        {
            this.host.Dispose();
            this.Service.Dispose();
            Directory.Delete(this.Folder, true);

            // The host processes of the other tests find the connection in their own home folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.configurationHome);
        }
    }
}
