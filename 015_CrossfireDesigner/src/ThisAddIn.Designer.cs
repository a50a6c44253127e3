using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace CrossfireDesigner
{
    /// <summary>
    /// The host half of the add-in: the host hands over Excel's application object, the add-in
    /// sets up its host objects, hooks its start-up and shut-down, and hands the host its ribbon.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        internal Excel.Application Application;

        public ThisAddIn(Excel.Application application)
            : base(application)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = (Excel.Application)this.HostApplication;
            Globals.ThisAddIn = this;
            this.CustomTaskPanes = new Microsoft.Office.Tools.CustomTaskPaneCollection();
        }

        protected override void FinishInitialization()
        {
            this.InternalStartup();
            base.FinishInitialization();
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            Globals.ThisAddIn = null;
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return this.CreateRibbon();
        }

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(this.ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(this.ThisAddIn_Shutdown);
        }
    }

    /// <summary>
    /// Gives the add-in's classes the running add-in.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
