/*
 * Builds the designer's ribbon tab and the additions to Word's text context menu as trees of
 * generated Office controls. The constructor makes the tab and the menu once, from properties that
 * build new controls each time they are read. Each action and pressed-state callback reads the
 * active document through the design template when Office calls it, so the buttons work on
 * whichever document is in front. Most actions hand that document and its design document to the
 * Word controls interaction manager. The Show links pane box is tied to the template's task panes,
 * which invalidate it by its id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ElvaVio.Common;
using ElvaVio.Common.Office.CustomUi;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Crossfire.DesignerControls;
using StringResources = ElvaVio.OfficeConnect.Reporting.Briterel.Resources.StringResources;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The ribbon of the designer in Word: its buttons work on the active document, through the
    /// design template and the Word controls interaction manager.
    /// </summary>
    [ComVisible(true)]
    public sealed class WordRibbonView : GeneratedCustomUIManager
    {
        /// <summary>
        /// Office tells custom UI controls apart by id, so each of these strings must be unique
        /// across the ribbon and the context menu.
        /// </summary>
        private const string DesignerRibbonTabId = "BriterelWordDesignerTab";

        private const string ExternalDataGroupId = "ExternalDataGroup";

        private const string LinkToWorkbookButtonId = "LinkToWorkbookButton";

        private const string ManageLinksButtonId = "ManageLinksButton";

        private const string RefreshSplitButtonId = "RefreshDataSplitButton";

        private const string RefreshDataButtonId = "RefreshDataButton";

        private const string RefreshMenuId = "RefreshDataMenu";

        private const string RefreshTablesButtonId = "RefreshTablesButton";

        private const string RefreshParagraphsButtonId = "RefreshParagraphsButton";

        private const string ShowLinksGroupId = "ShowLinksGroup";

        private const string ParagraphLinksButtonId = "ParagraphLinksButton";

        private const string HighlightResultsButtonId = "HighlightResultsButton";

        /// <summary>
        /// Internal so that the design template can invalidate this box by id whenever a task pane
        /// is shown or hidden.
        /// </summary>
        internal const string ShowLinksPaneCheckBoxId = "ShowLinksPaneCheckBox";

        /// <summary>
        /// Names Word's built-in context menu for text, to which the buttons below are added.
        /// </summary>
        private const string TextContextMenuId = "ContextMenuText";

        private const string OpenLinkContextButtonId = "OpenLinkContextButton";

        private const string ManageLinkContextButtonId = "ManageLinkContextButton";

        private const string RefreshLinkContextButtonId = "RefreshLinkContextButton";

        private const string ParagraphLinksContextButtonId = "ParagraphLinksContextButton";

        /// <summary>
        /// Size values as Office custom UI spells them: large for the main buttons of the tab,
        /// normal for the refresh menu.
        /// </summary>
        private const string LargeSizeValue = "large";

        private const string NormalSizeValue = "normal";

        /// <summary>
        /// Source of the active document identity and design document for every action and
        /// pressed-state callback.
        /// </summary>
        private readonly WordDesignTemplate designTemplate;

        /// <summary>
        /// Passed on only when a new Excel link is started.
        /// </summary>
        private readonly IApplicationSettings applicationSettingsClient;

        /// <summary>Initializes a new instance of the <see cref="WordRibbonView" /> class.</summary>
        /// <exception cref="NotSupportedException">This constructor is not supported.</exception>
        public WordRibbonView()
        {
            // COM visibility needs a public parameterless constructor, but a ribbon without its
            // template cannot act, so any call to this one throws.
            throw new NotSupportedException("This constructor is added because of COM visibility on this object. This constructor is not supported for constructor of this object.");
        }

        /// <summary>Initializes a new instance of the <see cref="WordRibbonView" /> class.</summary>
        /// <param name="designTemplate">The design template of the open documents.</param>
        /// <param name="applicationSettingsClient">The settings of the add-in.</param>
        internal WordRibbonView(WordDesignTemplate designTemplate, IApplicationSettings applicationSettingsClient)
        {
            this.designTemplate = Throw.IfNull(designTemplate, nameof(designTemplate));
            this.applicationSettingsClient = Throw.IfNull(applicationSettingsClient, nameof(applicationSettingsClient));

            // The groups appear on the tab in the order of Children. The tab is built once here,
            // so later reads of the group properties are not seen by Office.
            this.RibbonTabs = new[]
                                  {
                                      new RibbonTab(DesignerRibbonTabId, StringResources.Ribbon_Tab_Name, "BC", "TabHelp")
                                          {
                                              Children = new[] { this.ExternalDataGroup, this.ShowLinksGroup }
                                          }
                                  };

            this.ContextMenuItems = new[] { this.TextContextMenu };
        }

        /// <summary>Gets the RibbonTabs.</summary>
        public override IEnumerable<RibbonTab> RibbonTabs { get; }

        /// <summary>Gets the ContextMenu.</summary>
        public override IEnumerable<ContextMenu> ContextMenuItems { get; }

        /// <summary>Gets the Commands.</summary>
        public override IEnumerable<CommandControl> Commands { get; }

        /// <inheritdoc />
        protected override Action<Exception> UnhandledExceptionHandler
        {
            get
            {
                // Each exception a ribbon action leaves uncaught is logged. A message box shows it
                // only when IsCriticalException is false, so critical exceptions are only logged.
                return ex =>
                           {
                               Logger.LogException(ex, "Unhandled exception caught on ribbon action.");
                               if (!ex.IsCriticalException())
                               {
                                   ApplicationMessageBox.Show(ex.Message);
                               }
                           };
            }
        }

        /// <summary>
        /// An expression body: each read builds a new group and new buttons, so it is read once, in
        /// the constructor.
        /// </summary>
        private Group ExternalDataGroup => new Group(ExternalDataGroupId, WordStrings.ExternalDataGroupLabel)
                                               {
                                                   Children =
                                                       new GeneratedOfficeControl[]
                                                           {
                                                               new Button(LinkToWorkbookButtonId, WordStrings.LinkToWorkbookLabel, WordStrings.LinkToWorkbookScreenTip, WordStrings.LinkToWorkbookSuperTip, "ImportExcel")
                                                                   {
                                                                       // Reading ActiveDesignDocument makes the design
                                                                       // document if the active document has none yet, so a
                                                                       // link can be started on a document the designer has
                                                                       // not touched.
                                                                       OnAction = () => WordControlsInteractionManager.TheMgr.InitiateNewExcelLink(this.designTemplate.ActiveDocumentId, this.designTemplate.ActiveDesignDocument, this.applicationSettingsClient),
                                                                       Size = LargeSizeValue
                                                                   },
                                                               new Button(ManageLinksButtonId, WordStrings.ManageLinksLabel, WordStrings.ManageLinksScreenTip, WordStrings.ManageLinksSuperTip, "EditLinks")
                                                                   {
                                                                       OnAction = () => WordControlsInteractionManager.TheMgr.ShowLinkManager(this.designTemplate.ActiveDocumentId, this.designTemplate.ActiveDesignDocument),
                                                                       Size = LargeSizeValue
                                                                   },
                                                               new SplitButton(RefreshSplitButtonId, LargeSizeValue)
                                                                   {
                                                                       Children =
                                                                           new GeneratedOfficeControl[]
                                                                               {
                                                                                   new Button(RefreshDataButtonId, WordStrings.RefreshDataLabel, WordStrings.RefreshDataScreenTip, WordStrings.RefreshDataSuperTip, "Refresh")
                                                                                       {
                                                                                           // The main part of the split button refreshes all
                                                                                           // links of the current section; the menu below
                                                                                           // narrows that to tables or to paragraphs.
                                                                                           OnAction = () => this.UpdateLinks(UpdateLinkOptions.UpdateCurrentSectionAll)
                                                                                       },
                                                                                   new Menu(RefreshMenuId, WordStrings.RefreshDataLabel, WordStrings.RefreshDataScreenTip, WordStrings.RefreshDataSuperTip, "Refresh", NormalSizeValue)
                                                                                       {
                                                                                           Children =
                                                                                               new GeneratedOfficeControl[]
                                                                                                   {
                                                                                                       new Button(RefreshTablesButtonId, WordStrings.RefreshTablesLabel, WordStrings.RefreshTablesScreenTip, WordStrings.RefreshTablesSuperTip)
                                                                                                           {
                                                                                                               // Refreshes only the tables of the current section;
                                                                                                               // the next button does the same for paragraphs with
                                                                                                               // UpdateCurrentSectionNaratives.
                                                                                                               OnAction = () => this.UpdateLinks(UpdateLinkOptions.UpdateCurrentSectionTables)
                                                                                                           },
                                                                                                       new Button(RefreshParagraphsButtonId, WordStrings.RefreshParagraphsLabel, WordStrings.RefreshParagraphsScreenTip, WordStrings.RefreshParagraphsSuperTip)
                                                                                                           {
                                                                                                               OnAction = () => this.UpdateLinks(UpdateLinkOptions.UpdateCurrentSectionNaratives)
                                                                                                           }
                                                                                                   }
                                                                                       }
                                                                               }
                                                                   }
                                                           }
                                               };

        /// <summary>
        /// The highlight toggle and the Show links pane box read their pressed state from the
        /// active document each time Office asks, so after an invalidation they follow the new
        /// document. The box maps checked to Visible and unchecked to Hidden. Its action gets the
        /// identity through ActiveDesignDocument, which registers the document so that the template
        /// can make a pane on its window. Its pressed state reads the bare identity and shows false
        /// until a pane exists.
        /// </summary>
        private Group ShowLinksGroup => new Group(ShowLinksGroupId, WordStrings.ShowLinksGroupLabel)
                                            {
                                                Children =
                                                    new GeneratedOfficeControl[]
                                                        {
                                                            new Button(ParagraphLinksButtonId, WordStrings.ParagraphLinksLabel, WordStrings.ParagraphLinksScreenTip, WordStrings.ParagraphLinksSuperTip, "HyperlinkInsert")
                                                                {
                                                                    // Shows the detail tagging paragraph of the active
                                                                    // document; the context menu has the same action.
                                                                    OnAction = () => this.designTemplate.ActiveDesignDocument.ShowDetailTaggingParagraph(),
                                                                    Size = LargeSizeValue
                                                                },
                                                            new ToggleButton(HighlightResultsButtonId, WordStrings.HighlightResultsLabel, WordStrings.HighlightResultsScreenTip, WordStrings.HighlightResultsSuperTip, null, LargeSizeValue)
                                                                {
                                                                    ImageMso = "TextHighlightColorPicker",
                                                                    IsPressed = () => this.designTemplate.ActiveDesignDocument.IsHighlightingEnabled,
                                                                    OnAction = isPressed => this.designTemplate.ActiveDesignDocument.IsHighlightingEnabled = isPressed
                                                                },
                                                            new CheckBox(ShowLinksPaneCheckBoxId, WordStrings.ShowLinksPaneLabel, WordStrings.ShowLinksPaneLabel, null)
                                                                {
                                                                    IsPressed = () => this.designTemplate.IsTaskPaneVisible(this.designTemplate.ActiveDocumentId),
                                                                    OnAction = isPressed => this.designTemplate.SetTaskPaneVisibility(this.designTemplate.ActiveDesignDocument.GetDocumentContainerIdentity(), isPressed ? TaskPaneVisibility.Visible : TaskPaneVisibility.Hidden)
                                                                }
                                                        }
                                            };

        /// <summary>
        /// Each item works on the current selection of the active document, through the interaction
        /// manager except for the paragraph links item.
        /// </summary>
        private ContextMenu TextContextMenu => new ContextMenu(TextContextMenuId)
                                                   {
                                                       Children =
                                                           new GeneratedOfficeControl[]
                                                               {
                                                                   new Button(OpenLinkContextButtonId, WordStrings.OpenLinkContextMenuLabel)
                                                                       {
                                                                           OnAction = () => WordControlsInteractionManager.TheMgr.OpenLinkedItemForCurrentSelection(this.designTemplate.ActiveDocumentId, this.designTemplate.ActiveDesignDocument)
                                                                       },
                                                                   new Button(ManageLinkContextButtonId, WordStrings.ManageLinkContextMenuLabel)
                                                                       {
                                                                           OnAction = () => WordControlsInteractionManager.TheMgr.ManageLinkedItemForCurrentSelection(this.designTemplate.ActiveDocumentId, this.designTemplate.ActiveDesignDocument)
                                                                       },
                                                                   new Button(RefreshLinkContextButtonId, WordStrings.RefreshLinkContextMenuLabel)
                                                                       {
                                                                           OnAction = () => WordControlsInteractionManager.TheMgr.UpdateLinkedItemForCurrentSelection(this.designTemplate.ActiveDocumentId, this.designTemplate.ActiveDesignDocument)
                                                                       },
                                                                   new Button(ParagraphLinksContextButtonId, WordStrings.ParagraphLinksContextMenuLabel)
                                                                       {
                                                                           OnAction = () => this.designTemplate.ActiveDesignDocument.ShowDetailTaggingParagraph()
                                                                       }
                                                               }
                                                   };

        /// <summary>
        /// Shared by the three refresh controls; only the options differ.
        /// </summary>
        private void UpdateLinks(UpdateLinkOptions options)
        {
            // The identity and the design document are read at click time, so the refresh is of
            // the document that is active then.
            WordControlsInteractionManager.TheMgr.UpdateLinks(this.designTemplate.ActiveDocumentId, this.designTemplate.ActiveDesignDocument, options);
        }
    }
}
