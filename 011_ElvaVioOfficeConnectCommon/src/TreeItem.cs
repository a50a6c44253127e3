namespace ElvaVio.OfficeConnect.Common
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text.Json.Serialization;

    /// <summary>
    /// A tree item that carries a value. Two items are equal when they carry equal values, so an
    /// item of one tree matches the item of a rebuilt tree that stands for the same value.
    /// </summary>
    /// <typeparam name="TValue">The type of value that the item represents.</typeparam>
    public class TreeItem<TValue> : ITreeItem
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int Id { get; set; }

        public int ParentId { get; set; }

        public bool AllowOnlySingleSelection { get; set; }

        public bool Selectable { get; set; }

        public bool SelectableGroup { get; set; }

        public bool Expanded { get; set; }

        public ToggleState ToggleState { get; set; }

        public bool Selected { get; set; }

        public virtual Collection<ITreeItem> Children { get; } = new Collection<ITreeItem>();

        public bool IsExpandable { get; set; }

        [JsonIgnore]
        public virtual ITreeItem Parent { get; set; }

        /// <summary>
        /// Gets or sets the value that the item represents.
        /// </summary>
        public TValue Value { get; set; }

        public bool Equals(ITreeItem other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other is TreeItem<TValue> item
                && this.Value != null
                && EqualityComparer<TValue>.Default.Equals(this.Value, item.Value);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ITreeItem);
        }

        public override int GetHashCode()
        {
            return this.Value == null ? base.GetHashCode() : EqualityComparer<TValue>.Default.GetHashCode(this.Value);
        }
    }
}
