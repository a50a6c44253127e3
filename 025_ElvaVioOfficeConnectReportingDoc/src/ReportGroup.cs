using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// A user-defined collection of report parts that is generated from the elements of its tiers:
    /// every primary element set (one element of each tier) can be assigned to one part of the
    /// sheet. Parts whose set has left the group, or whose elements are disabled, are unassigned.
    /// </summary>
    public class ReportGroup : IDeepCloneable<ReportGroup>
    {
        private const string IdAttributeName = "id";
        private const string LastModifiedDateAttributeName = "lastModifiedDate";
        private const string LastUpdatedDateAttributeName = "lastUpdatedDate";
        private const string TiersElementName = "tiers";
        private const string TierElementName = "tier";
        private const string PartsElementName = "parts";
        private const string PartElementName = "part";
        private const string PartIdAttributeName = "id";

        private ReportGroupTierCollection tiers = new ReportGroupTierCollection(Enumerable.Empty<ReportGroupTier>());

        /// <summary>
        /// The part assigned to each primary element set, in the order of assignment.
        /// </summary>
        private List<KeyValuePair<PrimaryElementSet, ReportPart>> assignments = new List<KeyValuePair<PrimaryElementSet, ReportPart>>();

        /// <summary>
        /// Raised when a part is assigned to the group.
        /// </summary>
        public event EventHandler<GroupPartEventArgs> PartAdded;

        /// <summary>
        /// Raised when a part leaves the group.
        /// </summary>
        public event EventHandler<GroupPartEventArgs> PartRemoved;

        /// <summary>
        /// Used when the group is read from XML.
        /// </summary>
        internal ReportGroup()
        {
        }

        /// <summary>
        /// Creates a group with one tier for the given primary entity.
        /// </summary>
        internal ReportGroup(GroupEntity primaryEntity)
        {
            if (primaryEntity == null)
            {
                throw new ArgumentNullException(nameof(primaryEntity));
            }

            this.Id = Guid.NewGuid();
            this.tiers.Add(new ReportGroupTier(primaryEntity, 0));
            this.LastModifiedDate = DateTime.Now;
            this.LastUpdatedDate = this.LastModifiedDate;
        }

        /// <summary>
        /// Gets the identifier of the group.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets when the user last changed the group's elements.
        /// </summary>
        public DateTime LastModifiedDate { get; private set; }

        /// <summary>
        /// Gets when the group's elements were last updated from the data source.
        /// </summary>
        public DateTime LastUpdatedDate { get; private set; }

        /// <summary>
        /// Gets the name shown for the group: its primary entities.
        /// </summary>
        public string DisplayName => string.Join(", ", this.PrimaryEntityIdentities);

        /// <summary>
        /// Gets the tiers of the group, by level.
        /// </summary>
        public IEnumerable<ReportGroupTier> ReportGroupTiers => this.tiers.OrderBy(t => t.Level);

        /// <summary>
        /// Gets the primary entities of the group.
        /// </summary>
        internal IEnumerable<GroupEntity> PrimaryEntities => this.ReportGroupTiers.Select(t => t.GroupEntity);

        /// <summary>
        /// Gets the identities of the primary entities of the group.
        /// </summary>
        public IEnumerable<EntityIdentity> PrimaryEntityIdentities => this.ReportGroupTiers.Select(t => t.EntityIdentity);

        /// <summary>
        /// Gets every primary element set of the group: one element of each tier, enabled or not.
        /// </summary>
        public IEnumerable<PrimaryElementSet> PrimaryElementSets
        {
            get
            {
                IEnumerable<IEnumerable<ReportElementIdentity>> sets = new[] { Enumerable.Empty<ReportElementIdentity>() };
                foreach (var tier in this.ReportGroupTiers)
                {
                    var tierElements = tier.Elements.ToList();
                    sets = sets.SelectMany(s => tierElements.Select(e => s.Concat(new[] { e })));
                }

                return this.tiers.Count == 0
                    ? Enumerable.Empty<PrimaryElementSet>()
                    : sets.Select(s => new PrimaryElementSet(s)).ToList();
            }
        }

        /// <summary>
        /// Gets the primary element sets that have a part.
        /// </summary>
        public IEnumerable<PrimaryElementSet> AssignedElementSets => this.assignments.Select(a => a.Key).ToList();

        /// <summary>
        /// Gets the primary element sets that have no part yet.
        /// </summary>
        public IEnumerable<PrimaryElementSet> UnassignedSets => this.PrimaryElementSets.Where(s => !this.assignments.Any(a => a.Key.Equals(s))).ToList();

        /// <summary>
        /// Gets the parts of the group.
        /// </summary>
        public IEnumerable<ReportPart> Parts => this.assignments.Where(a => a.Value != null).Select(a => a.Value).ToList();

        /// <summary>
        /// Gets the part assigned to the given primary element set; null if it has none.
        /// </summary>
        public ReportPart GetPart(PrimaryElementSet set)
        {
            return this.assignments.FirstOrDefault(a => a.Key.Equals(set)).Value;
        }

        /// <summary>
        /// Gets the primary element set whose part is at the given location; null if none is.
        /// </summary>
        public PrimaryElementSet GetPrimaryElementSet(Location location)
        {
            return this.assignments.FirstOrDefault(a => a.Value != null && a.Value.Location.Equals(location)).Key;
        }

        /// <summary>
        /// Assigns a part to a primary element set of the group.
        /// </summary>
        public void AddPart(PrimaryElementSet set, Part part)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            // A null part still records the set as assigned, without a part.
            if (part != null && !(part is ReportPart))
            {
                throw new ArgumentException("The part must be a report part.", nameof(part));
            }

            var reportPart = (ReportPart)part;

            // A set has one part at most, so a new part replaces the old one.
            this.RemoveAssignments(a => a.Key.Equals(set));
            this.assignments.Add(new KeyValuePair<PrimaryElementSet, ReportPart>(set, reportPart));
            if (reportPart != null)
            {
                this.PartAdded?.Invoke(this, new GroupPartEventArgs(reportPart));
            }
        }

        /// <summary>
        /// Removes the part at the given location from the group.
        /// </summary>
        /// <returns><c>true</c> if the group had a part at the location.</returns>
        public bool RemovePart(Location location)
        {
            return this.RemoveAssignments(a => a.Value != null && a.Value.Location.Equals(location)) > 0;
        }

        public bool ContainsPrimaryEntity(GroupEntity primaryEntity)
        {
            return this.tiers.ContainsPrimaryEntityIdentity(primaryEntity);
        }

        public bool ContainsElement(ReportElementIdentity element)
        {
            return this.tiers.Any(t => t.ContainsElement(element));
        }

        public bool IsElementDisabled(ReportElementIdentity element)
        {
            return this.tiers.Any(t => t.IsElementEnabled(element) == false);
        }

        /// <summary>
        /// Makes the given elements the enabled elements of the primary tier.
        /// </summary>
        internal void SetEnabledElements(IEnumerable<ReportElementIdentity> elements)
        {
            this.SetElements(elements, true);
        }

        /// <summary>
        /// Makes the given elements the disabled elements of the primary tier; null disables none.
        /// </summary>
        internal void SetDisabledElements(IEnumerable<ReportElementIdentity> elements)
        {
            this.SetElements(elements, false);
        }

        /// <summary>
        /// Makes the given elements the elements of the primary tier. Elements already in the tier
        /// keep their enabled state, new ones are enabled, and the parts of elements that left are
        /// removed.
        /// </summary>
        public void UpdateElements(IEnumerable<ReportElementIdentity> elements)
        {
            var tier = this.PrimaryTier;
            var newElements = (elements ?? Enumerable.Empty<ReportElementIdentity>()).ToList();
            foreach (var element in tier.Elements.Except(newElements).ToList())
            {
                tier.RemoveElement(element);
            }

            foreach (var element in newElements.Where(e => !tier.ContainsElement(e)))
            {
                tier.AddElement(element, true);
            }

            this.RemoveUnmatchedParts();
        }

        /// <summary>
        /// Enables and disables elements of the primary tier, adding those it doesn't hold yet,
        /// and removes the parts of the elements that are now disabled.
        /// </summary>
        public void EnableAndDisableElements(IEnumerable<ReportElementIdentity> elementsToEnable, IEnumerable<ReportElementIdentity> elementsToDisable)
        {
            var tier = this.PrimaryTier;
            foreach (var element in elementsToEnable ?? Enumerable.Empty<ReportElementIdentity>())
            {
                SetOrAdd(tier, element, true);
            }

            foreach (var element in elementsToDisable ?? Enumerable.Empty<ReportElementIdentity>())
            {
                SetOrAdd(tier, element, false);
            }

            this.RemoveUnmatchedParts();
        }

        public void UpdateLastModifiedDate()
        {
            this.LastModifiedDate = DateTime.Now;
        }

        public void UpdateLastUpdatedDate()
        {
            this.LastUpdatedDate = DateTime.Now;
        }

        /// <summary>
        /// Moves the tier of the entity with the same adapter and identity to the new entity, for
        /// example when the group moves to another instance.
        /// </summary>
        internal void UpdateGroupEntity(GroupEntity newGroupEntity)
        {
            if (newGroupEntity == null)
            {
                throw new ArgumentNullException(nameof(newGroupEntity));
            }

            var allTiers = this.tiers.ToList();
            foreach (var tier in allTiers.Where(t => t.GroupEntity.AdapterId == newGroupEntity.AdapterId && t.EntityIdentity.Equals(newGroupEntity.Identity)))
            {
                tier.UpdateGroupEntityIdentity(newGroupEntity);
            }

            // The collection is rebuilt because it keys the tiers by their entity.
            this.tiers = new ReportGroupTierCollection(allTiers);
        }

        /// <summary>
        /// Points the assignments at the given parts, found by part id; assignments whose part is
        /// gone are dropped.
        /// </summary>
        internal void SyncParts(IDictionary<Guid, ReportPart> parts)
        {
            this.assignments = this.assignments
                .Where(a => a.Value != null && parts.ContainsKey(a.Value.Id))
                .Select(a => new KeyValuePair<PrimaryElementSet, ReportPart>(a.Key, parts[a.Value.Id]))
                .ToList();
        }

        public ReportGroup DeepClone()
        {
            // The clone keeps pointing at the same parts until SyncParts relinks it.
            return new ReportGroup
            {
                Id = this.Id,
                LastModifiedDate = this.LastModifiedDate,
                LastUpdatedDate = this.LastUpdatedDate,
                tiers = this.tiers.DeepClone(),
                assignments = this.assignments.Select(a => new KeyValuePair<PrimaryElementSet, ReportPart>(a.Key.DeepClone(), a.Value)).ToList()
            };
        }

        /// <summary>
        /// Writes the group's attributes and content into the "group" element the caller opened.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(this.Id));
            writer.WriteAttributeString(LastModifiedDateAttributeName, XmlConvert.ToString(this.LastModifiedDate, XmlDateTimeSerializationMode.RoundtripKind));
            writer.WriteAttributeString(LastUpdatedDateAttributeName, XmlConvert.ToString(this.LastUpdatedDate, XmlDateTimeSerializationMode.RoundtripKind));

            writer.WriteEnumerable(this.ReportGroupTiers, TiersElementName, (w, tier) =>
            {
                w.WriteStartElement(TierElementName);
                tier.WriteXml(w);
                w.WriteEndElement();
            });

            writer.WriteEnumerable(this.assignments.Where(a => a.Value != null), PartsElementName, (w, assignment) =>
                new XElement(PartElementName,
                    new XAttribute(PartIdAttributeName, XmlConvert.ToString(assignment.Value.Id)),
                    assignment.Key.Select(e => e.ToXml())).WriteTo(w));
        }

        /// <summary>
        /// Reads the "group" element the reader is on, taking the parts from
        /// <paramref name="getPart"/> by id, and leaves the reader after it.
        /// </summary>
        internal void ReadXml(XmlReader reader, Func<Guid, ReportPart> getPart)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var element = (XElement)XNode.ReadFrom(reader);
            this.Id = element.GetAttributeValue(IdAttributeName, Guid.Empty);
            this.LastModifiedDate = ReadDate(element, LastModifiedDateAttributeName);
            this.LastUpdatedDate = ReadDate(element, LastUpdatedDateAttributeName);

            var readTiers = new List<ReportGroupTier>();
            foreach (XElement tierElement in element.Element(TiersElementName)?.Elements(TierElementName) ?? Enumerable.Empty<XElement>())
            {
                var tier = new ReportGroupTier();
                using (XmlReader tierReader = tierElement.CreateReader())
                {
                    tierReader.MoveToContent();
                    tier.ReadXml(tierReader);
                }

                readTiers.Add(tier);
            }

            this.tiers = new ReportGroupTierCollection(readTiers);

            // Set elements are written with the identities' own XML, which the primary entity's
            // adapter reads back.
            var context = new ElementDeserializationContext(this.PrimaryEntities.FirstOrDefault()?.AdapterId ?? 0);
            this.assignments.Clear();
            foreach (XElement partElement in element.Element(PartsElementName)?.Elements(PartElementName) ?? Enumerable.Empty<XElement>())
            {
                ReportPart part = getPart?.Invoke(partElement.GetAttributeValue(PartIdAttributeName, Guid.Empty));
                if (part != null)
                {
                    var set = new PrimaryElementSet(partElement.Elements().Select(e => e.ToEntityIdentity(context)).OfType<ReportElementIdentity>());
                    this.assignments.Add(new KeyValuePair<PrimaryElementSet, ReportPart>(set, part));
                }
            }
        }

        private static DateTime ReadDate(XElement element, string attributeName)
        {
            string value = element.Attribute(attributeName)?.Value;
            return string.IsNullOrEmpty(value) ? DateTime.MinValue : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
        }

        private ReportGroupTier PrimaryTier =>
            this.ReportGroupTiers.FirstOrDefault() ?? throw new InvalidOperationException("The group has no tier.");

        private void SetElements(IEnumerable<ReportElementIdentity> elements, bool enabled)
        {
            var tier = this.PrimaryTier;
            tier.RemoveByEnabled(enabled);
            foreach (var element in elements ?? Enumerable.Empty<ReportElementIdentity>())
            {
                SetOrAdd(tier, element, enabled);
            }

            this.RemoveUnmatchedParts();
        }

        private static void SetOrAdd(ReportGroupTier tier, ReportElementIdentity element, bool enabled)
        {
            if (tier.ContainsElement(element))
            {
                tier.SetElementEnabled(element, enabled);
            }
            else
            {
                tier.AddElement(element, enabled);
            }
        }

        /// <summary>
        /// Removes the parts whose set is no longer a set of the group or holds a disabled element.
        /// </summary>
        private void RemoveUnmatchedParts()
        {
            var sets = new HashSet<PrimaryElementSet>(this.PrimaryElementSets);
            this.RemoveAssignments(a => !sets.Contains(a.Key) || a.Key.Any(this.IsElementDisabled));
        }

        private int RemoveAssignments(Func<KeyValuePair<PrimaryElementSet, ReportPart>, bool> predicate)
        {
            var removed = this.assignments.Where(predicate).ToList();
            foreach (var assignment in removed)
            {
                this.assignments.Remove(assignment);
                if (assignment.Value != null)
                {
                    this.PartRemoved?.Invoke(this, new GroupPartEventArgs(assignment.Value));
                }
            }

            return removed.Count;
        }
    }
}
