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
