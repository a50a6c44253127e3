using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The element identities of a criteria that come from one data adapter and instance, kept per
    /// element type, each enabled or disabled.
    /// </summary>
    [XmlRoot(ElementName)]
    public class ReportElementSet : IXmlSerializable, IDeepCloneable<ReportElementSet>
    {
        private const string ElementName = "elementSet";
        private const string AdapterIdAttributeName = "adapterId";
        private const string InstanceElementName = "instance";
        private const string ElementsElementName = "elements";
        private const string ElementElementName = "element";
        private const string EnabledAttributeName = "enabled";

        private TypeElementSetCollection typeSets = new TypeElementSetCollection();

        /// <summary>
        /// Used when the set is read from XML.
        /// </summary>
        public ReportElementSet()
        {
        }

        public ReportElementSet(int adapterId, Identity instanceIdentity)
        {
            this.AdapterId = adapterId;
            this.InstanceIdentity = instanceIdentity;
        }

        /// <summary>
        /// Gets the id of the data adapter the identities come from.
        /// </summary>
        public int AdapterId { get; private set; }

        /// <summary>
        /// Gets the identity of the data instance the identities come from.
        /// </summary>
        public Identity InstanceIdentity { get; set; }

        /// <summary>
        /// Gets the number of identities, enabled or disabled.
        /// </summary>
        public int Count => this.typeSets.Sum(s => s.Count);

        /// <summary>
        /// Returns true when the set belongs to the adapter and instance of <paramref name="instance"/>.
        /// </summary>
        public bool IsInstanceCompatible(DataInstance instance)
        {
            return instance != null
                && instance.DataAdapterId == this.AdapterId
                && Equals(this.InstanceIdentity, instance.Id);
        }

        /// <summary>
        /// Adds an enabled identity; an identity already in the set is left as it is.
        /// </summary>
        public void AddElementIdentity(ReportElementIdentity identity)
        {
            this.AddElementIdentity(identity, true);
        }

        /// <summary>
        /// Adds an identity; an identity already in the set is left as it is.
        /// </summary>
        public void AddElementIdentity(ReportElementIdentity identity, bool enabled)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            if (!this.typeSets.TryGetItem(identity.ElementType, out TypeElementSet typeSet))
            {
                typeSet = new TypeElementSet(identity.ElementType);
                this.typeSets.Add(typeSet);
            }

            if (!typeSet.TryGetValue(identity, out _))
            {
                typeSet.Add(identity, new ReportElementIdentityInfo(identity, enabled));
            }
        }

        /// <summary>
        /// Removes an identity; a type left without identities is removed too.
        /// </summary>
        public bool RemoveElementIdentity(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            if (!this.typeSets.TryGetItem(identity.ElementType, out TypeElementSet typeSet) || !typeSet.Remove(identity))
            {
                return false;
            }

            if (typeSet.Count == 0)
            {
                this.typeSets.Remove(typeSet);
            }

            return true;
        }

        /// <summary>
        /// Removes every identity whose element type matches <paramref name="predicate"/>.
        /// </summary>
        public void RemoveWhere(Func<ReportElementType, bool> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            foreach (var typeSet in this.typeSets.Where(s => predicate(s.ElementType)).ToList())
            {
                this.typeSets.Remove(typeSet);
            }
        }

        /// <summary>
        /// Replaces the identities of each element type in <paramref name="identities"/> with the
        /// given identities of that type, all enabled.
        /// </summary>
        public void ReplaceElementsOfSameType(IEnumerable<ReportElementIdentity> identities)
        {
            var newIdentities = (identities ?? Enumerable.Empty<ReportElementIdentity>()).ToList();
            var types = new HashSet<ReportElementType>(newIdentities.Select(i => i.ElementType));
            this.RemoveWhere(types.Contains);
            foreach (var identity in newIdentities)
            {
                this.AddElementIdentity(identity);
            }
        }

        /// <summary>
        /// Enables or disables an identity of the set.
        /// </summary>
        /// <exception cref="ArgumentException">The identity is not in the set.</exception>
        public void EnableElementIdentity(ReportElementIdentity identity, bool enable)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            if (!this.typeSets.TryGetItem(identity.ElementType, out TypeElementSet typeSet))
            {
                throw new ArgumentException("The identity doesn't exist in the set.", nameof(identity));
            }

            typeSet.EnableElementIdentity(identity, enable);
        }

        public bool IsElementEnabled(ReportElementIdentity identity)
        {
            return this.TryGetInfo(identity, out ReportElementIdentityInfo info) && info.Enabled;
        }

        public bool IsElementDisabled(ReportElementIdentity identity)
        {
            return this.TryGetInfo(identity, out ReportElementIdentityInfo info) && !info.Enabled;
        }

        public bool ContainsType(ReportElementType elementType)
        {
            return elementType != null && this.typeSets.TryGetItem(elementType, out _);
        }

        public IEnumerable<ReportElementType> ElementTypes()
        {
            return this.typeSets.Select(s => s.ElementType).ToList();
        }

        /// <summary>
        /// Gets the enabled identities, injected or not.
        /// </summary>
        public IEnumerable<ReportElementIdentity> ElementIdentities()
        {
            return this.ElementIdentities(ReportElementFilterOptions.AllEnabled);
        }

        /// <summary>
        /// Gets the enabled identities of one element type.
        /// </summary>
        public IEnumerable<ReportElementIdentity> ElementIdentities(ReportElementType elementType)
        {
            return this.ElementIdentities().Where(i => i.ElementType.Equals(elementType)).ToList();
        }

        /// <summary>
        /// Gets the identities selected by <paramref name="options"/>: the enabled and disabled bits
        /// choose by state (none of them means AllEnabled), the calendar and standard bits by kind
        /// (neither means both).
        /// </summary>
        public IEnumerable<ReportElementIdentity> ElementIdentities(ReportElementFilterOptions options)
        {
            const ReportElementFilterOptions stateOptions = ReportElementFilterOptions.Enabled | ReportElementFilterOptions.Disabled
                | ReportElementFilterOptions.EnabledInjected | ReportElementFilterOptions.DisabledInjected;
            if ((options & stateOptions) == ReportElementFilterOptions.None)
            {
                options |= ReportElementFilterOptions.AllEnabled;
            }

            bool calendar = options.HasFlag(ReportElementFilterOptions.CalendarElements);
            bool standard = options.HasFlag(ReportElementFilterOptions.StandardElements);
            if (!calendar && !standard)
            {
                calendar = standard = true;
            }

            var result = new List<ReportElementIdentity>();
            foreach (var typeSet in this.typeSets)
            {
                foreach (var entry in typeSet)
                {
                    var info = entry.Value;
                    ReportElementFilterOptions state = info.Injected
                        ? (info.Enabled ? ReportElementFilterOptions.EnabledInjected : ReportElementFilterOptions.DisabledInjected)
                        : (info.Enabled ? ReportElementFilterOptions.Enabled : ReportElementFilterOptions.Disabled);
                    bool isCalendar = entry.Key is CalendarElementIdentity;
                    if (options.HasFlag(state) && (isCalendar ? calendar : standard))
                    {
                        result.Add(entry.Key);
                    }
                }
            }

            return result;
        }

        public bool HasTypesInCommonWith(ReportElementSet other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            return this.typeSets.Any(s => other.ContainsType(s.ElementType));
        }

        public void RemoveTypesInCommonWith(ReportElementSet other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            this.RemoveWhere(other.ContainsType);
        }

        /// <summary>
        /// Adds the identities of <paramref name="other"/> that this set doesn't hold, with their
        /// enabled state.
        /// </summary>
        public void UnionWith(ReportElementSet other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            foreach (var typeSet in other.typeSets)
            {
                foreach (var entry in typeSet)
                {
                    this.AddElementIdentity(entry.Key, entry.Value.Enabled);
                }
            }
        }

        /// <summary>
        /// Creates the union of the given sets, which share one adapter and instance; the sets
        /// themselves are not changed.
        /// </summary>
        public static ReportElementSet Combine(IEnumerable<ReportElementSet> elementSets)
        {
            if (elementSets.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementSets));
            }

            ReportElementSet combined = null;
            foreach (var elementSet in elementSets)
            {
                if (combined == null)
                {
                    combined = elementSet.DeepClone();
                }
                else
                {
                    combined.UnionWith(elementSet);
                }
            }

            return combined;
        }

        /// <summary>
        /// Replaces the existing identities with the new ones. Every existing identity must be in
        /// the set, and no new identity may have a type that stays in the set beside it.
        /// </summary>
        public ReplaceResult Replace(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("The set can't be null or empty", nameof(existingIdentities));
            }

            var existing = existingIdentities.ToList();
            if (!existing.All(i => this.TryGetInfo(i, out _)))
            {
                return ReplaceResult.NoMatchFound;
            }

            var replacements = (newIdentities ?? Enumerable.Empty<ReportElementIdentity>()).ToList();
            var replacedTypes = new HashSet<ReportElementType>(existing.Select(i => i.ElementType));
            if (replacements.Any(i => !replacedTypes.Contains(i.ElementType) && this.ContainsType(i.ElementType)))
            {
                return ReplaceResult.MultipleElementsOfSameTypeNotAllowed;
            }

            foreach (var identity in existing)
            {
                this.RemoveElementIdentity(identity);
            }

            foreach (var identity in replacements)
            {
                this.AddElementIdentity(identity);
            }

            return ReplaceResult.Success;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the "elementSet" element the reader is on and leaves the reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var element = (XElement)XNode.ReadFrom(reader);
            this.AdapterId = element.GetAttributeValue<int>(AdapterIdAttributeName);
            XElement instanceElement = element.Element(InstanceElementName)?.Elements().FirstOrDefault();
            this.InstanceIdentity = instanceElement == null ? null : AdapterObjectCreator.CreateIdentity(this.AdapterId, instanceElement);

            var context = new ElementDeserializationContext(this.AdapterId);
            foreach (XElement identityElement in element.Element(ElementsElementName)?.Elements(ElementElementName) ?? Enumerable.Empty<XElement>())
            {
                XElement content = identityElement.Elements().FirstOrDefault();
                if (content != null && content.ToEntityIdentity(context) is ReportElementIdentity identity)
                {
                    this.AddElementIdentity(identity, identityElement.GetAttributeValue(EnabledAttributeName, true));
                }
            }
        }

        /// <summary>
        /// Writes the whole "elementSet" element that <see cref="ReadXml"/> reads.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            new XElement(ElementName,
                new XAttribute(AdapterIdAttributeName, XmlConvert.ToString(this.AdapterId)),
                this.InstanceIdentity == null ? null : new XElement(InstanceElementName, this.InstanceIdentity.ToXml()),
                new XElement(ElementsElementName,
                    this.typeSets.SelectMany(s => s).Select(e => new XElement(ElementElementName,
                        new XAttribute(EnabledAttributeName, XmlConvert.ToString(e.Value.Enabled)),
                        e.Key.ToXml())))).WriteTo(writer);
        }

        public ReportElementSet DeepClone()
        {
            var clone = new ReportElementSet(this.AdapterId, this.InstanceIdentity);
            foreach (var typeSet in this.typeSets)
            {
                clone.typeSets.Add(typeSet.DeepClone());
            }

            return clone;
        }

        private bool TryGetInfo(ReportElementIdentity identity, out ReportElementIdentityInfo info)
        {
            info = null;
            return identity != null
                && this.typeSets.TryGetItem(identity.ElementType, out TypeElementSet typeSet)
                && typeSet.TryGetValue(identity, out info);
        }
    }
}
