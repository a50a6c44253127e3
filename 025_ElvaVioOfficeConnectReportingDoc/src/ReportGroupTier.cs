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
    /// Represents a level of identities in a report group.
    /// </summary>
    public class ReportGroupTier : IXmlSerializable, IDeepCloneable<ReportGroupTier>
    {
        private const string LevelAttributeName = "level";

        /// <summary>
        /// Maps each element identity to its enabled flag; null only on a tier made by the
        /// parameterless constructor until ReadXml loads elements.
        /// </summary>
        private TierElementSet elements;

        internal GroupEntity GroupEntity { get; private set; }

        /// <summary>
        /// Gets the primary entity.
        /// </summary>
        /// <value>
        /// The primary entity.
        /// </value>
        public EntityIdentity EntityIdentity => GroupEntity.Identity;

        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public int Level { get; private set; }

        /// <summary>
        /// Gets whether or not there are any element in this tier.
        /// </summary>
        public bool HasElements => this.elements.Count > 0;

        /// <summary>
        /// Returns a collection of report element identities for the tier.
        /// </summary>
        public IEnumerable<ReportElementIdentity> Elements
        {
            get
            {
                return this.elements.All;
            }
        }

        /// <summary>
        /// Returns a collection of enabled report element identities for the tier.
        /// </summary>
        public IEnumerable<ReportElementIdentity> EnabledElements =>
            this.elements.HasEnabledIdentites
                ? this.elements.HasDisabledIdentites
                    ? this.elements.Where(e => IsElementEnabled(e) == true)
                    : this.Elements
                : Enumerable.Empty<ReportElementIdentity>();

        /// <summary>
        /// Returns a collection of disabled report element identities for the tier.
        /// </summary>
        public IEnumerable<ReportElementIdentity> DisabledElements =>
            this.elements.HasDisabledIdentites
                ? this.elements.HasEnabledIdentites
                    ? this.elements.Where(e => IsElementEnabled(e) == false)
                    : this.Elements
                : Enumerable.Empty<ReportElementIdentity>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTier"/> class.
        /// </summary>
        internal ReportGroupTier()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTier"/> class.
        /// </summary>
        /// <param name="groupEntity">The group entity.</param>
        /// <param name="level">The level of the report group tier.</param>
        /// <exception cref="ArgumentNullException"><paramref name="groupEntity"/> is null.</exception>
        internal ReportGroupTier(GroupEntity groupEntity, int level)
        {
            // GroupEntity must be set before any key lookup, since ReportGroupTierCollection keys
            // tiers by it.
            GroupEntity = groupEntity ?? throw new ArgumentNullException(nameof(groupEntity));
            this.elements = new TierElementSet();
            this.Level = level;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTier" /> class.
        /// </summary>
        /// <param name="groupEntity">The group entity.</param>
        /// <param name="level">The level of the report group tier.</param>
        /// <param name="elements">The elements of the report group tier.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="groupEntity" /> is null.
        /// </exception>
        /// <exception cref="ArgumentException"><paramref name="elements" /> is null or an empty collection.</exception>
        internal ReportGroupTier(
            GroupEntity groupEntity,
            int level,
            IEnumerable<ReportElementIdentity> elements)
            : this(groupEntity, level)
        {
            if (elements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elements));
            }

            // Every initial element is enabled; duplicate identities make ToDictionary throw
            // ArgumentException.
            this.elements = new TierElementSet(elements.ToDictionary(i => i, _ => true));
        }

        /// <summary>
        /// Adds the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="InvalidOperationException">The element already exists in the tier.</exception>
        public void AddElement(ReportElementIdentity element)
        {
            AddElement(element, true);
        }

        /// <summary>
        /// Adds the specified element.
        /// </summary>
        /// <param name="element">The element to add.</param>
        /// <param name="isEnabled">Whether or not the element is enabled.</param>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="InvalidOperationException">The element already exists in the tier.</exception>
        public void AddElement(ReportElementIdentity element, bool isEnabled)
        {
            this.elements.Add(element, isEnabled);
        }

        /// <summary>
        /// Removes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns><c>true</c> if the item is found and removed; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        public bool RemoveElement(ReportElementIdentity element)
        {
            return this.elements.Remove(element);
        }

        /// <summary>
        /// Removes the elements with the specified enabled state.
        /// </summary>
        /// <param name="enabled">The enabled state of elements to remove.</param>
        public void RemoveByEnabled(bool enabled)
        {
            this.elements.RemoveByEnabled(enabled);
        }

        /// <summary>
        /// Removes all group elements from this instance.
        /// </summary>
        public void RemoveAllElements()
        {
            this.elements.Clear();
        }

        public void SetElementEnabled(ReportElementIdentity element, bool isEnabled)
        {
            // An element not in the tier is ignored instead of added.
            if (ContainsElement(element))
            {
                elements.EnableElement(element, isEnabled);
            }
        }
        
        public bool? IsElementEnabled(ReportElementIdentity element)
        {
            // Null means the element is absent from the tier, as distinct from disabled (false).
            return this.elements.TryGetValue(element, out bool enabled) ? enabled : (bool?)null;
        }

        public bool ContainsElement(ReportElementIdentity element)
        {
            return this.elements.TryGetValue(element, out _);
        }

        internal void UpdateGroupEntityIdentity(GroupEntity newGroupIdentity)
        {
            // Used when a group moves to another instance; a tier already in a
            // ReportGroupTierCollection keeps its old key there until it is re-added.
            GroupEntity = newGroupIdentity;
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToElement();
            // An empty element carries no content, so Level, entity and elements keep their
            // current values.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // A missing level attribute reads as 0.
            Level = reader.GetAttributeValue(LevelAttributeName, 0);

            // read the level element
            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement &&
                   reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName.Equals("elements", StringComparison.Ordinal))
                    {
                        var tierElements = new TierElementSet();
                        // Elements are read with the adapter of the current GroupEntity, so if the
                        // entity element comes after the elements, the old adapter is used.
                        tierElements.ReadXml(GroupEntity.AdapterId, reader);
                        this.elements = tierElements;
                    }
                    else if (XNode.ReadFrom(reader) is XElement element &&
                        element.Name.LocalName.Equals("entity", StringComparison.Ordinal))
                    {
                        // XNode.ReadFrom advances the reader past the whole element, so the loop
                        // moves on even when the element is neither known name.
                        GroupEntity = GroupEntity.FromXml(element);
                    }
                }
                else
                {
                    // Text, comments and whitespace are skipped so the loop always makes progress.
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The level is written as an attribute, and so must come before any child element is
            // written.
            writer.WriteAttributeString(LevelAttributeName, XmlConvert.ToString(Level));
      
            GroupEntity.ToXml().WriteTo(writer);
        
            this.elements.WriteXml(writer);
        }
        #endregion

        public ReportGroupTier DeepClone()
        {
            // The elements field is replaced after construction so the copy is a cloned set, not a
            // fresh empty one, and the two tiers share no state.
            return new ReportGroupTier(GroupEntity.DeepClone(), Level)
            {
                elements = this.elements.DeepClone()
            };
        }
    }
}
