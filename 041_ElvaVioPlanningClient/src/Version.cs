using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// A version of the plan data, or a folder of versions: child versions nest as repeated
    /// "version" elements. As a request filter only the id and the option are written.
    /// </summary>
    [XmlRoot(ElementName)]
    public class Version : IEntity, IXmlSerializable
    {
        internal const string ElementName = "version";
        private const string IdAttributeName = "id";
        private const string NameAttributeName = "name";
        private const string DescriptionAttributeName = "description";
        private const string TypeAttributeName = "type";
        private const string IsDefaultAttributeName = "isDefault";
        private const string DetailFieldsIdAttributeName = "detailFieldsId";
        private const string OptionAttributeName = "option";
        private const string StartVersionAttributeName = "startVersion";
        private const string EndVersionAttributeName = "endVersion";
        private const string StartPlanAttributeName = "startPlan";
        private const string EndPlanAttributeName = "endPlan";
        private const string StartScrollAttributeName = "startScroll";
        private const string LeftScrollAttributeName = "leftScroll";

        /// <summary>
        /// Gets or sets the id; <see cref="Constants.InvalidId"/> when not set.
        /// </summary>
        public string Id { get; set; } = Constants.InvalidId;

        public string Name { get; set; }

        public string UniqueName => Name;

        public string Description { get; set; }

        public VersionType VersionType { get; set; }

        /// <summary>
        /// Gets or sets whether this is the version the model opens on.
        /// </summary>
        public bool IsDefaultVersion { get; set; }

        /// <summary>
        /// Gets or sets the id of the detail fields set used for the version's show-detail queries.
        /// </summary>
        public string DetailFieldsId { get; set; }

        /// <summary>
        /// Gets or sets which data of the version a request asks for.
        /// </summary>
        public VersionOption Option { get; set; } = VersionOption.Input;

        /// <summary>
        /// Gets or sets the code of the period the version starts with; null when not set.
        /// </summary>
        public string StartVersion { get; set; }

        /// <summary>
        /// Gets or sets the code of the period the version ends with; null when not set.
        /// </summary>
        public string EndVersion { get; set; }

        /// <summary>
        /// Gets or sets the code of the first period of the plan; null when not set.
        /// </summary>
        public string StartPlan { get; set; }

        /// <summary>
        /// Gets or sets the code of the last period of the plan; null when not set.
        /// </summary>
        public string EndPlan { get; set; }

        /// <summary>
        /// Gets or sets the code of the period the sheets scroll to first; null when not set.
        /// </summary>
        public string StartScroll { get; set; }

        /// <summary>
        /// Gets or sets the code of the period shown at the left of the sheets; null when not set.
        /// </summary>
        public string LeftScroll { get; set; }

        /// <summary>
        /// Gets whether this is an actuals version.
        /// </summary>
        public bool IsActualsVersion => this.VersionType == VersionType.Actuals;

        /// <summary>
        /// Gets the child versions of a folder.
        /// </summary>
        public Collection<Version> Versions { get; } = new Collection<Version>();

        public XmlSchema GetSchema() => null;

        /// <summary>
        /// Reads the whole version element, with its child versions; the reader ends past it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            XElement element = XNode.ReadFrom(reader) as XElement;
            this.Read(element);
        }

        /// <summary>
        /// Writes the attributes that are set and the child versions; the caller writes the
        /// version element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.Write(
                this.Id != Constants.InvalidId ? new XAttribute(IdAttributeName, this.Id) : null,
                !string.IsNullOrEmpty(this.Name) ? new XAttribute(NameAttributeName, this.Name) : null,
                !string.IsNullOrEmpty(this.Description) ? new XAttribute(DescriptionAttributeName, this.Description) : null,
                this.VersionType != VersionType.None ? new XAttribute(TypeAttributeName, this.VersionType.ToStringValue()) : null,
                this.IsDefaultVersion ? new XAttribute(IsDefaultAttributeName, XmlConvert.ToString(true)) : null,
                !string.IsNullOrEmpty(this.DetailFieldsId) ? new XAttribute(DetailFieldsIdAttributeName, this.DetailFieldsId) : null,
                this.Option != VersionOption.Input && this.Option != VersionOption.None ? new XAttribute(OptionAttributeName, this.Option.ToStringValue()) : null,
                this.StartVersion != null ? new XAttribute(StartVersionAttributeName, this.StartVersion) : null,
                this.EndVersion != null ? new XAttribute(EndVersionAttributeName, this.EndVersion) : null,
                this.StartPlan != null ? new XAttribute(StartPlanAttributeName, this.StartPlan) : null,
                this.EndPlan != null ? new XAttribute(EndPlanAttributeName, this.EndPlan) : null,
                this.StartScroll != null ? new XAttribute(StartScrollAttributeName, this.StartScroll) : null,
                this.LeftScroll != null ? new XAttribute(LeftScrollAttributeName, this.LeftScroll) : null);

            foreach (Version child in this.Versions)
            {
                writer.WriteStartElement(ElementName);
                child.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                return $"Version {Name}";
            }

            return base.ToString();
        }

        private void Read(XElement element)
        {
            if (element == null)
            {
                return;
            }

            this.Id = (string)element.Attribute(IdAttributeName) ?? Constants.InvalidId;
            this.Name = (string)element.Attribute(NameAttributeName);
            this.Description = (string)element.Attribute(DescriptionAttributeName);
            this.VersionType = this.VersionType.FromStringValue((string)element.Attribute(TypeAttributeName));
            string isDefault = (string)element.Attribute(IsDefaultAttributeName);
            this.IsDefaultVersion = !string.IsNullOrEmpty(isDefault) && XmlConvert.ToBoolean(isDefault);
            this.DetailFieldsId = (string)element.Attribute(DetailFieldsIdAttributeName);
            string option = (string)element.Attribute(OptionAttributeName);
            this.Option = string.IsNullOrEmpty(option) ? VersionOption.Input : this.Option.FromStringValue(option);
            this.StartVersion = (string)element.Attribute(StartVersionAttributeName);
            this.EndVersion = (string)element.Attribute(EndVersionAttributeName);
            this.StartPlan = (string)element.Attribute(StartPlanAttributeName);
            this.EndPlan = (string)element.Attribute(EndPlanAttributeName);
            this.StartScroll = (string)element.Attribute(StartScrollAttributeName);
            this.LeftScroll = (string)element.Attribute(LeftScrollAttributeName);

            this.Versions.Clear();
            foreach (XElement childElement in element.Elements(ElementName))
            {
                var child = new Version();
                child.Read(childElement);
                this.Versions.Add(child);
            }
        }
    }
}
