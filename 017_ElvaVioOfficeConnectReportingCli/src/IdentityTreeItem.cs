using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// A tree item implementation that handles naming, selection, and labelling for identities.
    /// </summary>
    public class IdentityTreeItem : ExtendedTreeItem<Identity, IdentityTreeItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityTreeItem"/> class without a parent.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <param name="id">Id of the item.</param>
        /// <param name="value">Identity value.</param>
        public IdentityTreeItem(string name, int id, Identity value)
            : base(name, id, value)
        {
            // Only report element identities become selectable here. Callers may still set
            // Selectable afterwards.
            SetSelectable(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityTreeItem"/> class with a parent.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <param name="id">Id of the item.</param>
        /// <param name="parent">Parent of the item.</param>
        /// <param name="value">Identity value.</param>
        public IdentityTreeItem(string name, int id, ITreeItem parent, Identity value)
            : base(name, id, parent, value)
        {
            SetSelectable(value);
        }

        /// <summary>
        /// Set selectable based on identity type.
        /// </summary>
        /// <param name="value">The identity value to check.</param>
        private void SetSelectable(Identity value)
        {
            if (value is ReportElementIdentity)
            {
                Selectable = true;
            }
        }
    }
}
