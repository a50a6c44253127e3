using ElvaVio.Common;
using System.Text.Json.Serialization;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// An implementation of <see cref="ISearchItem" /> where Id represents an <see cref="Identity"/>.
    /// </summary>
    public class IdentitySearchItem : ISearchItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdentitySearchItem"/> class. The item can be
        /// chosen when its identity is a report element identity.
        /// </summary>
        public IdentitySearchItem(Identity identity, int id, string name, string description, ISearchItem parent)
        {
            this.Identity = identity;
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Parent = parent;
            this.IsSelectable = identity is ReportElementIdentity;
        }

        /// <summary>
        /// The unique identifier of the report element.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The name of the report element, will be null if the report element is a folder.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The description of the report element, will be null if the report element is a folder.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Whether the search item identity can be chosen as a valid value.
        /// </summary>
        public bool IsSelectable { get; }

        /// <summary>
        /// The default group that this item should be selected under.
        /// </summary>
        public ISearchItem Parent { get; set; }

        /// <summary>
        /// Report element identity which is hidden from json serialization.
        /// </summary>
        [JsonIgnore]
        public Identity Identity { get; }
    }
}
