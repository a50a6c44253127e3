using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A generated control that holds other controls (tab, group, split button, menu, context menu).
    /// </summary>
    public abstract class GeneratedContainerControl : GeneratedOfficeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedContainerControl"/> class.
        /// </summary>
        /// <param name="id">The id of the control, unique within the custom UI.</param>
        /// <param name="label">The label of the control.</param>
        /// <param name="screenTip">The screen tip of the control.</param>
        /// <param name="superTip">The super tip of the control.</param>
        protected GeneratedContainerControl(string id, string label, string screenTip, string superTip)
            : base(id, label, screenTip, superTip)
        {
        }

        /// <summary>
        /// Gets or sets the controls held, in their display order.
        /// </summary>
        public IEnumerable<GeneratedOfficeControl> Children { get; set; }

        /// <summary>
        /// Gets a value indicating whether the held controls take their own size. Office sizes the
        /// items of a menu and the parts of a split button itself, and rejects a size on them.
        /// </summary>
        protected virtual bool ChildrenTakeSize => true;

        /// <inheritdoc />
        internal override XElement ToXml()
        {
            var element = base.ToXml();
            foreach (var child in this.Children ?? Enumerable.Empty<GeneratedOfficeControl>())
            {
                var childElement = child.ToXml();
                if (!this.ChildrenTakeSize)
                {
                    childElement.SetAttributeValue("size", null);
                }

                element.Add(childElement);
            }

            return element;
        }
    }
}
