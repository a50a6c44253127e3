using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The suppression settings of a report part: whether zero, null and rounded values are
    /// suppressed (null when the part doesn't say), and the locations whose data the part decides.
    /// </summary>
    public class PartSuppressions : IXmlSerializable, IDeepCloneable<PartSuppressions>
    {
        private const string SuppressZeroAttributeName = "suppressZero";
        private const string SuppressNullAttributeName = "suppressNull";
        private const string SuppressRoundingAttributeName = "suppressRounding";
        private const string LocationElementName = "location";

        private readonly List<Location> suppressionLocations = new List<Location>();

        public bool? SuppressZero { get; set; }

        public bool? SuppressNull { get; set; }

        public bool? SuppressRounding { get; set; }

        /// <summary>
        /// Gets the locations the suppressions apply to.
        /// </summary>
        public IReadOnlyCollection<Location> SuppressionLocations => this.suppressionLocations;

        /// <summary>
        /// Gets whether any of the zero, null or rounding settings is set.
        /// </summary>
        public bool HasSelectionProperties => this.SuppressZero.HasValue || this.SuppressNull.HasValue || this.SuppressRounding.HasValue;

        /// <summary>
        /// Gets whether there is any setting or location.
        /// </summary>
        public bool HasSuppressions => this.HasSelectionProperties || this.suppressionLocations.Count > 0;

        public void AddSuppressionLocations(IEnumerable<Location> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            foreach (var location in locations.Where(l => l != null && !this.suppressionLocations.Contains(l)))
            {
                this.suppressionLocations.Add(location);
            }
        }

        public void ClearSuppressionLocations()
        {
            this.suppressionLocations.Clear();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the "suppressions" element the reader is on and leaves the reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var element = (XElement)XNode.ReadFrom(reader);
            this.SuppressZero = element.GetNullableAttributeValue<bool>(SuppressZeroAttributeName);
            this.SuppressNull = element.GetNullableAttributeValue<bool>(SuppressNullAttributeName);
            this.SuppressRounding = element.GetNullableAttributeValue<bool>(SuppressRoundingAttributeName);

            this.suppressionLocations.Clear();
            foreach (XElement locationElement in element.Elements(LocationElementName))
            {
                // Each location is kept in the form a report part writes its own location.
                XElement partElement = locationElement.Elements().FirstOrDefault();
                if (partElement == null)
                {
                    continue;
                }

                var holder = new ReportPart();
                using (XmlReader partReader = partElement.CreateReader())
                {
                    partReader.MoveToContent();
                    holder.ReadXml(partReader);
                }

                if (holder.Location != null)
                {
                    this.suppressionLocations.Add(holder.Location);
                }
            }
        }

        /// <summary>
        /// Writes the attributes and locations into the "suppressions" element the caller opened.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            WriteNullable(writer, SuppressZeroAttributeName, this.SuppressZero);
            WriteNullable(writer, SuppressNullAttributeName, this.SuppressNull);
            WriteNullable(writer, SuppressRoundingAttributeName, this.SuppressRounding);

            foreach (var location in this.suppressionLocations)
            {
                writer.WriteStartElement(LocationElementName);
                var holder = new ReportPart(location);
                writer.WriteStartElement(holder.ElementName);
                holder.WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public PartSuppressions DeepClone()
        {
            var clone = new PartSuppressions
            {
                SuppressZero = this.SuppressZero,
                SuppressNull = this.SuppressNull,
                SuppressRounding = this.SuppressRounding
            };
            clone.suppressionLocations.AddRange(this.suppressionLocations.Select(l => l.DeepClone()));
            return clone;
        }

        private static void WriteNullable(XmlWriter writer, string attributeName, bool? value)
        {
            if (value.HasValue)
            {
                writer.WriteAttributeString(attributeName, XmlConvert.ToString(value.Value));
            }
        }
    }
}
