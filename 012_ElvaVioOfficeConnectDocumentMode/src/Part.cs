using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Represents generic part model.
    /// </summary>
    public abstract class Part : IXmlSerializable, IDeepCloneable<Part>
    {
        /// <summary>
        /// Backing field.
        /// </summary>
        private Location location;

        /// <summary>
        /// Gets name of the part.
        /// </summary>
        public abstract string ElementName { get; }

        /// <summary>
        /// Deep clone internal function.
        /// </summary>
        /// <returns>Detached object.</returns>
        protected abstract Part DeepCloneInternal();

        /// <summary>
        /// Gets the part guid.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets the location object.
        /// </summary>
        public Location Location
        {
            // Reads never raise the change event; only the setter does.
            get => this.location;
            set
            {
                // A part cannot be detached by assigning null; every part keeps some location once
                // it has one.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // The old location is kept so listeners can find the part under its previous key
                // before it moves.
                var originalLocation = this.location;
                this.location = value;
                // The first assignment on a part built without a location raises nothing, so an
                // owner is told only about moves, never about the initial attach.
                if (originalLocation != null)
                {
                    // Raise the location changed if the part was already attached
                    // to a location previously.
                    this.OnPartLocationChanged(new PartLocationChangedEventArgs(originalLocation, this));
                }
            }
        }

        /// <summary>
        /// Occurs when the location of the part changes.
        /// </summary>
        internal event EventHandler<PartLocationChangedEventArgs> PartLocationChanged = delegate { };

        /// <summary>
        /// Initializes a new instance of the <see cref="Part"/> class.
        /// </summary>
        protected Part()
        {
            this.Id = Guid.NewGuid();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Part"/> class.
        /// </summary>
        /// <param name="location">A location.</param>
        protected Part(Location location)
            : this()
        {
            // This constructor sets the field directly, so no change event fires while the part is
            // being built.
            this.location = location ?? throw new ArgumentNullException(nameof(location));
        }

        /// <summary>
        /// Raises event when part location changed.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnPartLocationChanged(PartLocationChangedEventArgs e)
        {
            this.PartLocationChanged(this, e);
        }

        #region IXmlSerializable implementation

        /// <summary>
        /// Gets optional XML schema element used for the serialization.
        /// </summary>
        /// <returns>XML schema.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads part identifiers from the XML.
        /// </summary>
        /// <param name="reader">Source stream.</param>
        public virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToElement();
            // The Id is read before the element is consumed because attributes are only reachable
            // while the reader sits on the start tag.
            this.Id = reader.GetAttributeValue<Guid>("Id");
            // An empty element has no Location child, so the part keeps whatever location it had.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Only the first child is inspected; a Location element that is not the first child is
            // skipped along with it.
            reader.ReadStartElement();

            // skip whitespace
            reader.MoveToContent();
            // A Location child goes through the property setter, so reading into a part that
            // already has a location raises the change event.
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Location")
            {
                this.ReadLocationXml(reader);
            }
            else
            {
                reader.Skip();
            }
        }

        /// <summary>
        /// Writes part identifiers to the XML.
        /// </summary>
        /// <param name="writer">Destination stream.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }
            
            // The Id is written as an attribute, so it must come before any child element is
            // written.
            writer.WriteAttributeString("Id", XmlConvert.ToString(this.Id));
            
            this.WriteLocationXml(writer);
        }
        #endregion

        #region ICloneable implementation

        /// <summary>
        /// Creates a deep copy of the object.
        /// </summary>
        public Part DeepClone()
        {
            var part = this.DeepCloneInternal();
            // The clone keeps the source Id, so a part and its copy compare by the same
            // identifier.
            part.Id = this.Id;
            return part;
        }

        #endregion

        #region Helpers
        private void WriteLocationXml(XmlWriter writer)
        {
            ((LocationSerializer)this.Location)?.WriteXml(writer);
        }

        private void ReadLocationXml(XmlReader reader)
        {
            var serializer = new LocationSerializer();
            serializer.ReadXml(reader);
            this.Location = serializer.ToLocation();
        }
        #endregion Helpers
    }
}
