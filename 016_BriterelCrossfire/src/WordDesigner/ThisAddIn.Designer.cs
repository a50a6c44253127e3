using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The host half of the add-in: the host hands over Word's application object, the add-in
    /// sets up its host objects, hooks its start-up and shut-down, and hands the host its ribbon.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        internal Word.Application Application;

        public ThisAddIn(Word.Application application)
            : base(application)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = (Word.Application)this.HostApplication;
            Globals.ThisAddIn = this;
            Globals.Factory = new Microsoft.Office.Tools.Word.ApplicationFactory();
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
    /// Gives the add-in's classes the running add-in and the factory of its document host items.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Word.ApplicationFactory Factory { get; set; }
    }
}
