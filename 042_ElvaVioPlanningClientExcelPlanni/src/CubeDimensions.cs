namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Represents the collection of cube dimensions.
    /// </summary>
    [XmlRoot("cube-dims")]
    public sealed class CubeDimensions : IXmlSerializable
    {
        /// <summary>
        /// Matches the XmlRoot name on the class, which is the name ReadXml checks.
        /// </summary>
        private const string RootElementName = "cube-dims";

        private const string XDimensionId = "x-dim-id";
        private const string YDimensionId = "y-dim-id";
        private const string CubeDimensionCollectionName = "cube-dim";
        /// <summary>
        /// Vertical ids are stored as one comma-joined attribute, e.g. ["3","7"] becomes "3,7". An
        /// id that contains a comma would read back as two ids.
        /// </summary>
        private const char dimensionListDelimiter = ',';

        /// <summary>
        /// Gets or sets the horizontal dimension identifier.
        /// </summary>
        public string HorizontalDimensionId { get; private set; }

        /// <summary>
        /// Gets or sets the vertical dimension identifier.
        /// </summary>
        public IEnumerable<string> VerticalDimensionIds { get; private set; }

        /// <summary>
        /// Gets the cube dimensions.
        /// </summary>
        /// <value>The dimensions.</value>
        public Collection<CubeDimension> Dimensions { get; private set; } = new Collection<CubeDimension>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimensions"/> class.
        /// </summary>
        public CubeDimensions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimensions"/> class.
        /// </summary>
        /// <param name="horizontalDimensionId">The horizontal dimension identifier.</param>
        /// <param name="verticalDimensionId">The vertical dimension identifier.</param>
        public CubeDimensions(string horizontalDimensionId, string verticalDimensionId) : this(horizontalDimensionId, new string[] { verticalDimensionId })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimensions"/> class.
        /// </summary>
        /// <param name="horizontalDimensionId">The horizontal dimension identifier.</param>
        /// <param name="verticalDimensionIds">The vertical dimension ids.</param>
        public CubeDimensions(string horizontalDimensionId, IEnumerable<string> verticalDimensionIds)
        {
            HorizontalDimensionId = horizontalDimensionId;
            // The given sequence is kept as it is, not copied.
            VerticalDimensionIds = verticalDimensionIds;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimensions"/> class.
        /// </summary>
        /// <param name="horizontalDimensionId">The horizontal dimension identifier.</param>
        /// <param name="verticalDimensionIds">The vertical dimension ids.</param>
        /// <param name="cubeDimensions">The cube dimension list.</param>
        public CubeDimensions(string horizontalDimensionId, IEnumerable<string> verticalDimensionIds, IEnumerable<CubeDimension> cubeDimensions)
            : this(horizontalDimensionId, verticalDimensionIds)
        {
            if (cubeDimensions == null)
            {
                throw new ArgumentNullException("cubeDimensions");
            }

            // ToList copies the given dimensions, so later changes to the source sequence do not
            // reach this collection.
            Dimensions = new Collection<CubeDimension>(cubeDimensions.ToList());
        }

        #region IXmlSerializable implementation
        /// <summary>
        /// This method is reserved and should not be used.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Initializes new instance of the <see cref="CubeDimensions"/> from the specified <see cref="XElement"/>.
        /// </summary>
        public static CubeDimensions FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            var cubeDimensions = new CubeDimensions();
            InitializeFromXElement(cubeDimensions, element);
            return cubeDimensions;
        }

        /// <summary>
        /// Reads object from xml.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            var element = XNode.ReadFrom(reader) as XElement;
            XmlExtensions.AssertName(element, RootElementName);
            InitializeFromXElement(this, element);
        }

        /// <summary>
        /// Writes object as xml.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (!string.IsNullOrEmpty(HorizontalDimensionId))
            {
                writer.WriteAttributeString(XDimensionId, HorizontalDimensionId);
            }

            // The attribute is omitted when there are no vertical ids. Reading then leaves
            // VerticalDimensionIds unset.
            if (VerticalDimensionIds?.Any() == true)
            {
                writer.WriteAttributeString(YDimensionId, string.Join(dimensionListDelimiter.ToString(), VerticalDimensionIds));
            }

            foreach (var cubeDimension in Dimensions)
            {
                // The Dates dimension is never written, so it does not survive a round trip
                // through XML.
                if (cubeDimension.Id != (int)CubeDimensionType.Dates)
                {
                    // Each dimension gets its own cube-dim element, which is the name
                    // CubeDimension.ReadXml checks.
                    writer.WriteStartElement(CubeDimensionCollectionName);
                    cubeDimension.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }
        #endregion // IXmlSerializable implementation

        #region Private Methods
        /// <summary>
        /// Initializes the specified cube dimension from <see cref="XElement"/>.
        /// </summary>
        private static void InitializeFromXElement(CubeDimensions dimensionCollection, XElement element)
        {
            dimensionCollection.HorizontalDimensionId = element.Attribute(XDimensionId)?.Value;
            var ids = element.Attribute(YDimensionId)?.Value;
            if (!string.IsNullOrEmpty(ids))
            {
                // Empty segments are kept, so "3,,7" yields three ids with an empty one in the
                // middle.
                dimensionCollection.VerticalDimensionIds = ids.Split(dimensionListDelimiter);
            }
            // Unlike CubeDimension, the dimension list here is replaced on every read instead of
            // appended to.
            dimensionCollection.Dimensions = new Collection<CubeDimension>(element.Elements(CubeDimensionCollectionName).Select(CubeDimension.FromXElement).ToList());
        }

        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes((VerticalDimensionIds ?? Enumerable.Empty<string>()).Concat(new string[] { HorizontalDimensionId }));
        }

        public override bool Equals(object obj)
        {
            var other = obj as CubeDimensions;
            // Vertical ids and dimensions are compared in order, so the same items in a different
            // order are not equal.
            return other != null
                   && string.Equals(HorizontalDimensionId, other.HorizontalDimensionId, StringComparison.Ordinal)
                   && (VerticalDimensionIds ?? Enumerable.Empty<string>()).SequenceEqual(other.VerticalDimensionIds ?? Enumerable.Empty<string>())
                   && ((Dimensions == null && other.Dimensions == null) || Dimensions.SequenceEqual(other.Dimensions));
        }
        #endregion // Private Methods
    }
}
