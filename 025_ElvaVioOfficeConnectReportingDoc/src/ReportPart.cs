using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// A report is composed of <see cref="ReportPart"/>s each representing a sub-region within a report with distinct content and unique telemetry.
    /// </summary>
    /// <seealso cref="ElvaVio.OfficeConnect.DocumentModel.Part" />
    [System.Diagnostics.DebuggerDisplay("ReportPart: {Location}, {Content}")]
    public class ReportPart : Part
    {
        /// <summary>
        /// The element name of this part.
        /// </summary>
        public override string ElementName => "reportPart";

        /// <summary>
        /// Update the location of this report part.
        /// </summary>
        /// <param name="location">The new location for this report part.</param>
        public void UpdateLocation(Location location) => this.Location = location ?? throw new ArgumentNullException(nameof(location));

        /// <summary>
        /// Gets or sets the content in this report part.
        /// </summary>
        public IReportPartContent Content { get; set; }

        /// <summary>
        /// Gets the criteria in this report part.
        /// </summary>
        public ReportCriteria Criteria => this.Content as ReportCriteria;

        /// <summary>
        /// Gets a value indicating whether this report part has criteria.
        /// </summary>
        public bool HasCriteria => this.Criteria?.HasElementSets ?? false;

        /// <summary>
        /// Gets a value indicating whether this report part is criteria.
        /// </summary>
        public bool IsCriteria => this.Content is ReportCriteria;

        /// <summary>
        /// Gets a value indicating whether this report part is a label.
        /// </summary>
        public bool IsLabel => this.Content is ReportLabel;

        /// <summary>
        /// Gets a value indicating whether this report part has neither content nor suppressions.
        /// </summary>
        public bool IsEmpty => (this.Content == null) && (!this.Suppressions.HasSuppressions);

        /// <summary>
        /// The valid data locations on this part.
        /// </summary>
        public PartSuppressions Suppressions { get; private set; } = new PartSuppressions();

        /// <summary>
        /// Create a new report part.
        /// </summary>
        /// <remarks>For internal use only. Clients should use <see cref="ReportPart(Location)"/> or
        /// <see cref="ReportPart(Location,IReportPartContent)"/> instead.</remarks>
        internal ReportPart()
        {
        }

        /// <summary>
        /// Create a new report part.
        /// </summary>
        /// <param name="location">The location for this report part.</param>
        public ReportPart(Location location) : base(location)
        {
        }

        /// <summary>
        /// Create a new report part.
        /// </summary>
        /// <param name="location">The location for this report part.</param>
        /// <param name="content">The content for this report part.</param>
        public ReportPart(Location location, IReportPartContent content) : base(location)
        {
            this.Content = content ?? throw new ArgumentNullException(nameof(content));
        }

        /// <summary>
        /// Create a new copy from an existing part.
        /// </summary>
        /// <param name="part">The part to create a copy from.</param>
        public ReportPart(ReportPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            // Location must not be null here; content and suppressions may be, and a null source
            // suppression leaves null on the copy.
            this.Location = part.Location.DeepClone();
            this.Content = part.Content?.DeepClone();
            this.Suppressions = part.Suppressions?.DeepClone();
        }

        /// <summary>
        /// Replace specified element sets in criteria with other element sets (if content is <see cref="ReportCriteria"/>).
        /// </summary>
        /// <param name="dataInstance">The instance dimension values to use when deciding if two element identities are compatible.</param>
        /// <param name="existingIdentities">Old 'source' set of element identities.</param>
        /// <param name="newIdentities">New 'target' set of element identities.</param>
        /// <returns>The <see cref="ReplaceResult"/>.</returns>
        /// <exception cref="System.ArgumentException">Thrown when <paramref name="existingIdentities"/> is null or has no elements.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when <see cref="Content"/> is not criteria.</exception>
        public ReplaceResult Replace(
            DataInstance dataInstance,
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities)
        {
            // Checked before the content type, so a bad argument is reported even on a label part.
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("The set can't be null or empty", nameof(existingIdentities));
            }

            if (this.Criteria == null)
            {
                throw new InvalidOperationException("Replace is only supported on parts with criteria.");
            }

            return this.Criteria.Replace(dataInstance, existingIdentities, newIdentities);
        }

        /// <summary>
        /// Check whether this part contains the specified element identities.
        /// </summary>
        /// <param name="dataInstance">The instance dimension values to use when deciding compatibility of element sets.</param>
        /// <param name="identities">Element identties to check.</param>
        /// <param name="elementFilterOptions">Determines what types of identities should be returned in the report.</param>
        /// <returns>Returns true when this part contains the specified set of element identities,
        /// otherwise it returns false.</returns>
        public bool ContainsElements(
            DataInstance dataInstance,
            IEnumerable<ReportElementIdentity> identities,
            ReportElementFilterOptions elementFilterOptions = ReportElementFilterOptions.AllEnabled)
        {
            var criteria = this.Content as ReportCriteria;
            // Only criteria parts can contain elements; every requested identity must be among the
            // criteria identities for the instance.
            return criteria != null && new HashSet<ReportElementIdentity>(identities).IsSubsetOf(criteria.GetElementIdentities(dataInstance, elementFilterOptions));
        }

        /// <inheritdoc />
        public override void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The base reads the part's own data and leaves the reader on its child nodes.
            base.ReadXml(reader);

            while ((reader.NodeType != XmlNodeType.EndElement) && (reader.NodeType != XmlNodeType.None))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "criteria":
                            // A later criteria or label element replaces earlier content; the part
                            // holds one content at most.
                            this.Content = new ReportCriteria();
                            this.Content.ReadXml(reader);
                            break;
                        case "label":
                            this.Content = new ReportLabel();
                            this.Content.ReadXml(reader);
                            break;
                        case "suppressions":
                            this.Suppressions.ReadXml(reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }

                reader.MoveToContent();
            }

            // Consumes the part's end tag so the caller continues after this part.
            reader.ReadEndElement();
        }

        /// <inheritdoc />
        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            base.WriteXml(writer);

            if (this.Content != null)
            {
                // The content's element name decides which branch of ReadXml restores it.
                writer.WriteStartElement(this.Content.ElementName);
                this.Content.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Suppressions are written only when present, so an empty set leaves no element.
            if (this.Suppressions.HasSuppressions)
            {
                writer.WriteStartElement("suppressions");
                this.Suppressions.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <inheritdoc />
        protected override Part DeepCloneInternal()
        {
            var result = this.Content == null 
                ? new ReportPart(this.Location.DeepClone()) 
                : new ReportPart(this.Location.DeepClone(), this.Content.DeepClone());
            // Set after construction because the constructors always start with a new empty set.
            result.Suppressions = this.Suppressions?.DeepClone();
            return result;
        }
    }
}
