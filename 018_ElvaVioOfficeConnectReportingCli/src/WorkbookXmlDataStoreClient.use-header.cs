using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Provides access to store data as xml on the current Excel workbook.
    /// </summary>
    /// <typeparam name="TKey">Key used to uniquely identify the online storage.</typeparam>
    /// <typeparam name="TValue">Type of the data to store on the content.</typeparam>
    public class WorkbookXmlDataStoreClient<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields |
                  DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] TKey, TValue> : IDataStoreClient<TValue>
          where TValue : class, IXmlSerializable, new()
    {
        #region Constructor

        /// <summary>
        /// Creates and instance of the <see cref="WorkbookXmlDataStoreClient{TKey, TValue}"/>.
        /// </summary>
        /// <param name="customContentStorage">Instance used to access the custom xml parts storage on the online data store.</param>
        /// <param name="workbookPropertiesClient">An instance to access the current workbooks custom properties.</param>
        public WorkbookXmlDataStoreClient(ICustomContentStorage<TKey> customContentStorage, ICustomPropertiesClient workbookPropertiesClient)
        {
            // Both dependencies are required; every public member reads the part id through the
            // properties client and then calls the storage.
            this.customContentStorage = Throw.IfNull(customContentStorage, nameof(customContentStorage));
            this.workbookPropertiesClient = Throw.IfNull(workbookPropertiesClient, nameof(workbookPropertiesClient));
        }

        /// <summary>
        /// Creates and instance of the WorkbookXmlDataStoreClient.
        /// </summary>
        /// <param name="customContentStorage">Instance used to access the custom xml parts storage on the online data store.</param>
        /// <param name="workbookPropertiesClient">An instance to access the current workbooks custom properties.</param>
        /// <param name="query">A string with an xml query to search for custom content on customContentStorage.</param>
        public WorkbookXmlDataStoreClient(ICustomContentStorage<TKey> customContentStorage, ICustomPropertiesClient workbookPropertiesClient, string query)
            :this(customContentStorage, workbookPropertiesClient)
        {
            // This overload makes the root-element search in GetContentAsync possible; with the
            // shorter constructor the query stays null and that search is skipped.
            this.query = Throw.IfNullOrEmpty(query, nameof(query));
        }
        #endregion Constructor

        #region IDataStoreClient<TValue> Members

        /// <summary>
        /// Stores specified instance of <typeparamref name="TValue"/> asynchronously
        /// </summary>
        /// <param name="content">The instance to store.</param>
        public async Task StoreContentAsync(TValue content)
        {
            Throw.IfNull(content, nameof(content));

            // The content is serialized to a string first because the storage accepts only XML
            // text.
            using (var contentStream = new StringWriter())
            {
                Xml.SerializeData(contentStream, content);

                var xmlString = contentStream.ToString();

                // try to read the part id from workbook properties
                var customContentId = await workbookPropertiesClient.GetValueAsync<TKey>(CustomPropertyNames.CustomXmlPartId).ConfigureAwait(false);

                // The stored part id decides between update and add; if the property is missing or
                // points to a part that no longer exists, a new part is added.
                if (await customContentStorage.ContainsAsync(customContentId).ConfigureAwait(false))
                {
                    await
                        customContentStorage.UpdateAsync(customContentId, xmlString).ConfigureAwait(false);
                    Logger.WriteVerbose($"Custom xml part with id {customContentId} was updated");
                }
                else
                {
                    // The new id must be written back to the workbook properties, otherwise the
                    // next call would not find this part and would add another one.
                    customContentId = await customContentStorage.AddAsync(xmlString).ConfigureAwait(false);
                    await workbookPropertiesClient.SetValueAsync(CustomPropertyNames.CustomXmlPartId, customContentId).ConfigureAwait(false);
                    Logger.WriteVerbose($"Custom xml part with id {customContentId} added");
                }
            }
        }

        /// <summary>
        /// Stores specified instance of <typeparamref name="TValue"/> asynchronously
        /// </summary>
        /// <param name="content">The instance to store.</param>
        public void StoreContent(TValue content)
        {
            // Blocks on the async call; ConfigureAwait(false) in the async path keeps it from
            // needing the calling context to finish.
            StoreContentAsync(content).GetAwaiter().GetResult();
        }


        /// <summary>
        /// Gets an instance of <typeparamref name="TValue"/> on the current workbook, if the instance exists.
        /// </summary>
        /// <returns>An instance of <typeparamref name="TValue"/></returns>
        public async Task<TValue> GetContentAsync()
        {
            // Read the PartId from the workbook properties
            var partIdFromProperty = await workbookPropertiesClient.GetValueAsync<TKey>(CustomPropertyNames.CustomXmlPartId).ConfigureAwait(false);
            Logger.WriteVerbose("Getting content for workbook custom xml part id {0}", partIdFromProperty);

            // Set only when the part was located by the query search, so the id is written back
            // just in that case.
            var found = false;

            // If the PartId exists, get the content from that part
            var content = await customContentStorage.GetContentAsync(partIdFromProperty).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(content))
            {
                Logger.WriteVerbose("Found content for workbook in custom xml part id {0}", partIdFromProperty);
            }
            else
            {
                // The warning is logged only when no part id property was read, that is, when the
                // id equals the default of TKey.
                if (EqualityComparer<TKey>.Default.Equals(partIdFromProperty, default(TKey)))
                {
                    Logger.WriteWarning("Can't find content for workbook in custom xml part id {0}", partIdFromProperty);
                }

                // If it doesn't exist, search the workbook for the root element
                if (content == null)
                {
                    // The search falls back to the query only when the stored id gave null
                    // content; an empty string skips it.
                    if (!string.IsNullOrEmpty(query))
                    {
                        var result = await customContentStorage.FindAsync(query).ConfigureAwait(false);
                        content = result?.Content;
                        if (!string.IsNullOrEmpty(content))
                        {
                            // Keeps the key of the part found by the search so it can be saved as
                            // the workbook property after a successful deserialization.
                            partIdFromProperty = result.Key;
                            found = true;
                            Logger.WriteVerbose("Found content for workbook by searching for the \"document\" root element");
                        }
                        else
                        {
                            Logger.WriteWarning("Can't find content for workbook by searching for the \"document\" root element");
                        }
                    }
                }
            }

            // Both a missing part and an empty part give null rather than a deserialized default
            // instance.
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            using (var reader = new StringReader(content))
            {
                // And finally return the deserialized content
                var document = Xml.DeserializeData<TValue>(reader);
                if (document == null)
                {
                    return null;
                }

                Logger.WriteVerbose("Content found for the workbook");
                // The property is updated only after deserialization succeeds, so a found part
                // that does not deserialize never becomes the stored id.
                if (found)
                {
                    Logger.WriteInformation("Setting custom property '{0}' to '{1}'", CustomPropertyNames.CustomXmlPartId, partIdFromProperty);
                    await
                    workbookPropertiesClient.SetValueAsync(CustomPropertyNames.CustomXmlPartId, partIdFromProperty)
                        .ConfigureAwait(false);
                }

                return document;
            }
        }

        /// <summary>
        /// Gets an instance of <typeparamref name="TValue"/> on the current workbook, if that instance exists.
        /// </summary>
        /// <returns>An instance of <typeparamref name="TValue"/></returns>
        public TValue GetContent()
        {
            return GetContentAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Removes the instance of <typeparamref name="TValue"/> on the current workbook.
        /// </summary>
        public async Task RemoveContentAsync()
        {
            // get and remove the custom xml part
            var customXmlPartId =
                await workbookPropertiesClient.GetValueAsync<TKey>(CustomPropertyNames.CustomXmlPartId).ConfigureAwait(false);

            // The property is removed only when the delete reports success, so a failed delete
            // leaves the id in place for another try.
            if (await customContentStorage.DeleteAsync(customXmlPartId).ConfigureAwait(false))
            {
                // remove the custom property
                await workbookPropertiesClient.RemovePropertyAsync(CustomPropertyNames.CustomXmlPartId).ConfigureAwait(false);
                Logger.WriteVerbose($"Custom xml part id {customXmlPartId} removed from workbook properties.");
            }
        }

        /// <summary>
        /// Removes the instance of <typeparamref name="TValue"/> on the current workbook.
        /// </summary>
        public void RemoveContent()
        {
            RemoveContentAsync().GetAwaiter().GetResult();
        }
        #endregion IDataStoreClient<TValue> Members

        #region Fields

        private readonly ICustomContentStorage<TKey> customContentStorage;
        private readonly ICustomPropertiesClient workbookPropertiesClient;
        private readonly string query;

        #endregion Fields
    }
}
