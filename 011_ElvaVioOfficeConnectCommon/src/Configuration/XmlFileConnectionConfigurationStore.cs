namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.IO;
    using System.Xml;
    using ElvaVio.Common;
    using ElvaVio.Connection;

    /// <summary>
    /// A connection configuration store for retrieving and saving the connection configuration to an XML file.
    /// If the file does not exist, an 'empty' <see cref="ConnectionInfoCollection"/> is returned and the file is checked 
    /// if it contains any connections.
    /// 
    /// Errors while retrieving the XML document/file or querying elements will be logged.
    /// </summary>
    public class XmlFileConnectionConfigurationStore : IConnectionConfigurationStore
    {
        private readonly string filePath;
        /// <summary>
        /// Serializes writes within this instance only. Other instances or processes on the same
        /// file are not locked.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileConnectionConfigurationStore"/> class.
        /// </summary>        
        /// <param name="filePath">The path with the name of the file representing the store.</param>
        public XmlFileConnectionConfigurationStore(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(filePath));
            }

            this.filePath = filePath;
        }

        /// <inheritdoc/>
        public bool RemoveUnmanagedConnections => false;

        /// <summary>
        /// Gets all the connections from an XML file.
        /// </summary>
        /// <returns>A <see cref="ConnectionInfoCollection"/> representing the collection of connections.</returns>
        public ConnectionInfoCollection LoadConnections()
        {
            // MinValue returns any readable file whose LastModified is after MinValue.
            return this.LoadConnections(DateTime.MinValue);
        }

        /// <summary>
        /// Gets all the connections from an XML file.
        /// </summary>
        /// <returns>A <see cref="ConnectionInfoCollection"/> representing the collection of connections.</returns>
        public ConnectionInfoCollection LoadConnections(DateTime lastUpdatedDate)
        {
            ConnectionInfoCollection connections = null;

            if (File.Exists(this.filePath))
            {
                try
                {
                    connections = Xml.DeserializeData<ConnectionInfoCollection>(this.filePath);
                }
                catch (Exception ex) when (ex is XmlException || ex is XmlFormatException || ex is InvalidOperationException)
                {
                    Logger.LogException(ex, "Error loading connections.config");
                }

                // The comparison is strictly greater than. A file exactly as old as
                // lastUpdatedDate counts as having nothing new.
                if (connections != null && connections.LastModified > lastUpdatedDate)
                {
                    return connections;
                }
            }

            // Return new collection (instead of null) when serialization fails or the file is not present
            return new ConnectionInfoCollection();
        }

        /// <summary>
        /// Saves the connections to an XML file.
        /// It will also update the XML file's LastModified data timestamp.
        /// </summary>
        ////<param name="connections">The collection of connections to save.</param>
        public void SaveConnections(ConnectionInfoCollection connections)
        {
            int tries = 0;
            bool gotThere = false;

            do
            {
                try
                {
                    lock (this.syncRoot)
                    {
                        // We specify a boolean flag 'true' so the LastModified date will only be updated in case there actually have been changes in the collection
                        Xml.SerializeData(this.filePath, connections, true);
                        gotThere = true;
                    }
                }
                catch (IOException e)
                {
                    // IOException is retried with no delay between attempts. The fifth failure is
                    // rethrown as ProductConfigurationException, and other exceptions are not
                    // retried.
                    if (++tries > 4)
                    {
                        throw new ProductConfigurationException("An error occurred while trying to save connections configuration data.", e);
                    }
                }
            }
            while (!gotThere);
        }
    }
}
