/*
 * Abstract tree node that owns its child collection and sets name, id, value and, optionally, a
 * parent link when constructed.
 */
using System.Collections.ObjectModel;

using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients
{
    public abstract class ExtendedTreeItem<TValue, TItemType> : TreeItem<TValue>
        where TValue : class
        where TItemType : ITreeItem
    {
        /// <inheritdoc />
        public override Collection<ITreeItem> Children { get; } = new Collection<ITreeItem>();
        public bool HasChildren => Children != null && Children.Count > 0;
        protected ExtendedTreeItem(string name, int id, TValue value)
        {
            Name = name;
            Id = id;
            Value = value;
        }

        protected ExtendedTreeItem(string name, int id, ITreeItem parent, TValue value) : this(name, id, value)
        {
            // The parent constructor requires a non-null parent and copies its Id into ParentId.
            Parent = parent ?? throw new System.ArgumentNullException(nameof(parent));
            ParentId = parent.Id;
        }
    }
}
