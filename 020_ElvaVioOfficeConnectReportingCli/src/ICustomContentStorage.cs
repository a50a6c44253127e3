namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    ///     Provides client-side access to host document's custom content.
    /// </summary>
    /// <typeparam name="TKey">
    ///     Specifies type of content id.
    /// </typeparam>
    public interface ICustomContentStorage<TKey>
    {
        /// <summary>
        ///     Gets host document's custom content by id.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <returns>Content.</returns>
        string GetContent(TKey id);

        /// <summary>
        ///     Gets host document's custom content by id.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <returns>Content.</returns>
        System.Threading.Tasks.Task<string> GetContentAsync(TKey id);

        /// <summary>
        ///     Determines whether host document's custom content with specified id exists.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <returns>Pass <c>true</c> if content exists, otherwise pass <c>false</c>.</returns>
        bool Contains(TKey id);

        /// <summary>
        ///     Determines whether host document's custom content with specified id exists.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <returns>Pass <c>true</c> if content exists, otherwise pass <c>false</c>.</returns>
        System.Threading.Tasks.Task<bool> ContainsAsync(TKey id);

        /// <summary>
        ///     Finds specified content in host document.
        /// </summary>
        /// <param name="query">Query to find.</param>
        /// <returns>Returns results of content search.</returns>
        CustomContentStorageFindResult<TKey> Find(string query);

        /// <summary>
        ///     Finds specified content in host document.
        /// </summary>
        /// <param name="query">Query to find.</param>
        /// <returns>Returns results of content search.</returns>
        System.Threading.Tasks.Task<CustomContentStorageFindResult<TKey>> FindAsync(string query);

        /// <summary>
        ///     Adds content to a host document.
        /// </summary>
        /// <param name="content">Content to be added.</param>
        /// <returns>Id of newly added content.</returns>
        TKey Add(string content);

        /// <summary>
        ///     Adds content to a host document.
        /// </summary>
        /// <param name="content">Content to be added.</param>
        /// <returns>Id of newly added content.</returns>
        System.Threading.Tasks.Task<TKey> AddAsync(string content);

        /// <summary>
        ///     Removes specified content from host document.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <returns>
        ///     <c>true</c> if the content is deleted successfully
        ///     <c>false</c> if the content is not found
        /// </returns>
        bool Delete(TKey id);

        /// <summary>
        ///     Removes specified content from host document.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <returns>
        ///     <c>true</c> if the content is deleted successfully
        ///     <c>false</c> if the content is not found
        /// </returns>
        System.Threading.Tasks.Task<bool> DeleteAsync(TKey id);

        /// <summary>
        ///     Update specified content from host document.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <param name="content">Content.</param>
        /// <returns>
        ///     <c>true</c> if the content is updated successfully
        ///     <c>false</c> if the content is not found
        /// </returns>
        bool Update(TKey id, string content);

        /// <summary>
        ///     Update specified content from host document.
        /// </summary>
        /// <param name="id">Content id.</param>
        /// <param name="content">Content.</param>
        /// <returns>
        ///     <c>true</c> if the content is updated successfully
        ///     <c>false</c> if the content is not found
        /// </returns>
        System.Threading.Tasks.Task<bool> UpdateAsync(TKey id, string content);
    }
}
