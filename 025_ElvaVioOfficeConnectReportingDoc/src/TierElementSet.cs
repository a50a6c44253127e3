/*
 * Keeps an ordered set of report element identities for one tier, each with an enabled flag. A
 * list holds the order and a dictionary holds the flags. Add is the only way entries get in, so
 * the constructor, ReadXml and DeepClone all reject duplicates the same way. Remove and Clear
 * change both collections together. WriteXml writes the entries in list order, and ReadXml
 * rebuilds them through Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The elements of one report group tier, each with its enabled flag, in the order they were
    /// added.
    /// </summary>
    internal class TierElementSet : IEnumerable<ReportElementIdentity>, IDeepCloneable<TierElementSet>
    {
        private const string ElementsElementName = "elements";
        private const string ElementElementName = "element";
        private const string EnabledAttributeName = "enabled";

        /// <summary>
        /// The list gives the insertion order that enumeration, All, WriteXml and DeepClone follow,
        /// and the dictionary answers flag lookups. Each identity in one collection is also in the
        /// other.
        /// </summary>
        private readonly List<ReportElementIdentity> order = new List<ReportElementIdentity>();
        private readonly Dictionary<ReportElementIdentity, bool> enabledStates = new Dictionary<ReportElementIdentity, bool>();

        public TierElementSet()
        {
        }

        /// <summary>
        /// Entries go in through Add, so their order is whatever order the given dictionary
        /// enumerates in.
        /// </summary>
        public TierElementSet(IDictionary<ReportElementIdentity, bool> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            foreach (var element in elements)
            {
                this.Add(element.Key, element.Value);
            }
        }

        public int Count => this.order.Count;

        public IEnumerable<ReportElementIdentity> All => this.order;

        /// <summary>
        /// False for an empty tier, as is HasDisabledIdentites.
        /// </summary>
        public bool HasEnabledIdentites => this.enabledStates.Values.Any(e => e);

        public bool HasDisabledIdentites => this.enabledStates.Values.Any(e => !e);

        public void Add(ReportElementIdentity element, bool isEnabled)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // The duplicate check runs before either collection changes, so a rejected Add leaves
            // the list and the dictionary matching.
            if (this.enabledStates.ContainsKey(element))
            {
                throw new InvalidOperationException("The element already exists in the tier.");
            }

            this.enabledStates.Add(element, isEnabled);
            this.order.Add(element);
        }

        public bool Remove(ReportElementIdentity element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Returns false for an identity that isn't in the tier. The list is touched only when
            // the dictionary held the identity, and removing from the list is a linear search.
            return this.enabledStates.Remove(element) && this.order.Remove(element);
        }

        public void RemoveByEnabled(bool enabled)
        {
            // The matches are copied with ToList first, because Remove changes the order list, and
            // enumerating a List while it changes throws.
            foreach (var element in this.order.Where(e => this.enabledStates[e] == enabled).ToList())
            {
                this.Remove(element);
            }
        }

        public void Clear()
        {
            this.enabledStates.Clear();
            this.order.Clear();
        }

        public void EnableElement(ReportElementIdentity element, bool isEnabled)
        {
            if (!this.enabledStates.ContainsKey(element))
            {
                throw new ArgumentException("The element doesn't exist in the tier.", nameof(element));
            }

            // Only the flag changes; the element keeps its position in the order.
            this.enabledStates[element] = isEnabled;
        }

        public bool TryGetValue(ReportElementIdentity element, out bool isEnabled)
        {
            // An identity not in the tier gives false, with isEnabled set to false.
            return this.enabledStates.TryGetValue(element, out isEnabled);
        }

        /// <summary>
        /// Reads the "elements" element the reader is on, recreating the identities with the given
        /// adapter, and leaves the reader after it.
        /// </summary>
        public void ReadXml(int adapterId, XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The adapter id in this context is what ToEntityIdentity uses to rebuild each
            // identity.
            var context = new ElementDeserializationContext(adapterId);
            // ReadFrom consumes the whole element, which is what leaves the reader just after it.
            var elementsElement = (XElement)XNode.ReadFrom(reader);
            foreach (XElement element in elementsElement.Elements(ElementElementName))
            {
                // Only the first child of each "element" is read. An empty entry, or one that
                // doesn't become a ReportElementIdentity, is skipped without error. A missing
                // "enabled" attribute means enabled, and a repeated identity makes Add throw after
                // the earlier entries are already added.
                XElement identityElement = element.Elements().FirstOrDefault();
                if (identityElement != null && identityElement.ToEntityIdentity(context) is ReportElementIdentity identity)
                {
                    this.Add(identity, element.GetAttributeValue(EnabledAttributeName, true));
                }
            }
        }

        /// <summary>
        /// Writes the "elements" element that <see cref="ReadXml"/> reads.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // For example, A enabled then B disabled gives an "elements" element with two
            // "element" children, enabled="true" holding A's XML and then enabled="false" holding
            // B's.
            new XElement(ElementsElementName,
                this.order.Select(e => new XElement(ElementElementName,
                    new XAttribute(EnabledAttributeName, XmlConvert.ToString(this.enabledStates[e])),
                    e.ToXml()))).WriteTo(writer);
        }

        /// <summary>
        /// The clone has its own list and dictionary, but it holds the same identity instances.
        /// </summary>
        public TierElementSet DeepClone()
        {
            var clone = new TierElementSet();
            foreach (var element in this.order)
            {
                clone.Add(element, this.enabledStates[element]);
            }

            return clone;
        }

        public IEnumerator<ReportElementIdentity> GetEnumerator()
        {
            return this.order.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
