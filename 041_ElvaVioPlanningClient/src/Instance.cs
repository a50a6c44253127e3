/*
 * Turns an XML instance element into a tree of Instance objects and writes the same tree back
 * through the IXmlSerializable hooks. ReadXml consumes one element and passes it to FromXElement.
 * FromXElement fills the properties from attributes, recurses into each direct child instance
 * element, then reads the optional effectiveDates block. WriteXml follows the same order:
 * attributes, then children, then effective dates. Optional values that are empty, false or
 * DateTime.MinValue are left out on write and are read back with null, false or MinValue as the
 * defaults. HasOption answers case-insensitive lookups against the Options string.
 */
namespace ElvaVio.Planning.Client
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
    /// Apart from ModelEffectiveDate, every property has a private setter, so its value comes only
    /// from FromXElement during ReadXml or while a parent parses its children.
    /// </summary>
    public class Instance : IXmlSerializable
    {
        // XML attribute names.
        private const string CodeAttributeName = "code";
        private const string NameAttributeName = "name";
        private const string SessionTimeoutAttributeName = "sessionTimeout";
        private const string SystemCurrencyAttributeName = "systemCurrency";
        private const string ProductsAttributeName = "products";
        private const string OptionsAttributeName = "options";
        private const string UserPermissionsAttributeName = "userPermissions";
        private const string PasswordExpiredAttributeName = "passwordExpired";
        private const string UserLockedAttributeName = "userLocked";
        private const string IsDefaultAttributeName = "isDefault";
        private const string InstanceElementName = "instance";
        private const string GlobalEffectiveDateAttributeName = "globalEffectiveDate";
        /// <summary>
        /// Used only when writing globalEffectiveDate; the pattern keeps just the date, so any time
        /// of day on ModelEffectiveDate is lost in the XML.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd";

        /// <summary>
        /// List of effective dates associated with an instance
        /// </summary>
        public Collection<EffectiveDate> EffectiveDates { get; } = new Collection<EffectiveDate>();

        /// <summary>
        /// Instance code string.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the SessionTimeout.
        /// </summary>
        public int SessionTimeout { get; private set; }

        /// <summary>
        /// Gets the SystemCurrencyISOCode.
        /// </summary>
        public string SystemCurrencyISOCode { get; private set; }

        /// <summary>
        /// Gets the Products.
        /// </summary>
        public string Products { get; private set; }

        /// <summary>
        /// Gets the Options.
        /// </summary>
        public string Options { get; private set; }

        /// <summary>
        /// Gets the UserPermissions.
        /// </summary>
        public IEnumerable<bool> UserPermissions { get; private set; }

        /// <summary>
        /// Gets a value indicating whether PasswordExpired.
        /// </summary>
        public bool PasswordExpired { get; private set; }

        /// <summary>
        /// Gets a value indicating whether UserLocked.
        /// </summary>
        public bool UserLocked { get; private set; }

        /// <summary>
        /// Gets a value indicating whether IsDefault.
        /// </summary>
        public bool IsDefault { get; private set; }

        /// <summary>
        /// Gets a value indicating ModelEffectiveDate.
        /// </summary>
        public System.DateTime ModelEffectiveDate { get; set; }

        /// <summary>
        /// Filled only by FromXElement, with one entry per direct instance child in document order,
        /// and exposed read-only through Instances.
        /// </summary>
        private readonly List<Instance> instances = new List<Instance>();
        private const string EffectiveDateRootElementName = "effectiveDates";
        private const string EffectiveDateElementName = "effectiveDate";
        /// <summary>
        /// Built on the first HasOption call that finds a non-empty Options, then reused; it is not
        /// rebuilt if Options is set again later.
        /// </summary>
        private HashSet<string> optionsLookup;

        /// <summary>
        /// Parameterless so that XML serialization and the recursive parse in FromXElement can
        /// create an empty instance before filling it.
        /// </summary>
        public Instance()
        {
        }

        public IEnumerable<Instance> Instances => instances;

        /// <summary>
        /// Returns false without building the cache when Options is null or empty. Otherwise it
        /// splits Options once, drops empty entries and matches ignoring case, so
        /// HasOption("officeconnect") is true when Options lists OFFICECONNECT.
        /// </summary>
        public bool HasOption(string option)
        {
            if (string.IsNullOrEmpty(Options))
            {
                return false;
            }

            optionsLookup ??= Options.Split(ElvaVio.Common.Separators.Comma, StringSplitOptions.RemoveEmptyEntries).ToHashSet(StringComparer.OrdinalIgnoreCase);

            return optionsLookup.Contains(option);
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // ReadFrom consumes the current node with all its descendants and leaves the reader
            // past it, so the whole subtree, nested instances included, is parsed from memory.
            XElement element = XNode.ReadFrom(reader) as XElement;
            this.FromXElement(element);
        }

        private void FromXElement(XElement element)
        {
            this.Code = element.GetAttributeValue(CodeAttributeName);
            this.Name = element.GetAttributeValue(NameAttributeName);
            this.SessionTimeout = element.GetAttributeValue<int>(Instance.SessionTimeoutAttributeName);
            // A missing optional attribute leaves the matching string null.
            this.SystemCurrencyISOCode = element.Attribute(Instance.SystemCurrencyAttributeName)?.Value;
            this.Products = element.Attribute(Instance.ProductsAttributeName)?.Value;
            this.Options = element.Attribute(Instance.OptionsAttributeName)?.Value;
            // Each comma-separated entry becomes true only if it parses as boolean true, so
            // "true,x,False" gives [true, false, false]. A missing attribute leaves
            // UserPermissions null, and an empty one gives a single false.
            this.UserPermissions = element.Attribute(Instance.UserPermissionsAttributeName)?.Value.Split(',').Select(s => bool.TryParse(s, out bool value) && value).ToArray();
            // The false defaults match WriteXml, which omits isDefault whenever it is false.
            this.PasswordExpired = element.GetAttributeValue(Instance.PasswordExpiredAttributeName, false);
            this.UserLocked = element.GetAttributeValue(Instance.UserLockedAttributeName, false);
            this.IsDefault = element.GetAttributeValue(Instance.IsDefaultAttributeName, false);
            // MinValue marks "no date"; WriteXml omits the attribute for exactly that value.
            this.ModelEffectiveDate = element.GetAttributeValue<DateTime>(GlobalEffectiveDateAttributeName, DateTime.MinValue);

            // Only direct children named instance are taken, and each is parsed recursively, so
            // nesting depth follows the XML.
            IEnumerable<XElement> childElements = element.Elements(InstanceElementName);
            foreach (XElement childElement in childElements)
            {
                var childInstance = new Instance();
                childInstance.FromXElement(childElement);
                this.instances.Add(childInstance);
            }

            // Element returns null when there is no effectiveDates child, which ReadEffectiveDate
            // treats as nothing to read.
            ReadEffectiveDate(element.Element(EffectiveDateRootElementName));
        }

        private void ReadEffectiveDate(XElement effectiveDateElement)
        {
            if (effectiveDateElement == null)
            {
                return;
            }

            // Each effectiveDate child is parsed by EffectiveDate.FromXElement and appended in
            // document order; entries already in EffectiveDates are kept.
            IEnumerable<XElement> childElements = effectiveDateElement.Elements(EffectiveDateElementName);

            foreach (XElement childElement in childElements)
            {
                var effectiveDate = new EffectiveDate();
                effectiveDate.FromXElement(childElement);
                this.EffectiveDates.Add(effectiveDate);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // All attributes are written before any child element, because XmlWriter rejects
            // attributes once element content has started. The conditionals pass null instead of
            // an attribute for empty, false or unset values. XAttribute throws
            // ArgumentNullException for a null value, so Code and Name must be set. Permissions
            // are written as lowercase true/false, which bool.TryParse reads back.
            writer.Write(
                new XAttribute(CodeAttributeName, this.Code),
                new XAttribute(NameAttributeName, this.Name),
                new XAttribute(Instance.SessionTimeoutAttributeName, XmlConvert.ToString(this.SessionTimeout)),
                string.IsNullOrEmpty(this.SystemCurrencyISOCode) ? null : new XAttribute(Instance.SystemCurrencyAttributeName, this.SystemCurrencyISOCode),
                string.IsNullOrEmpty(this.Products) ? null : new XAttribute(Instance.ProductsAttributeName, this.Products),
                string.IsNullOrEmpty(this.Options) ? null : new XAttribute(Instance.OptionsAttributeName, this.Options),
                this.UserPermissions.IsNullOrEmpty() ? null : new XAttribute(Instance.UserPermissionsAttributeName, string.Join(",", this.UserPermissions.Select(r => XmlConvert.ToString(r)))),
                new XAttribute(Instance.PasswordExpiredAttributeName, XmlConvert.ToString(this.PasswordExpired)),
                new XAttribute(Instance.UserLockedAttributeName, XmlConvert.ToString(this.UserLocked)),
                this.IsDefault ? new XAttribute(Instance.IsDefaultAttributeName, XmlConvert.ToString(this.IsDefault)) : null,
                this.ModelEffectiveDate == DateTime.MinValue ? null :
                    new XAttribute(Instance.GlobalEffectiveDateAttributeName, XmlConvert.ToString(this.ModelEffectiveDate, Instance.DateTimeFormat)));

            // The caller opens and closes this object's own element, so each child is wrapped here
            // in its own instance element, matching the direct-child lookup in FromXElement.
            foreach (Instance instance in this.Instances)
            {
                writer.WriteStartElement(Instance.InstanceElementName);
                instance.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Effective dates go last, after the child instances.
            WriteEffectiveDate(writer);
        }

        private void WriteEffectiveDate(XmlWriter writer)
        {
            // With no entries the effectiveDates wrapper is left out, which reads back as an empty
            // collection.
            if (EffectiveDates.IsNullOrEmpty())
            {
                return;
            }

            writer.WriteStartElement(EffectiveDateRootElementName);

            foreach (EffectiveDate effectiveDate in EffectiveDates)
            {
                writer.WriteStartElement(EffectiveDateElementName);
                effectiveDate.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <inheritdoc />
        public XmlSchema GetSchema()
        {
            // The XML shape is defined by ReadXml and WriteXml rather than by a schema.
            return null;
        }
    }
}
