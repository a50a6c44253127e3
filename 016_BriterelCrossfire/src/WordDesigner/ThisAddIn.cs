using System;
using Briterel.Crossfire.VSTOCommon;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.DesignerControls;
using Microsoft.Office.Core;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The Word designer add-in: its start hands the designer the Word application, the design
    /// template of the open documents and the locations; Office gets the ribbon view.
    /// </summary>
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        /// <summary>
        /// The source the add-in logs against in the event log, the one Export Logs reads.
        /// </summary>
        private const string LogSource = EventLogConstants.SourceName;

        /// <summary>
        /// The event log category of the Word add-in (the Excel add-in logs under 1).
        /// </summary>
        private const short WordEventLogCategory = EventLogConstants.WordCategoryId;

        private DocumentClosedMonitor documentClosedMonitor;
        private WordDesignTemplate designTemplate;
        private WordRibbonView ribbonView;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            VSTOController.TheMgr.Application = this.Application;
            ClientInitialization.InitializeConfiguration(new ConfigurationManagerSettingsProvider(), LogSource, WordEventLogCategory);
            LocationManager.Instance = new LocationManager(new WordCellReferenceDataSource());

            IApplicationSettings applicationSettingsClient = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider(), PersistedSettingsFactory.CreateUserXmlSettingsWriter());
            this.documentClosedMonitor = new DocumentClosedMonitor(this.Application);
            this.designTemplate = new WordDesignTemplate(this.Application, new DialogsClientProvider(), applicationSettingsClient, this.documentClosedMonitor);
            DocumentData.MyDesignTemplate = this.designTemplate;
            WordControlsInteractionManager.TheMgr.InitializeDocumentDataManager();
            WordControlsInteractionManager.TheMgr.DesignerEventRouter.BeforeSave += this.designTemplate.DesignerBeforeSave;
            this.Application.DocumentBeforeSave += this.Application_DocumentBeforeSave;

            this.ribbonView = new WordRibbonView(this.designTemplate, applicationSettingsClient);
            this.designTemplate.Ribbon = this.ribbonView;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            if (this.designTemplate != null)
            {
                WordControlsInteractionManager.TheMgr.DesignerEventRouter.BeforeSave -= this.designTemplate.DesignerBeforeSave;
                this.Application.DocumentBeforeSave -= this.Application_DocumentBeforeSave;
            }

            this.documentClosedMonitor?.Dispose();
            this.documentClosedMonitor = null;
            DocumentData.MyDesignTemplate = null;
            this.designTemplate = null;
        }

        /// <summary>
        /// Word's save goes to the designer's before-save event, whose handler writes the folio
        /// into the document, unless the designer has turned its events off.
        /// </summary>
        private void Application_DocumentBeforeSave(Microsoft.Office.Interop.Word.Document doc, ref bool saveAsUI, ref bool cancel)
        {
            if (!this.designTemplate.GetIgnoreEvents())
            {
                WordControlsInteractionManager.TheMgr.DesignerEventRouter.OnBeforeSave(doc, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Office asks for the ribbon once the add-in has started.
        /// </summary>
        private IRibbonExtensibility CreateRibbon()
        {
            return this.ribbonView;
        }
    }
}
