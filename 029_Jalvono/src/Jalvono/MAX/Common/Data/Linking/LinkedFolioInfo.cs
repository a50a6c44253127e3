namespace Jalvono.MAX.Common.Data.Linking
{
    using System;
    using System.Collections.Generic;
    using Jalvono.MAX.Common.Data;

    /// <summary>
    /// This is a host structure to contain all information for model and folio links including origin
    /// and destination and the metadata associated with both links or block and a host folio and
    /// information about the origin folio.
    /// </summary>
    [Serializable]
    public class LinkedFolioInfo : ICloneable
    {
        /// <summary>
        /// The id of the linked folio/model information.
        /// </summary>
        public System.Guid MyId = System.Guid.NewGuid();

        /// <summary>
        /// The header for the source folio/model.
        /// </summary>
        public LibraryObjectHeader MyHeader;

        /// <summary>
        /// The password for the workbook in the source folio/model for links.
        /// </summary>
        public string MyPassword = string.Empty;

        /// <summary>
        /// All the source links.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public List<SourceLinkDetailBase> SourceLinks = new List<SourceLinkDetailBase>();

        /// <summary>
        /// THis is hack to deal with issues with xml and binary serialization.
        /// </summary>
        private SourceLinkDetailBase[] binarySerializationOnlyPLs = null;

        /// <summary>
        /// THis is hack to deal with issues with xml and binary serialization.
        /// </summary>
        private DestinationLinkDetailBase[] binarySerializationOnlySLs = null;

        /// <summary>
        /// All the dest links.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public List<DestinationLinkDetailBase> DestinationLinks = new List<DestinationLinkDetailBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkedFolioInfo"/> class.
        /// </summary>
        public LinkedFolioInfo() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkedFolioInfo"/> class.
        /// </summary>
        /// <param name="copy">Deep copy instructor.</param>
        public LinkedFolioInfo(LinkedFolioInfo copy)
        {
            // The id is kept, so a clone compares Equal and is treated as the same folio link.
            this.MyId = copy.MyId;
            // The header is deep-copied; a null header would be passed on to the
            // LibraryObjectHeader copy constructor.
            this.MyHeader = new LibraryObjectHeader(copy.MyHeader);
            this.MyPassword = copy.MyPassword;

            this.SourceLinks = Utilities.CloneList<SourceLinkDetailBase>(copy.SourceLinks);
            this.DestinationLinks = Utilities.CloneList<DestinationLinkDetailBase>(copy.DestinationLinks);
        }

        /// <summary>
        /// This is a hack to work around binarySerializaion limitations with List(T).
        /// </summary>
        /// <param name="context">The context to be used in serialization.</param>
        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Both lists are NonSerialized, so binary serialization reads these arrays instead.
            this.binarySerializationOnlyPLs = this.SourceLinks.ToArray();
            this.binarySerializationOnlySLs = this.DestinationLinks.ToArray();
        }

        /// <summary>
        /// This is a hack to work around binarySerializaion limitations with List(T).
        /// </summary>
        /// <param name="context">The context to be used in serialization.</param>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Each list is restored only if its array was present, otherwise the empty initializer
            // list stays.
            if (this.binarySerializationOnlyPLs != null)
            {
                this.SourceLinks = new List<SourceLinkDetailBase>(this.binarySerializationOnlyPLs);
            }

            if (this.binarySerializationOnlySLs != null)
            {
                this.DestinationLinks = new List<DestinationLinkDetailBase>(this.binarySerializationOnlySLs);
            }

            this.binarySerializationOnlyPLs = null;
            this.binarySerializationOnlySLs = null;
        }

        /// <summary>
        /// This is a special function to allow structure serialization.
        /// </summary>
        public SourceLinkDetailBase[] MyXMLSerOnlyPLs
        {
            get
            {
                return this.SourceLinks.ToArray();
            }

            set
            {
                this.SourceLinks = new List<SourceLinkDetailBase>(value);
            }
        }

        /// <summary>
        /// This is a special function to allow structure serialization.
        /// </summary>
        public DestinationLinkDetailBase[] MyXMLSerOnlySLs
        {
            get
            {
                return this.DestinationLinks.ToArray();
            }

            set
            {
                this.DestinationLinks = new List<DestinationLinkDetailBase>(value);
            }
        }

        /// <summary>
        /// This checks the equality of the object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>Returns true if they are equal.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as LinkedFolioInfo;
            if (other == null)
            {
                return false;
            }

            if (!this.MyId.Equals(other.MyId))
            {
                return false;
            }

            // MyHeader must be non-null here, or this call throws.
            if (!this.MyHeader.SpecialEquals(other.MyHeader))
            {
                return false;
            }

            // A null password throws here; the default is empty.
            if (!this.MyPassword.Equals(other.MyPassword))
            {
                return false;
            }

            if (!Utilities.CheckEquals<SourceLinkDetailBase>(this.SourceLinks, other.SourceLinks))
            {
                return false;
            }

            if (!Utilities.CheckEquals<DestinationLinkDetailBase>(this.DestinationLinks, other.DestinationLinks))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Since this is not immutable, it just uses the base implementation.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// This clones the object.
        /// </summary>
        /// <returns>The cloned object.</returns>
        public object Clone()
        {
            return new LinkedFolioInfo(this);
        }
    }
}
