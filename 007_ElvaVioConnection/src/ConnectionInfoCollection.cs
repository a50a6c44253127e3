/*
 * Holds connections keyed by their Guid id and reads or writes them as a "connections" XML
 * element. Add replaces an entry that has the same id or, failing that, the same exact name, and
 * keeps the old id when the match was by name. Synchronize merges another collection into this one
 * by case-insensitive name. ReadXml reads the root attributes first, then the child connections,
 * and then builds a default connection from any unrecognised root attributes. WriteXml stamps the
 * current UTC time into LastModified as it writes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Represents a collection of ConnectionInfo instances, which are keyed off of ConnectionInfo.Id.
    /// </summary>
    [XmlRoot("connections")]
    public class ConnectionInfoCollection : KeyedCollection<Guid, ConnectionInfo>, IXmlSerializable
    {
        #region Attribute and element names

        const string LastModifiedAttributeName = "lastModified"; 
        const string RequireConnectionSelectionAttributeName = "requireSelection";

        #endregion Attribute and element names

        /// <summary>
        /// Gets whether the collection has been modified.
        /// </summary>
        public bool HasBeenModified { get; private set; }

        /// <summary>
        /// Gets the last modified date.
        /// </summary>
        public DateTime LastModified { get; private set; }

        /// <summary>
        /// Returns whether a connection must be selected prior to querying data. If set to false, a default connection will be used.
        /// </summary>
        public bool RequireConnectionSelection { get; set; }

        /// <inheritdoc/>
        public new void Add(ConnectionInfo connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // idMatch is set only when the id lookup fails; in that case the incoming connection
            // must take the id of whatever connection matches it by name.
            bool idMatch = false;
            ConnectionInfo existingConnection;
            // Check if the connection exists already, trying by id first, then by name.
            if (this.Dictionary == null || !this.Dictionary.TryGetValue(connection.Id, out existingConnection) || existingConnection == null)
            {
                // This branch runs when the dictionary is null (for example, before any item is
                // added) or when no item has this id. It falls back to an ordinal, case-sensitive
                // name match.
                idMatch = true;
                // Since the keying is based off the Id, if a duplicate Id is found, it will have gotten overwritten.
                // To fix this, when the id of a new connection doesn't match the id of an existing connection by name, update the id of the new connection.
                existingConnection = this.FirstOrDefault(c => c.Name.Equals(connection.Name, StringComparison.Ordinal));
            }

            // The matched entry is removed so that the new connection takes its place. Example:
            // "Prod" is stored under id A, and another "Prod" arrives with id B; B is changed to
            // A, the old entry is removed, and the new one is stored under A.
            if (existingConnection != null)
            {
                if (idMatch)
                {
                    connection.UpdateId(existingConnection.Id);
                }

                this.Remove(existingConnection);
            }

            base.Add(connection);
        }

        /// <summary>
        /// Matches incoming connections to existing ones by name, ignoring case. A match gets the
        /// incoming name and a copy of its properties; an incoming connection with no match is
        /// added. When removeNonMatches is set, existing connections that nothing matched are
        /// dropped. RequireConnectionSelection is always taken from the incoming collection.
        /// </summary>
        public void Synchronize(ConnectionInfoCollection connections, bool removeNonMatches)
        {
            if (connections == null)
            {
                throw new ArgumentNullException("connections");
            }

            // ToDictionary throws if two existing connections have names that differ only in case.
            var existingConnections = this.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
            var allKeysVisited = new HashSet<string>();

            this.RequireConnectionSelection = connections.RequireConnectionSelection;

            foreach (ConnectionInfo connection in connections)
            {
                ConnectionInfo existingConnection;
                if (existingConnections.TryGetValue(connection.Name, out existingConnection))
                {
                    // This copies the incoming casing, so the case-sensitive allKeysVisited check
                    // below still finds renamed matches.
                    existingConnection.Name = connection.Name;
                    existingConnection.SetProperties(new ConnectionPropertyCollection(connection.Properties));
                }
                else
                {
                    // base.Add skips the id-or-name replacement in Add, so a duplicate id here
                    // throws, as KeyedCollection does.
                    base.Add(connection);
                }

                allKeysVisited.Add(connection.Name);
            }

            if (removeNonMatches)
            {
                // The loop runs over the dictionary snapshot rather than the collection itself, so
                // removing items inside it is safe.
                foreach (ConnectionInfo existingConnection in existingConnections.Values)
                {
                    if (!allKeysVisited.Contains(existingConnection.Name))
                    {
                        this.Remove(existingConnection);
                    }
                }
            }

        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The reader must be positioned on the root element. Recognised attributes set collection
        /// settings, and every other attribute except namespace declarations becomes a common
        /// property.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            var commonProperties = new ConnectionPropertyCollection();
            
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case LastModifiedAttributeName:
                        DateTime lastModified;
                        // A missing attribute leaves LastModified unchanged. An unparsable value
                        // falls back to the current UTC time.
                        this.LastModified = DateTime.TryParse(reader.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastModified) ? lastModified : DateTime.UtcNow;
                        break;
                    case RequireConnectionSelectionAttributeName:
                        bool requireSelection;
                        // An unparsable value reads as false, which matches WriteXml leaving the
                        // attribute out when the value is false.
                        this.RequireConnectionSelection = Boolean.TryParse(reader.Value, out requireSelection) && requireSelection;
                        break;
                    default:
                        // Namespace declarations are not connection properties.
                        if (reader.Prefix != "xmlns" && reader.Name != "xmlns")
                        {
                            commonProperties.Add(new ConnectionProperty(reader.Name, reader.Value));
                        }
                        break;
                }
            }

            // The reader moves back from the last attribute to the element so that IsEmptyElement
            // and ReadStartElement apply to the root.
            reader.MoveToElement();

            if (reader.IsEmptyElement)
            {
                // This returns before AddConnectionFromCommonProperties runs, so attributes on a
                // self-closing root create no default connection.
                reader.Skip();
                return;
            }
            
            reader.ReadStartElement();

            // The loop stops at the first node that is not a connectionInfo element, which is
            // normally the closing tag.
            while (reader.MoveToContent() == XmlNodeType.Element && string.CompareOrdinal(reader.Name, "connectionInfo") == 0)
            {
                var connection = new ConnectionInfo();
                connection.ReadXml(reader);
                base.Add(connection);
            }

            // Consumes the closing tag of the root element.
            reader.Read();
            this.AddConnectionFromCommonProperties(commonProperties);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // LastModified records the time of the last write, not of the last edit.
            this.LastModified = DateTime.UtcNow;
            writer.WriteAttributeString(LastModifiedAttributeName, this.LastModified.ToSimplePersistableString());

            // The attribute is written only when true, because reading treats a missing attribute
            // as false.
            if (this.RequireConnectionSelection)
            {
                writer.WriteAttributeString(RequireConnectionSelectionAttributeName, XmlConvert.ToString(this.RequireConnectionSelection));
            }

            foreach (ConnectionInfo connectionInfo in this)
            {
                connectionInfo.WriteXml(writer);
            }
        }

        #endregion IXmlSerializable

        /// <inheritdoc/>
        protected override Guid GetKeyForItem(ConnectionInfo item)
        {
            // The key is read from Id when the item is stored; Add may change a connection's id
            // before that happens.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return item.Id;
        }

        /// <summary>
        /// Creates a default connection from any attributes that are not known collection attributes.
        /// </summary>
        private void AddConnectionFromCommonProperties(ConnectionPropertyCollection commonProperties)
        {
            // With no leftover attributes, nothing is added and HasBeenModified is left as it was.
            if (commonProperties == null || commonProperties.Count == 0)
            {
                return;
            }

            string newConnectionName = Strings.DefaultNewConnectionName;
            // The existing-name check ignores case, while Add compares names ordinally, so
            // "default" and "Default" count as the same name here.
            bool existingDefaultConnection = this.Items.Any(existingConnection => existingConnection.Name.Equals(newConnectionName, StringComparison.OrdinalIgnoreCase));
            if (!existingDefaultConnection)
            {
                var properties = new ConnectionPropertyCollection();
                foreach (var commonProperty in commonProperties)
                {
                    properties.Add(new ConnectionProperty(commonProperty.Key, commonProperty.Value));
                }

                var defaultConnection = new ConnectionInfo(newConnectionName, properties);
                // Goes through this class's Add, so an existing connection with the same id or
                // exact name would be replaced.
                this.Add(defaultConnection);
            }

            // This is set whenever common properties exist, even when a default connection was
            // already present and nothing was added.
            this.HasBeenModified = true;
        }
    }
}
