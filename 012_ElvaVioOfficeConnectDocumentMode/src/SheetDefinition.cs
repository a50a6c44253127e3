using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Class that represents the sheet definition and the functions
    /// available for the definition. 
    /// </summary>
    /// <typeparam name="TPart">The part type.</typeparam>
    public abstract class SheetDefinition<TPart> : ISheetDefinition where TPart : Part
    {
        /// <summary>
        /// Gets the name of a definition.
        /// </summary>
        public abstract string ElementName { get; }

        /// <summary>
        /// Dictionary containing location and part information.
        /// </summary>
        private readonly Dictionary<LocationInfoIdentity, Dictionary<Location, TPart>> parts
            = new Dictionary<LocationInfoIdentity, Dictionary<Location, TPart>>();
        
        /// <summary>
        /// Gets a flag indicating whether there are any <see cref="Part"/> instances
        /// associated with the definition.
        /// </summary>
        public bool HasParts => this.parts.Values.Any(p => p.Count > 0);

        /// <summary>
        /// Gets the current count of all the parts that exist.
        /// </summary>
        protected int PartCount => this.parts.Sum(p => p.Value.Count);

        /// <summary>
        /// Adds a part to the location or if it exists, replaces the part and unassociates
        /// it from the location.
        /// </summary>
        /// <param name="location">Adds a part to this location.</param>
        /// <param name="part">Part to add to the location.</param>
        protected void AddOrUpdatePart(Location location, TPart part)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            // This records whether the location already had a part, so the event is not subscribed
            // twice for the same slot.
            bool isLocationPresent = false;
            // Check if there is an existing part for the specified location.
            if (this.parts.TryGetValue(location.LocationInfo.TargetIdentity, out var locationParts))
            {
                isLocationPresent = locationParts.TryGetValue(location, out var existingPart);
                if (isLocationPresent && !ReferenceEquals(existingPart, part))
                {
                    existingPart.PartLocationChanged -= this.PartLocationChanged;
                    isLocationPresent = false;
                }
                // An existing part at this location is overwritten; a different part is detached
                // from the event above.
                locationParts[location] = part;
            }
            else
            {
                // Add the part to the location.
                this.parts[location.LocationInfo.TargetIdentity] = new Dictionary<Location, TPart>
                {
                    { location, part }
                };
            }
            
            // Attach to the part's LocationChanged event.
            // Do this only if this is a new part. The part's location may be changed externally,
            // so there is no need to attach these events for updated parts (the part's LocationChanged
            // event is already attached in those cases).
            if (!isLocationPresent)
            {
                // Through this subscription the definition re-keys the part when its location
                // changes.
                part.PartLocationChanged += this.PartLocationChanged;
            }
        }

        /// <summary>
        /// Adds a part to the location. Throws an exception if the location is already specified.
        /// </summary>
        /// <param name="location">Adds a part to this location.</param>
        /// <param name="part">Part to add to the location.</param>
        protected void AddPart(Location location, TPart part)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            // Check if there is an existing part for the specified location.
            if (this.parts.TryGetValue(location.LocationInfo.TargetIdentity, out var locationParts))
            {
                if (locationParts.ContainsKey(location))
                {
                    throw new InvalidOperationException("A part already exists in the specified location");
                }

                locationParts[location] = part;
            }
            else
            {
                // Add the part to the location.
                this.parts[location.LocationInfo.TargetIdentity] = new Dictionary<Location, TPart>
                {
                    { location, part }
                };
            }
     
            // Attach to the part's LocationChanged event.
            part.PartLocationChanged += this.PartLocationChanged;
        }

        /// <summary>
        /// Removes the part from the specified <paramref name="location"/>.
        /// </summary>
        /// <param name="location">Removes the part from this location.</param>
        /// <returns>True, if the part was found and successfully removed; otherwise, false.</returns>
        public virtual bool RemovePart(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (this.parts.TryGetValue(location.LocationInfo.TargetIdentity, out var locationParts))
            {
                if (locationParts.TryGetValue(location, out TPart part))
                {
                    // Detach from the part's LocationChanged event.
                    part.PartLocationChanged -= this.PartLocationChanged;
                    if (locationParts.Remove(location))
                    {
                        if (locationParts.Count == 0)
                        {
                            // An identity with no parts left is dropped, so HasParts stays false
                            // once the last part is gone.
                            this.parts.Remove(location.LocationInfo.TargetIdentity);
                        }
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Removes all parts from the sheet.
        /// </summary>
        public void RemoveAllParts()
        {
            // Detach from each part's LocationChanged event.
            foreach (var part in this.GetParts())
            {
                part.PartLocationChanged -= this.PartLocationChanged;
            }
            // Handlers are detached first so removed parts no longer notify this definition.
            this.parts.Clear();
        }

        /// <summary>
        /// Gets the part at the specified location.
        /// </summary>
        /// <param name="location">Location specifier.</param>
        /// <returns>Parts collection.</returns>
        public TPart GetPart(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (this.parts.TryGetValue(location.LocationInfo.TargetIdentity, out var locationParts)
                && locationParts.TryGetValue(location, out TPart locationPart))
            {
                return locationPart;
            }
            
             // A missing location returns the default, which is null for a part type, and does not
             // throw.
             return default(TPart);
        }

        /// <summary>
        /// Gets all parts of a specified identity.
        /// </summary>
        /// <param name="identity">Identity specifier.</param>
        /// <returns>Parts collection.</returns>
        public IEnumerable<TPart> GetParts(LocationInfoIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            if (!this.parts.TryGetValue(identity, out var locationParts))
            {
                return Enumerable.Empty<TPart>();
            }

            IEnumerable<TPart> partValues = locationParts.Values;
            // This returns the live value collection, so changing the definition while enumerating
            // it will fail.
            return partValues;
        }
        
        /// <summary>
        /// Gets all parts.
        /// </summary>
        /// <returns>Parts collection.</returns>
        public IEnumerable<TPart> GetParts()
        {
            // The enumeration is lazy and reads the current dictionaries each time it is iterated.
            return this.parts.SelectMany(p => p.Value.Values);
        }

        /// <summary>
        /// Performs a deep clone of a sheet definition.
        /// </summary>
        /// <returns>Deep cloned object.</returns>
        public abstract ISheetDefinition DeepClone();

        #region IXmlSerializable implementation

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        
        /// <summary>
        /// Parse given items from XML. Inherited types should override this function or overload GetParts function.
        /// </summary>
        /// <param name="reader">XML document.</param>
        public virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();

            // skip whitespace
            reader.MoveToContent();

            // Only a parts element as the first child is read; anything else is skipped, leaving
            // the definition without parts.
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "parts")
            {
                ReadPartsXml(reader);
            }
            else
            {
                reader.Skip();
            }
        }

        /// <summary>
        /// Store items into XML writer. Inherited types should override this function or overload GetParts function.
        /// </summary>
        /// <param name="writer">XML document.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            WritePartsXml(writer);
        }

        #region Helpers

        private void WritePartsXml(XmlWriter writer)
        {
            writer.WriteStartElement("parts");
            foreach (var part in this.GetParts())
            {
                writer.WriteStartElement(part.ElementName);
                part.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void ReadPartsXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();

            // skip whitespace
            reader.MoveToContent();

            while (reader.NodeType != XmlNodeType.EndElement &&
                   reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var part = DocumentDefinitionAccessor.DocumentDefinitionProvider.CreatePart(new StringIdentity(reader.Name));
                    if (part == null)
                    {
                        throw new InvalidOperationException("Document definition provider couldn't create a part for " + reader.Name);
                    }
                    part.ReadXml(reader);
                    // The part is keyed by the location it read from XML; a part with no Location
                    // element fails here on the null check.
                    this.AddOrUpdatePart(part.Location, (TPart)part);
                }
                else
                {
                    reader.Skip();
                }
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        #endregion Helpers
        #endregion IXmlSerializable implementation

        /// <summary>
        /// Evented function to handle a location changed notification.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void PartLocationChanged(object sender, PartLocationChangedEventArgs e)
        {
            // The part is found under its old location, because the dictionary key has not changed
            // yet.
            if (this.parts.TryGetValue(e.OriginalLocation.LocationInfo.TargetIdentity, out var locationParts)
                && locationParts.TryGetValue(e.OriginalLocation, out var locationPart))
            {
                // Detach from the part's LocationChanged event.
                locationPart.PartLocationChanged -= this.PartLocationChanged;
                // An identity left with no locations stays as an empty entry here, unlike after
                // RemovePart.
                locationParts.Remove(e.OriginalLocation);
            }
            // The part we receive from the LocationChanged event is the same part which is already
            // in the dictionary by reference, hence there is no need to re-add the part here explicitly.
            // We add the part here just for the clarity of intent.
            AddOrUpdatePart(e.Part.Location, (TPart)e.Part);
        }
    }
}
