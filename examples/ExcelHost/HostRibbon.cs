using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace ExcelHost
{
    /// <summary>
    /// The add-in's custom UI as Office loads it: the controls of its ribbon XML, whose callbacks
    /// are called by name on the add-in's ribbon object, as Office calls them.
    /// </summary>
    public sealed class HostRibbon : IRibbonUI
    {
        private readonly object ribbon;
        private readonly Func<object> context;

        public HostRibbon(IRibbonExtensibility ribbon, string ribbonId, Func<object> context)
        {
            this.ribbon = ribbon ?? throw new ArgumentNullException(nameof(ribbon));
            this.context = context;
            string xml = ribbon.GetCustomUI(ribbonId);
            if (string.IsNullOrEmpty(xml))
            {
                this.Controls = new List<HostRibbonControl>();
                return;
            }

            XElement root = XElement.Parse(xml);
            this.Controls = root.Descendants()
                .Where(e => e.Attribute("id") != null)
                .Select(e => new HostRibbonControl(e, (string)e.Attribute("id"), (string)e.Attribute("tag"), e.Ancestors().Any(a => a.Name.LocalName == "contextMenu"), this.context))
                .ToList();
            this.Call((string)root.Attribute("onLoad"), this);
        }

        /// <summary>
        /// Gets the controls that the ribbon XML declares with an id.
        /// </summary>
        public IReadOnlyList<HostRibbonControl> Controls { get; }

        /// <summary>
        /// Gets how often the add-in asked for its controls to be queried again.
        /// </summary>
        public int Invalidations { get; private set; }

        public HostRibbonControl Find(string id) => this.Controls.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase));

        /// <inheritdoc />
        public void Invalidate() => this.Invalidations++;

        /// <inheritdoc />
        public void InvalidateControl(string ControlID) => this.Invalidations++;

        /// <summary>
        /// Reads a control's state through its get callbacks.
        /// </summary>
        public string Describe(HostRibbonControl control)
        {
            string label = this.Query(control, "getLabel") as string ?? control.Element.Attribute("label")?.Value;
            var parts = new List<string> { control.Kind, control.Id };
            parts.Add("\"" + label + "\"");
            if (control.Has("getEnabled") && !(bool)this.Query(control, "getEnabled"))
            {
                parts.Add("disabled");
            }

            if (control.Has("getVisible") && !(bool)this.Query(control, "getVisible"))
            {
                parts.Add("hidden");
            }

            if (control.Has("getPressed"))
            {
                parts.Add((bool)this.Query(control, "getPressed") ? "[x]" : "[ ]");
            }

            return string.Join(" ", parts);
        }

        /// <summary>
        /// Presses a control: a button's onAction gets the control; a check box's gets the control
        /// and its new pressed state.
        /// </summary>
        public void Press(HostRibbonControl control)
        {
            if (control.Has("getEnabled") && !(bool)this.Query(control, "getEnabled"))
            {
                throw new InvalidOperationException(control.Id + " is disabled.");
            }

            if (control.Has("getVisible") && !(bool)this.Query(control, "getVisible"))
            {
                throw new InvalidOperationException(control.Id + " is not shown.");
            }

            if (!control.Has("onAction"))
            {
                throw new InvalidOperationException(control.Id + " has no action.");
            }

            if (control.Has("getPressed"))
            {
                bool pressed = (bool)this.Query(control, "getPressed");
                this.Call(control.Callback("onAction"), control, !pressed);
            }
            else
            {
                this.Call(control.Callback("onAction"), control);
            }
        }

        private object Query(HostRibbonControl control, string attribute) => this.Call(control.Callback(attribute), control);

        private object Call(string callback, params object[] arguments)
        {
            if (string.IsNullOrEmpty(callback))
            {
                return null;
            }

            MethodInfo method = this.ribbon.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == callback && m.GetParameters().Length == arguments.Length);
            if (method == null)
            {
                throw new MissingMethodException(this.ribbon.GetType().FullName, callback);
            }

            try
            {
                return method.Invoke(this.ribbon, arguments);
            }
            catch (TargetInvocationException exception)
            {
                throw exception.InnerException;
            }
        }
    }
}
