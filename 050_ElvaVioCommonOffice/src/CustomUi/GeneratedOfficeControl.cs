using System.Xml.Linq;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A control that writes its own element of the custom UI XML, with the fixed values as
    /// attributes and a callback attribute for each value that a function gives.
    /// </summary>
    public abstract class GeneratedOfficeControl : OfficeControl
    {
        /// <summary>
        /// The namespace of the custom UI XML (Office 2010 and later, which has context menus).
        /// </summary>
        internal static readonly XNamespace CustomUiNamespace = "http://schemas.microsoft.com/office/2009/07/customui";

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedOfficeControl"/> class.
        /// </summary>
        /// <param name="id">The id of the control, unique within the custom UI.</param>
        /// <param name="label">The label of the control.</param>
        /// <param name="screenTip">The screen tip of the control.</param>
        /// <param name="superTip">The super tip of the control.</param>
        protected GeneratedOfficeControl(string id, string label, string screenTip, string superTip)
            : base(id, label, screenTip, superTip)
        {
        }

        /// <summary>
        /// Gets or sets the id of the built-in control before which this control is placed.
        /// </summary>
        public string InsertBeforeMso { get; set; }

        /// <summary>
        /// Gets or sets the key tip.
        /// </summary>
        public string KeyTip { get; set; }

        /// <summary>
        /// Gets or sets the size, "normal" or "large".
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Gets or sets whether the label is shown; Office decides when not set.
        /// </summary>
        public bool? ShowLabel { get; set; }

        /// <summary>
        /// Gets the name of the control's element in the custom UI XML.
        /// </summary>
        protected abstract string ElementName { get; }

        /// <summary>
        /// Gets the name of the id attribute: "id" for the add-in's own controls, "idMso" for
        /// built-in ones.
        /// </summary>
        protected virtual string IdAttributeName => "id";

        /// <summary>
        /// Writes the control's element of the custom UI XML.
        /// </summary>
        /// <returns>The element.</returns>
        internal virtual XElement ToXml()
        {
            var element = new XElement(CustomUiNamespace + this.ElementName, new XAttribute(this.IdAttributeName, this.Id));
            if (this.GetLabel != null)
            {
                element.SetAttributeValue("getLabel", nameof(CustomUiManager.GetLabel));
            }
            else
            {
                element.SetAttributeValue("label", this.Label);
            }

            if (this.Image != null)
            {
                element.SetAttributeValue("getImage", nameof(CustomUiManager.GetImage));
            }
            else
            {
                element.SetAttributeValue("imageMso", this.ImageMso);
            }

            element.SetAttributeValue("size", this.Size);
            if (this.GetScreenTip != null)
            {
                element.SetAttributeValue("getScreentip", nameof(CustomUiManager.GetScreentip));
            }
            else
            {
                element.SetAttributeValue("screentip", this.ScreenTip);
            }

            element.SetAttributeValue("supertip", this.SuperTip);
            element.SetAttributeValue("keytip", this.KeyTip);
            element.SetAttributeValue("showLabel", this.ShowLabel?.ToString().ToLowerInvariant());
            element.SetAttributeValue("tag", this.Tag);
            element.SetAttributeValue("insertBeforeMso", this.InsertBeforeMso);
            if (this.IsEnabled != null)
            {
                element.SetAttributeValue("getEnabled", nameof(CustomUiManager.GetEnabled));
            }

            if (this.IsVisible != null)
            {
                element.SetAttributeValue("getVisible", nameof(CustomUiManager.GetVisible));
            }

            return element;
        }
    }
}
