namespace ElvaVio.Planning.Client
{
    using System.Collections.Generic;

    /// <summary>
    /// Descrbes a request supporting filters on ids.
    /// </summary>
    public interface IFilterableRequest
    {
        /// <summary>
        /// Gets the ids this object is already configured to return.
        /// </summary>
        IEnumerable<string> FilteredIds { get; }

        /// <summary>
        /// Incorporates a filter on the id of the object this query will return.
        /// </summary>
        /// <param name="id">Object key to be included.</param>
        void ApplyFilter(string id);

        /// <summary>
        /// Incorporates a filter on the id of the object this query will return.
        /// </summary>
        /// <param name="ids">Object keys to be included.</param>
        void ApplyFilter(IEnumerable<string> ids);
    }
}
