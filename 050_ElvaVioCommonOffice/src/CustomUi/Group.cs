using System.Drawing;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A group of a ribbon tab.
    /// </summary>
    public class Group : GeneratedContainerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="id">The id of the group.</param>
        public Group(string id)
            : this(id, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="id">The id of the group.</param>
        /// <param name="label">The label of the group.</param>
        public Group(string id, string label)
            : base(id, label, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="id">The id of the group.</param>
        /// <param name="label">The label of the group.</param>
        /// <param name="image">The image shown when the group is collapsed.</param>
        public Group(string id, string label, Image image)
            : this(id, label)
        {
            this.Image = image;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="id">The id of the group.</param>
        /// <param name="label">The label of the group.</param>
        /// <param name="imageMso">The built-in image shown when the group is collapsed.</param>
        public Group(string id, string label, string imageMso)
            : this(id, label)
        {
            this.ImageMso = imageMso;
        }

        /// <inheritdoc />
        protected override string ElementName => "group";
    }
}
