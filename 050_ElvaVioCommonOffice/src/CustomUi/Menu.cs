using System.Drawing;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A menu, in a group, a split button, another menu or a context menu.
    /// </summary>
    public class Menu : GeneratedContainerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Menu"/> class.
        /// </summary>
        /// <param name="id">The id of the menu.</param>
        /// <param name="label">The label of the menu.</param>
        public Menu(string id, string label)
            : this(id, label, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Menu"/> class.
        /// </summary>
        /// <param name="id">The id of the menu.</param>
        /// <param name="label">The label of the menu.</param>
        /// <param name="insertBeforeMso">The id of the built-in control before which the menu is placed.</param>
        public Menu(string id, string label, string insertBeforeMso)
            : this(id, label)
        {
            this.InsertBeforeMso = insertBeforeMso;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Menu"/> class.
        /// </summary>
        /// <param name="id">The id of the menu.</param>
        /// <param name="label">The label of the menu.</param>
        /// <param name="screenTip">The screen tip of the menu.</param>
        /// <param name="superTip">The super tip of the menu.</param>
        public Menu(string id, string label, string screenTip, string superTip)
            : base(id, label, screenTip, superTip)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Menu"/> class.
        /// </summary>
        /// <param name="id">The id of the menu.</param>
        /// <param name="label">The label of the menu.</param>
        /// <param name="screenTip">The screen tip of the menu.</param>
        /// <param name="superTip">The super tip of the menu.</param>
        /// <param name="imageMso">The built-in image of the menu.</param>
        public Menu(string id, string label, string screenTip, string superTip, string imageMso)
            : this(id, label, screenTip, superTip)
        {
            this.ImageMso = imageMso;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Menu"/> class.
        /// </summary>
        /// <param name="id">The id of the menu.</param>
        /// <param name="label">The label of the menu.</param>
        /// <param name="screenTip">The screen tip of the menu.</param>
        /// <param name="superTip">The super tip of the menu.</param>
        /// <param name="imageMso">The built-in image of the menu.</param>
        /// <param name="size">The size of the menu, "normal" or "large".</param>
        public Menu(string id, string label, string screenTip, string superTip, string imageMso, string size)
            : this(id, label, screenTip, superTip, imageMso)
        {
            this.Size = size;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Menu"/> class.
        /// </summary>
        /// <param name="id">The id of the menu.</param>
        /// <param name="label">The label of the menu.</param>
        /// <param name="screenTip">The screen tip of the menu.</param>
        /// <param name="superTip">The super tip of the menu.</param>
        /// <param name="image">The image of the menu.</param>
        /// <param name="size">The size of the menu, "normal" or "large".</param>
        public Menu(string id, string label, string screenTip, string superTip, Image image, string size)
            : this(id, label, screenTip, superTip)
        {
            this.Image = image;
            this.Size = size;
        }

        /// <inheritdoc />
        protected override string ElementName => "menu";

        /// <inheritdoc />
        protected override bool ChildrenTakeSize => false;
    }
}
