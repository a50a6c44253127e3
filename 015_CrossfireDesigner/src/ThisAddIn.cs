using System;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using Microsoft.Office.Core;

namespace CrossfireDesigner
{
    /// <summary>
    /// The Reporting Excel add-in: its start builds the services, the application view model and
    /// the routing of Excel's events to it; Office gets the ribbon view.
    /// </summary>
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        private AddInInitialization addInInitialization;
        private ApplicationViewModel applicationViewModel;
        private ApplicationEventRouter applicationEventRouter;
        private KeyboardEvents keyboardEvents;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            this.addInInitialization = new AddInInitialization();
            this.addInInitialization.ConfigureGeneralServices(this.Application, this.CustomTaskPanes);
            this.addInInitialization.ConfigureExcelServices(this.Application, this.CustomTaskPanes);
            this.applicationViewModel = this.addInInitialization.CreateApplicationViewModel(this.Application);
            ApplicationViewModel.Startup();

            this.keyboardEvents = new KeyboardEvents();
            this.applicationEventRouter = new ApplicationEventRouter(this.applicationViewModel, this.Application);
            this.applicationEventRouter.Subscribe(this.keyboardEvents);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            this.applicationEventRouter?.Unsubscribe();
            this.applicationEventRouter = null;
            this.keyboardEvents?.Dispose();
            this.keyboardEvents = null;
            this.applicationViewModel = null;
            this.addInInitialization?.Dispose();
            this.addInInitialization = null;
        }

        /// <summary>
        /// Office asks for the ribbon once the add-in has started.
        /// </summary>
        private IRibbonExtensibility CreateRibbon()
        {
            return (IRibbonExtensibility)this.addInInitialization.RibbonClient;
        }
    }
}
