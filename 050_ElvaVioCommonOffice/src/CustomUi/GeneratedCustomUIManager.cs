using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A <see cref="CustomUiManager"/> whose custom UI XML is generated from its tabs, context
    /// menus and commands, and whose callbacks are answered by the controls of that tree.
    /// </summary>
    [ComVisible(true)]
    public abstract class GeneratedCustomUIManager : CustomUiManager
    {
        private IRibbonUI ribbonUI;

        private Dictionary<string, OfficeControl> controlsById;

        /// <summary>
        /// Gets the ribbon tabs, in their display order.
        /// </summary>
        public abstract IEnumerable<RibbonTab> RibbonTabs { get; }

        /// <summary>
        /// Gets the built-in context menus the add-in adds controls to.
        /// </summary>
        public abstract IEnumerable<ContextMenu> ContextMenuItems { get; }

        /// <summary>
        /// Gets the built-in commands whose state the add-in decides.
        /// </summary>
        public abstract IEnumerable<CommandControl> Commands { get; }

        /// <summary>
        /// Gets the custom UI XML generated from <see cref="RibbonTabs"/>,
        /// <see cref="ContextMenuItems"/> and <see cref="Commands"/>.
        /// </summary>
        /// <param name="RibbonID">The id of the ribbon Office loads.</param>
        /// <returns>The custom UI XML.</returns>
        public override string GetCustomUI(string RibbonID)
        {
            var ns = GeneratedOfficeControl.CustomUiNamespace;
            var customUi = new XElement(ns + "customUI", new XAttribute("onLoad", nameof(this.OnLoad)));
            var commands = OrEmpty(this.Commands);
            if (commands.Any())
            {
                customUi.Add(new XElement(ns + "commands", commands.Select(c => c.ToXml())));
            }

            customUi.Add(new XElement(ns + "ribbon", new XElement(ns + "tabs", OrEmpty(this.RibbonTabs).Select(t => t.ToXml()))));
            var contextMenus = OrEmpty(this.ContextMenuItems);
            if (contextMenus.Any())
            {
                customUi.Add(new XElement(ns + "contextMenus", contextMenus.Select(c => c.ToXml())));
            }

            return customUi.ToString();
        }

        /// <summary>
        /// The onLoad callback: keeps the loaded custom UI for the invalidate methods.
        /// </summary>
        /// <param name="ribbonUI">The loaded custom UI.</param>
        public void OnLoad(IRibbonUI ribbonUI)
        {
            this.ribbonUI = ribbonUI;
        }

        /// <summary>
        /// Makes Office query the callbacks of the control with the provided id again. Does nothing
        /// before Office has loaded the custom UI.
        /// </summary>
        /// <param name="controlId">The id of the control.</param>
        public void InvalidateControl(string controlId)
        {
            this.ribbonUI?.InvalidateControl(controlId);
        }

        /// <summary>
        /// Makes Office query the callbacks of every control again. Does nothing before Office has
        /// loaded the custom UI.
        /// </summary>
        public void InvalidateAllControls()
        {
            this.ribbonUI?.Invalidate();
        }

        /// <inheritdoc />
        protected override OfficeControl FindControl(string id)
        {
            if (this.controlsById == null)
            {
                var controlsById = new Dictionary<string, OfficeControl>();
                var roots = OrEmpty(this.RibbonTabs)
                    .Concat<GeneratedOfficeControl>(OrEmpty(this.ContextMenuItems))
                    .Concat(OrEmpty(this.Commands));
                foreach (var control in roots.SelectMany(Descendants))
                {
                    if (!controlsById.ContainsKey(control.Id))
                    {
                        controlsById.Add(control.Id, control);
                    }
                }

                this.controlsById = controlsById;
            }

            this.controlsById.TryGetValue(id, out var found);
            return found;
        }

        private static IEnumerable<T> OrEmpty<T>(IEnumerable<T> controls)
        {
            return controls ?? Enumerable.Empty<T>();
        }

        private static IEnumerable<GeneratedOfficeControl> Descendants(GeneratedOfficeControl control)
        {
            var children = (control as GeneratedContainerControl)?.Children;
            return new[] { control }.Concat(OrEmpty(children).SelectMany(Descendants));
        }
    }
}
