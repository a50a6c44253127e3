namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// View state.
    /// </summary>
    [XmlRoot("view-state")]
    public class ViewState : IXmlSerializable
    {
        /// <summary>
        /// Name of the root element.
        /// </summary>
        private const string RootElementName = "view-state";

        /// <summary>
        /// Name of the view state info element.
        /// </summary>
        private const string ViewStateInfoElementName = "persistent-view-state";

        /// <summary>
        /// View comparison element.
        /// </summary>
        private const string VersionsComparisionInfoElementName = "multi-version";

        /// <summary>
        /// Gets or sets the view state information.
        /// </summary>
        [XmlElement("persistent-view-state")]
        public ViewStateInfo ViewStateInfo { get; set; }

        /// <summary>
        /// Converts the view state object to xml.
        /// </summary>
        /// <returns>
        /// Returns an instance of <see cref="string"/>
        /// </returns>
        private string ToXml()
        {
            // Invariant culture keeps number formatting in the produced XML independent of the
            // user's regional settings.
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                var writerSettings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    ConformanceLevel = ConformanceLevel.Auto,
                    Indent = true
                };

                using (var writer = XmlWriter.Create(stringWriter, writerSettings))
                {
                    var serializer = new XmlSerializer(typeof(ViewState));
                    // Registering an empty prefix with an empty namespace stops the serializer
                    // adding the xsi and xsd declarations to the root element.
                    var emptyNamespaces = new XmlSerializerNamespaces();
                    emptyNamespaces.Add(string.Empty, string.Empty);

                    serializer.Serialize(writer, this, emptyNamespaces);
                    // Read before the writer is disposed, so output still buffered in the
                    // XmlWriter may be missing; Clone depends on this string being complete.
                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Creates an instance of the view state object from view xml.
        /// </summary>
        /// <param name="xml">The xml to convert to view state object.</param>
        /// <returns>Returns an instance of <see cref="ViewState"/></returns>
        public static ViewState FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                // An empty string is rejected too, though the exception type names only null.
                throw new ArgumentNullException(nameof(xml));
            }

            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                var serializer = new XmlSerializer(typeof(ViewState));

                return (ViewState)serializer.Deserialize(memoryStream);
            }
        }

        /// <summary>
        /// Creates a copy of this <see cref="ViewState"/>
        /// </summary>
        /// <returns>Returns an instance of <see cref="ViewState"/></returns>
        public ViewState Clone()
        {
            // Clone writes only ViewStateInfo; the multi-version data reaches the copy only
            // through whatever ViewStateInfo itself writes.
            return FromXml(this.ToXml());
        }

        /// <summary>
        /// This method always returns null.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads view state xml.
        /// </summary>
        /// <param name="reader">
        /// The xml reader.
        /// </param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();

            // A wrong root or an empty element is skipped with one Read, so the caller's reader
            // still moves past it and ViewStateInfo stays null.
            if (!reader.LocalName.Equals(RootElementName, StringComparison.Ordinal) || reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            VersionComparisonInfo versionsComparison = null;

            // Loops until the closing view-state tag; every branch must move the reader forward,
            // or this never ends.
            while (reader.NodeType != XmlNodeType.EndElement || !reader.LocalName.Equals(RootElementName, StringComparison.Ordinal))
            {
                switch (reader.LocalName)
                {
                    case ViewStateInfoElementName:
                        {
                            // ViewStateInfo.ReadXml is expected to consume its whole element so
                            // the loop moves on.
                            this.ViewStateInfo = new ViewStateInfo();
                            this.ViewStateInfo.ReadXml(reader);

                            var timeDimension = this.ViewStateInfo?.Time?.Calendar.TimeDimension;
                            if (timeDimension == null)
                            {
                                // continue and break both return to the loop test here; continue
                                // only skips adding the time dimension.
                                continue;
                            }

                            // -3 is the id of the time dimension.
                            var isAlreadyAdded = this.ViewStateInfo.CubeDimensions.Dimensions.Any(x => x.Id == -3);
                            if (isAlreadyAdded)
                            {
                                continue;
                            }

                            // The time dimension is added to the cube dimensions only once,
                            // detected by the id -3, so reading the same state again does not
                            // duplicate it.
                            this.ViewStateInfo.CubeDimensions.Dimensions.Add(this.ViewStateInfo.Time.Calendar.TimeDimension);
                            break;
                        }

                    case VersionsComparisionInfoElementName:
                        {
                            // Reads nested version comparison info element
                            versionsComparison = new VersionComparisonInfo();
                            // VersionComparisonInfo.ReadXml consumes the element; with several
                            // such elements, only the last one read is kept.
                            versionsComparison.ReadXml(reader);

                            break;
                        }

                    default:
                        reader.Read();
                        break;
                }
            }

            // The versions read from the nested version comparison element are applied to the view state information
            if (versionsComparison != null)
            {
                this.ViewStateInfo?.SetVersionComparisonInfo(versionsComparison);
            }

            // Consumes the closing view-state tag so the caller's reader is positioned after this
            // element.
            reader.Read();
        }

        /// <summary>
        /// Writes view state xml.
        /// </summary>
        /// <param name="writer">
        /// The xml writer.
        /// </param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (this.ViewStateInfo != null)
            {
                // The root element itself is written by XmlSerializer; only the child is written
                // here. No multi-version element is written at this level.
                writer.WriteStartElement(ViewStateInfoElementName);
                this.ViewStateInfo.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Get hash code.
        /// </summary>
        /// <returns>
        /// Returns an instance of <see cref="int"/>
        /// </returns>
        public override int GetHashCode()
        {
            // Reference-based hash while Equals compares content, so equal instances may hash
            // differently in hash-based collections.
            return base.GetHashCode();
        }

        /// <summary>
        /// Provides custom equals method implementation.
        /// </summary>
        /// <param name="obj">
        /// The object to compare.
        /// </param>
        /// <returns>
        /// Returns result of comparison <see cref="bool"/>
        /// </returns>
        public override bool Equals(object obj)
        {
            var viewState = obj as ViewState;
            return viewState != null && (this.ViewStateInfo == null ? viewState.ViewStateInfo == null : this.ViewStateInfo.Equals(viewState.ViewStateInfo));
        }
    }
}
