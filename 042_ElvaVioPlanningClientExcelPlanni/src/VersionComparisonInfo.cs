namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using ElvaVio.Common;

    /// <summary>
    /// Version comparison information.
    /// </summary>
    [XmlRoot("multi-version")]
    public class VersionComparisonInfo : IXmlSerializable
    {
        /// <summary>
        /// Name of the comparison root time attribute.
        /// </summary>
        private const string ComparisonRootTimeAttributeName = "comparison-rootTime";

        /// <summary>
        /// The shadow versions element name.
        /// </summary>
        private const string VersionsElementName = "shadow-version";

        /// <summary>
        /// The version comparison element name.
        /// </summary>
        private const string VersionComparisonElementName = "multi-version";

        /// <summary>
        /// The comparison version1.
        /// </summary>
        private ComparisonVersion comparisonVersion1;

        /// <summary>
        /// The comparison version2.
        /// </summary>
        private ComparisonVersion comparisonVersion2;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionComparisonInfo"/> class.
        /// </summary>
        public VersionComparisonInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionComparisonInfo"/> class.
        /// </summary>
        /// <param name="rootTime">
        /// The root time.
        /// </param>
        public VersionComparisonInfo(string rootTime)
        {
            // Both comparison slots exist from the start, so ComparisonVersion1 and
            // ComparisonVersion2 find an entry instead of adding one later.
            this.RootTime = rootTime;
            this.ComparisonVersions.Add(new ComparisonVersion { Order = 1 });
            this.ComparisonVersions.Add(new ComparisonVersion { Order = 2 });
        }

        /// <summary>
        /// Gets the comparison versions.
        /// </summary>
        public Collection<ComparisonVersion> ComparisonVersions { get; } = new Collection<ComparisonVersion>();

        /// <summary>
        /// Gets or sets the root time.
        /// </summary>
        public string RootTime { get; set; }

        /// <summary>
        /// Gets the comparison version1 details.
        /// </summary>
        public ComparisonVersion ComparisonVersion1 => this.comparisonVersion1 ?? (this.comparisonVersion1 = this.GetComparisonVersion(1));

        /// <summary>
        /// Gets the comparison version2 details.
        /// </summary>
        public ComparisonVersion ComparisonVersion2 => this.comparisonVersion2 ?? (this.comparisonVersion2 = this.GetComparisonVersion(2));

        /// <summary>
        /// Get comparison version.
        /// </summary>
        /// <param name="order">
        /// The comparison version order.
        /// </param>
        /// <returns>
        /// Returns an instance of <see cref="ComparisonVersion"/>
        /// </returns>
        private ComparisonVersion GetComparisonVersion(int order)
        {
            // Only the first entry with this order counts; any later duplicates are kept in the
            // collection but never returned.
            var version = this.ComparisonVersions.FirstOrDefault(v => v.Order == order);
            if (version == null)
            {
                version = new ComparisonVersion
                {
                    Order = order
                };

                // A missing slot is added to the collection, so reading a property can grow
                // ComparisonVersions and change what WriteXml emits and what Equals compares.
                this.ComparisonVersions.Add(version);
            }

            return version;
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
        /// Reads the version comparison xml.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public void ReadXml(XmlReader reader)
        {
            // ReadFrom consumes the whole element and leaves the reader after it; if the current
            // node is not an element, nothing is read into this instance.
            var versionComparisonElement = XNode.ReadFrom(reader) as XElement;
            if (versionComparisonElement == null)
            {
                return;
            }

            versionComparisonElement.AssertName(VersionComparisonElementName);
            this.RootTime = versionComparisonElement.GetAttributeValue(ComparisonRootTimeAttributeName);

            // Entries are appended to what the collection already holds, so reading into an
            // instance built with a root time leaves the two default slots plus the read ones.
            var versionComparisons = versionComparisonElement.Elements(VersionsElementName)
                .Select(ComparisonVersion.FromXElement);
            foreach (var comparisonVersion in versionComparisons)
            {
                this.ComparisonVersions.Add(comparisonVersion);
            }

            // A saved element with no shadow-version children still yields the two default slots,
            // orders 1 and 2.
            if (!this.ComparisonVersions.Any())
            {
                this.ComparisonVersions.Add(new ComparisonVersion { Order = 1 });
                this.ComparisonVersions.Add(new ComparisonVersion { Order = 2 });
            }
        }

        /// <summary>
        /// Convert version comparison info object to xml..
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartElement(VersionComparisonElementName);
            // The end element is written only after the versions; the early return below leaves
            // the multi-version element open.
            writer.WriteAttributeString(ComparisonRootTimeAttributeName, this.RootTime);
            if (this.ComparisonVersions == null)
            {
                return;
            }

            foreach (var version in this.ComparisonVersions)
            {
                var versionElement = version.ToXElement();
                versionElement.WriteTo(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Get hash code.
        /// </summary>
        /// <returns>
        /// Returns an instance of <see cref="int"/>
        /// </returns>
        public override int GetHashCode()
        {
            // The hash reads the two lazy properties, which can add missing slots as a side
            // effect; Equals compares the whole collection in sequence instead, so order matters
            // there.
            return GeneralUtility.CombineHashCodes(this.ComparisonVersion1, this.ComparisonVersion2);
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
            var versionInfo = obj as VersionComparisonInfo;
            // RootTime takes no part in equality; two sets with the same versions in the same
            // order are equal whatever their base period.
            return versionInfo != null && this.ComparisonVersions.SequenceEqual(versionInfo.ComparisonVersions);
        }
    }
}
