using System;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace ExcelHost
{
    /// <summary>
    /// A control of the custom UI, handed to the add-in's callbacks as Office hands it.
    /// </summary>
    public sealed class HostRibbonControl : IRibbonControl
    {
        private readonly Func<object> context;

        public HostRibbonControl(XElement element, string id, string tag, bool inContextMenu, Func<object> context)
        {
            this.InContextMenu = inContextMenu;
            this.Element = element;
            this.Id = id;
            this.Tag = tag;
            this.context = context;
        }

        public XElement Element { get; }

        /// <summary>
        /// Gets a value indicating whether the control is part of a cell context menu rather than
        /// the ribbon.
        /// </summary>
        public bool InContextMenu { get; }

        /// <summary>
        /// Gets the kind of control (button, checkBox, menu, group ...), as the XML names it.
        /// </summary>
        public string Kind => this.Element.Name.LocalName;

        /// <inheritdoc />
        public string Id { get; }

        /// <inheritdoc />
        public object Context => this.context?.Invoke();

        /// <inheritdoc />
        public string Tag { get; }

        public bool Has(string attribute) => this.Element.Attribute(attribute) != null;

        public string Callback(string attribute) => (string)this.Element.Attribute(attribute);
    }
}
