using System;
using System.Drawing;
using System.Xml.Linq;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A button; Office's onAction callback runs <see cref="OnAction"/>.
    /// </summary>
    public class Button : GeneratedOfficeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        /// <param name="id">The id of the button.</param>
        public Button(string id)
            : this(id, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        /// <param name="id">The id of the button.</param>
        /// <param name="label">The label of the button.</param>
        public Button(string id, string label)
            : this(id, label, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        /// <param name="id">The id of the button.</param>
        /// <param name="label">The label of the button.</param>
        /// <param name="screenTip">The screen tip of the button.</param>
        /// <param name="superTip">The super tip of the button.</param>
        public Button(string id, string label, string screenTip, string superTip)
            : base(id, label, screenTip, superTip)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        /// <param name="id">The id of the button.</param>
        /// <param name="label">The label of the button.</param>
        /// <param name="screenTip">The screen tip of the button.</param>
        /// <param name="superTip">The super tip of the button.</param>
        /// <param name="image">The image of the button.</param>
        public Button(string id, string label, string screenTip, string superTip, Image image)
            : this(id, label, screenTip, superTip)
        {
            this.Image = image;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        /// <param name="id">The id of the button.</param>
        /// <param name="label">The label of the button.</param>
        /// <param name="screenTip">The screen tip of the button.</param>
        /// <param name="superTip">The super tip of the button.</param>
        /// <param name="imageMso">The built-in image of the button.</param>
        public Button(string id, string label, string screenTip, string superTip, string imageMso)
            : this(id, label, screenTip, superTip)
        {
            this.ImageMso = imageMso;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        /// <param name="id">The id of the button.</param>
        /// <param name="label">The label of the button.</param>
        /// <param name="screenTip">The screen tip of the button.</param>
        /// <param name="superTip">The super tip of the button.</param>
        /// <param name="image">The image of the button.</param>
        /// <param name="insertBeforeMso">The id of the built-in control before which the button is placed.</param>
        public Button(string id, string label, string screenTip, string superTip, Image image, string insertBeforeMso)
            : this(id, label, screenTip, superTip, image)
        {
            this.InsertBeforeMso = insertBeforeMso;
        }

        /// <summary>
        /// Gets or sets the action run when the button is clicked.
        /// </summary>
        public Action OnAction { get; set; }

        /// <inheritdoc />
        protected override string ElementName => "button";

        /// <inheritdoc />
        internal override XElement ToXml()
        {
            var element = base.ToXml();
            element.SetAttributeValue("onAction", nameof(CustomUiManager.OnAction));
            return element;
        }
    }
}
