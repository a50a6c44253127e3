/*
 * Describes a node of a selectable tree: identity, selection flags, a tri-state toggle, and links
 * to its children and parent, with equality through IEquatable.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.Text.Json.Serialization;

    public interface ITreeItem : IEquatable<ITreeItem>
    {
        string Name { get; set; }

        string Description { get; set; }

        int Id { get; set; }

        int ParentId { get; set; }

        bool AllowOnlySingleSelection { get; set; }

        bool Selectable { get; set; }

        bool SelectableGroup { get; set; }

        bool Expanded { get; set; }

        ToggleState ToggleState { get; set; }

        bool Selected { get; set; }

        Collection<ITreeItem> Children { get; }

        bool IsExpandable { get; }

        /// <summary>
        /// Left out of JSON, so serializing a node's children doesn't follow each child back to its
        /// parent.
        /// </summary>
        [JsonIgnore]
        ITreeItem Parent { get; set; }
    }
}
