/*
 * Persists and restores the size and dock position of a custom task pane shown in a spreadsheet
 * application client. SaveTaskPanePosition copies the pane's dock position, height and width into
 * abstract properties that subclasses provide, then saves the application settings.
 * StyleCustomTaskPane later reads those same properties and applies them to a pane.
 */
using System;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.TaskPane
{
    public abstract class DockableCustomTaskPaneContainerClient<TViewModel> :
        TaskPaneContainerClient<TViewModel, ISpreadsheetApplicationClient>
        where TViewModel : class
    {
        /// <summary>
        /// Unscaled fallback width, used only when TaskPaneWidth is 0.
        /// </summary>
        private int DefaultTaskPaneWitdh { get; } = 320;

        protected DockableCustomTaskPaneContainerClient(
            ISpreadsheetApplicationClient applicationClient,
            CustomTaskPaneCollection customTaskPanes)
            : base(applicationClient, customTaskPanes)
        {
        }

        protected abstract int TaskPaneHeight { get; set; }

        protected abstract int TaskPaneWidth { get; set; }

        /// <summary>
        /// Holds an MsoCTPDockPosition cast to int; StyleCustomTaskPane casts it back.
        /// </summary>
        protected abstract int TaskPaneDockPosition { get; set; }

        protected override void SaveTaskPanePosition(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // All three values are stored whatever the dock side, so a pane moved from a side to
            // the top still has a saved height.
            TaskPaneDockPosition = (int)customTaskPane.DockPosition;
            TaskPaneHeight = customTaskPane.Height;
            TaskPaneWidth = customTaskPane.Width;

            ApplicationClient.ApplicationSettings.Save();

            base.SaveTaskPanePosition(customTaskPane);
        }

        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            customTaskPane.Control.AccessibleName = customTaskPane.Title;

            // The dock position is applied first, so the switch below sizes the pane for the
            // position it actually ends up in.
            customTaskPane.DockPosition = (MsoCTPDockPosition)TaskPaneDockPosition;

            switch (customTaskPane.DockPosition)
            {
                // Any other dock position leaves the pane's size unchanged.
                default:
                    return;
                case MsoCTPDockPosition.msoCTPDockPositionLeft:
                case MsoCTPDockPosition.msoCTPDockPositionRight:
                    SetWidth();
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionTop:
                case MsoCTPDockPosition.msoCTPDockPositionBottom:
                    customTaskPane.Height = TaskPaneHeight;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionFloating:
                    SetWidth();
                    customTaskPane.Height = TaskPaneHeight;
                    break;
            }

            void SetWidth()
            {
                var width = TaskPaneWidth;
                // A stored width of 0 falls back to the default times the control's scale factor.
                // For example, 320 × 1.5 gives 480, and the int cast drops any fraction.
                if (width == 0)
                {
                    using (var graphics = customTaskPane.Control.CreateGraphics())
                    {
                        width = (int)(DefaultTaskPaneWitdh * GraphicsUtility.GetScaleFactor(graphics));
                    }
                }

                customTaskPane.Width = width;
            }
        }
    }
}
