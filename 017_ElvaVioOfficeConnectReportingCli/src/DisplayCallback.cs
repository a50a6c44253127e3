/*
 * Pairs an id and a display name with an async action that yields a T. JSON serialization includes
 * only the id and name, because the action is marked to be ignored.
 */
using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class DisplayCallback<T>
    {
        public DisplayCallback(string id, string displayName, Func<Task<T>> action)
        {
            this.Id = Throw.IfNull(id, nameof(id));
            // The display name must also be non-empty, while the id is only checked for null.
            this.DisplayName = Throw.IfNullOrEmpty(displayName, nameof(displayName));
            this.Action = Throw.IfNull(action, nameof(action));
        }

        public string Id { get; }

        public string DisplayName { get; }

        [JsonIgnore]
        public Func<Task<T>> Action { get; }
    }
}
