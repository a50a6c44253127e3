/*
 * Holds the report-wide state of a workbook document: report date and refresh time, criteria and
 * suppressions, options, per-adapter settings, instance info, and a map from group entities to the
 * sheet/group pairs that use them. OnSheetAdded and OnSheetRemoved keep that map in step with the
 * report groups on each sheet, and UpdateGroupKey re-keys an entry when an entity's identity
 * changes. WriteXml emits a properties element followed by one child element per member. ReadXml
 * accepts those children in any order, dispatching each by local name and skipping unknown ones.
 * DeepClone copies each member through its own DeepClone, optionally leaving the group map empty.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public class ReportDocumentDefinition : IDocumentDefinition, IXmlSerializable, IDeepCloneable<IDocumentDefinition>, ICriteriaDefinition
    {
        /// <summary>
        /// WriteXml and ReadElements share these names, so renaming one changes the stored format,
        /// and documents written with the previous name would no longer be read into that member.
        /// </summary>
        const string PropertiesElementName = "properties";
        const string VersionAttributeName = "version";
        const string RevisionAttributeName = "revision";
        const string CriteriaElementName = "criteria";
        const string IsCriteriaEnabledAttributeName = "isCriteriaEnabled";
        const string ReportDateElementName = "reportDate";
        const string LastRefreshTimeElementName = "lastRefreshTime";
        const string ReportSettingsElementName = "adapterReportOptions";
        const string ReportSettingElementName = "option";
        const string SuppressionsAttributeName = "suppressions";
        const string OptionsElementName = "options";
        const string IsHiddenLocationsActiveElementName = "areLocationsHidden";
        const string InstanceElementName = "instance";

        /// <summary>
        /// Gets or sets the report criteria.
        /// </summary>
        /// <value>
        /// The criteria.
        /// </value>
        public ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Gets or sets whether the report criteria are enabled.
        /// </summary>
        /// <value>
        /// If set to <c>true</c>, the report will use the criteria to filter its data.
        /// </value>
        public bool IsCriteriaEnabled { get; set; }

        /// <summary>
        /// Gets or sets the last answer refresh time.
        /// </summary>
        /// <value>
        /// The last refresh time.
        /// </value>
        public DateTime LastRefreshTime { get; set; }

        /// <summary>
        /// Gets or sets the report date.
        /// </summary>
        /// <value>
        /// The report date.
        /// </value>
        public DateTime ReportDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Gets the report settings.
        /// </summary>
        public ReportSettingsCollection ReportSettings { get; private set; } = new ReportSettingsCollection();

        /// <summary>
        /// Gets or sets the report suppressions.
        /// </summary>
        public ReportSuppressions Suppressions { get; set; } = ReportSuppressions.ZeroRows | ReportSuppressions.BlankRows;

        /// <summary>
        /// Gets relevant report options (such as locations).
        /// </summary>
        /// <value>
        /// The report options.
        /// </value>
        public ReportOptions Options { get; private set; }

        /// <summary>
        /// Gets or sets whether the hidden locations toggle is active.
        /// </summary>
        /// <value>
        /// The hidden locations state.
        /// </value>
        public bool AreLocationsHidden { get; set; }

        /// <summary>
        /// Keys of the group map. An entity read from a group element with no correlations still
        /// appears here with an empty set.
        /// </summary>
        internal IEnumerable<GroupEntity> GroupEntities => groups.Keys;

        public bool HasGroups => groups.Count > 0;

        /// <summary>
        /// Maps a group entity to the set of (sheet id, group id) correlations for report groups
        /// that list it as a primary entity. AddGroupInfo and ReadGroup create entries, and
        /// RemoveGroupInfo drops an entry once its set becomes empty.
        /// </summary>
        private Dictionary<GroupEntity, HashSet<ReportGroupSheetCorrelation>> groups = new Dictionary<GroupEntity, HashSet<ReportGroupSheetCorrelation>>();

        public int Version { get; set; } = ReportDocumentVersion.LatestVersion;

        public int Revision { get; set; } = ReportDocumentVersion.LatestRevision;

        public ReportInstanceInfo InstanceInfo { get; private set; }

        /// <summary>
        /// Used by deserialization and cloning. InstanceInfo stays null and ReportSettings stays
        /// empty, so WriteXml omits the instance element until SetInstanceInfo or ReadXml fills it.
        /// </summary>
        public ReportDocumentDefinition()
        {
            Options = new ReportOptions();
        }

        /// <summary>
        /// Seeds ReportSettings with one entry for the instance's data adapter. instanceInfo is
        /// null-checked before its adapter id is read, and reportOptions only after that entry has
        /// been added.
        /// </summary>
        public ReportDocumentDefinition(DateTime reportDate, ReportInstanceInfo instanceInfo, ReportOptions reportOptions)
        {
            ReportDate = reportDate;
            InstanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));

            var settings = new AdapterReportSettings(InstanceInfo.DataAdapterId, AdapterObjectCreator.CreateReportSettings(InstanceInfo.DataAdapterId));
            ReportSettings.Add(settings);

            Options = reportOptions ?? throw new ArgumentNullException(nameof(reportOptions));
        }

        /// <summary>
        /// Only replaces the instance info; settings for the new adapter are not added here but on
        /// demand through GetOrAddReportSettings.
        /// </summary>
        public void SetInstanceInfo(ElvaVio.Reporting.DataAdapter.DataInstance dataInstance)
        {
            InstanceInfo = new ReportInstanceInfo(dataInstance);
        }

        /// <summary>
        /// Gets the report settings by adapter id. If settings were not present, creates new ones.
        /// </summary>
        /// <param name="adapterId">Adapter id.</param>
        public ElvaVio.Reporting.DataAdapter.IReportSettings GetOrAddReportSettings(int adapterId)
        {
            // SingleOrDefault throws InvalidOperationException if two entries share this adapter
            // id, so the collection is meant to hold at most one per id. A matching entry whose
            // ReportSettings is null counts as missing.
            var settings = ReportSettings.SingleOrDefault(s => s.AdapterId == adapterId)?.ReportSettings;

            if (settings == null)
            {
                var adapterSettings = new AdapterReportSettings(adapterId, AdapterObjectCreator.CreateReportSettings(adapterId));
                settings = adapterSettings.ReportSettings;

                // Settings are stored only when the creator yields something. Otherwise the method
                // returns null and leaves the collection unchanged.
                if (settings != null)
                {
                    ReportSettings.Add(adapterSettings);
                }
            }

            return settings;
        }

        /// <summary>
        /// Gets the report settings by data instance. If settings were not present, creates new ones.
        /// </summary>
        public ElvaVio.Reporting.DataAdapter.IReportSettings GetOrAddReportSettings(ElvaVio.Reporting.DataAdapter.DataInstance instance)
        {
            // The instance is checked through Throw.IfNull, passing the instance element name,
            // before its DataAdapterId is used to find or create settings.
            return GetOrAddReportSettings(Throw.IfNull(instance, InstanceElementName).DataAdapterId);
        }

        /// <summary>
        /// Moves an entity's correlation set from its old identity to its new one. Equal identities
        /// are a no-op, and an old identity that is not in the map is ignored. If the new identity
        /// is already a key, Dictionary.Add throws ArgumentException.
        /// </summary>
        internal void UpdateGroupKey((GroupEntity oldIdentity, GroupEntity newIdentity) keys)
        {
            if (keys.oldIdentity == null || keys.newIdentity == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            if (keys.oldIdentity.Equals(keys.newIdentity))
            {
                return;
            }

            HashSet<ReportGroupSheetCorrelation> infos;
            if (groups.TryGetValue(keys.oldIdentity, out infos))
            {
                groups.Remove(keys.oldIdentity);
                groups.Add(keys.newIdentity, infos);
            }
        }

        #region IXmlSerializable members
        /// <summary>
        /// Name of the wrapper element. WriteXml writes only the content inside it, and ReadXml
        /// consumes the wrapper's start and end tags itself.
        /// </summary>
        public string ElementName => "reportDocumentDefinition";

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

            // MoveToElement returns from an attribute to its element. An empty wrapper is consumed
            // whole and leaves every member at its current value.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            // Runs until the wrapper's end tag. ReadElements must fully consume each child it is
            // given, or the reader would not advance. Whitespace and other non-element nodes are
            // skipped.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    ReadElements(reader);
                }
                else
                {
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

            // Suppressions are stored as the integer value of the flags enum, so the default
            // ZeroRows | BlankRows is written as the bitwise OR of those two values. With no
            // content, XmlWriter emits this element self-closed.
            writer.WriteStartElement(PropertiesElementName);
            writer.WriteAttributeString(VersionAttributeName, XmlConvert.ToString(Version));
            writer.WriteAttributeString(RevisionAttributeName, XmlConvert.ToString(Revision));
            writer.WriteAttributeString(IsCriteriaEnabledAttributeName, XmlConvert.ToString(IsCriteriaEnabled));
            writer.WriteAttributeString(SuppressionsAttributeName, XmlConvert.ToString((int)Suppressions));
            writer.WriteEndElement();

            // The criteria element is omitted when Criteria is null. Reading a document without it
            // leaves Criteria as it was, which is null on a fresh definition.
            if (Criteria != null)
            {
                writer.WriteStartElement(CriteriaElementName);
                Criteria.WriteXml(writer);
                writer.WriteEndElement();
            }

            // ReportDate is written without an offset and reads back as the same wall-clock date.
            // LastRefreshTime is converted to UTC here and back to local time on read, so it
            // round-trips as the same instant across time zones.
            writer.WriteElementString(ReportDateElementName, XmlConvert.ToString(ReportDate, XmlDateTimeSerializationMode.Unspecified));
            writer.WriteElementString(LastRefreshTimeElementName, XmlConvert.ToString(LastRefreshTime.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));
            writer.WriteStartElement(OptionsElementName);
            Options.WriteXml(writer);
            writer.WriteEndElement();

            // Nothing is written for an empty group map.
            WriteGroups(writer);

            writer.WriteElementString(IsHiddenLocationsActiveElementName, XmlConvert.ToString(AreLocationsHidden));

            WriteReportSettingsXml(writer);

            // Written last, and only when instance info exists. ReadElements recognizes this
            // element by InstanceElementName.
            InstanceInfo?.WriteXml(writer);
        }
        #endregion IXmlSerializable members

        #region IDeepCloneable
        public IDocumentDefinition DeepClone()
        {
            return DeepClone(true);
        }

        /// <summary>
        /// Copies every member except the group map, which the copy gets empty.
        /// </summary>
        public IDocumentDefinition DeepCloneWithoutGroups()
        {
            return DeepClone(false);
        }
        #endregion IDeepCloneable
        
        #region IDocumentDefinition
        /// <summary>
        /// For each report group on the sheet, records a (sheet id, group id) correlation under
        /// every primary entity of that group. For example, sheet 3 holding group 7 with primary
        /// entities A and B adds (3, 7) to both A's and B's sets. Sheets without a
        /// ReportSheetDefinition are ignored.
        /// </summary>
        public void OnSheetAdded(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return;
            }

            foreach (ReportGroup group in sheetDefinition.Groups)
            {
                ReportGroupSheetCorrelation groupInfo = new ReportGroupSheetCorrelation(sheet.Id, group.Id);
                foreach (GroupEntity primaryEntity in group.PrimaryEntities)
                {
                    AddGroupInfo(primaryEntity, groupInfo);
                }
            }
        }

        public void OnSheetRemoved(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return;
            }

            // Go through the groups on this sheet and remove their sheet association from the Groups collection
            foreach (ReportGroup group in sheetDefinition.Groups)
            {
                // The correlation is rebuilt from the ids rather than looked up. Removal therefore
                // matches what OnSheetAdded stored only through ReportGroupSheetCorrelation's
                // equality.
                ReportGroupSheetCorrelation groupInfo = new ReportGroupSheetCorrelation(sheet.Id, group.Id);
                foreach (GroupEntity primaryEntity in group.PrimaryEntities)
                {
                    RemoveGroupInfo(primaryEntity, groupInfo);
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty sequence, for an entity that has no entry.
        /// </summary>
        internal IEnumerable<ReportGroupSheetCorrelation> GetGroupInfo(GroupEntity entityIdentity)
        {
            groups.TryGetValue(entityIdentity, out HashSet<ReportGroupSheetCorrelation> sheetAssociation);

            return sheetAssociation;
        }

        internal void AddGroupInfo(GroupEntity entityIdentity, ReportGroupSheetCorrelation info)
        {
            // Creates the entity's set on first use, so later correlations for the same entity
            // share one set.
            if (!groups.TryGetValue(entityIdentity, out HashSet<ReportGroupSheetCorrelation> association))
            {
                association = new HashSet<ReportGroupSheetCorrelation>();
                groups[entityIdentity] = association;
            }
            association.Add(info);
        }

        internal void RemoveGroupInfo(GroupEntity entityIdentity, ReportGroupSheetCorrelation info)
        {
            if (!groups.TryGetValue(entityIdentity, out HashSet<ReportGroupSheetCorrelation> e))
            {
                return;
            }

            // The entry is removed only when this call actually took out the last correlation,
            // which keeps HasGroups and GroupEntities limited to entities still referenced. An
            // unknown entity or correlation is ignored.
            if (e.Remove(info) && e.Count == 0)
            {
                groups.Remove(entityIdentity);
            }
        }
        #endregion IDocumentDefinition

        #region implementation

        private ReportDocumentDefinition DeepClone(bool includeGroups)
        {
            // Starts from the parameterless constructor, whose fresh ReportOptions is then
            // replaced by the cloned Options. Private setters and the groups field are reachable
            // because this code is inside the same class. When groups are included, both the
            // entity keys and every correlation are cloned.
            return new ReportDocumentDefinition
            {
                ReportDate = ReportDate,
                AreLocationsHidden = AreLocationsHidden,
                Criteria = Criteria?.DeepClone() as ReportCriteria,
                IsCriteriaEnabled = IsCriteriaEnabled,
                LastRefreshTime = LastRefreshTime,
                ReportSettings = ReportSettings.DeepClone(),
                Version = Version,
                Revision = Revision,
                Suppressions = Suppressions,
                Options = Options.DeepClone(),
                InstanceInfo = InstanceInfo?.DeepClone(),
                groups = includeGroups ? groups.ToDictionary(
                    e => e.Key.DeepClone(),
                    e => new HashSet<ReportGroupSheetCorrelation>(e.Value.Select(v => v.DeepClone())))
                : new Dictionary<GroupEntity, HashSet<ReportGroupSheetCorrelation>>()
            };
        }

        private void WriteReportSettingsXml(XmlWriter writer)
        {
            // The wrapper is written even when ReportSettings is empty, with one option element
            // per adapter entry; AdapterReportSettings writes that entry's contents.
            writer.WriteStartElement(ReportSettingsElementName);
            foreach (var adapterSettings in ReportSettings)
            {
                writer.WriteStartElement(ReportSettingElementName);
                adapterSettings.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement(); //ReportSettingsElementName
        }

        private void ReadReportSettingsXml(XmlReader reader)
        {
            // Entries are appended to the settings already present. Reading into a definition that
            // already holds an entry for the same adapter id therefore leaves two, and
            // GetOrAddReportSettings would then throw for that id.
            foreach (var adapterSettings in reader.GetCollection<AdapterReportSettings>(ReportSettingElementName))
            {
                ReportSettings.Add(adapterSettings);
            }
        }

        private void ReadElements(XmlReader reader)
        {
            // Each branch must consume its whole element so that the ReadXml loop moves forward.
            // Unrecognized names fall through to Skip.
            switch (reader.LocalName)
            {
                case PropertiesElementName:
                    Version = reader.GetAttributeValue<int>(VersionAttributeName);
                    Revision = reader.GetAttributeValue<int>(RevisionAttributeName);
                    IsCriteriaEnabled = reader.GetAttributeValue<bool>(IsCriteriaEnabledAttributeName);
                    Suppressions = reader.GetAttributeValue<ReportSuppressions>(SuppressionsAttributeName);
                    // All data of this element is in its attributes and WriteXml writes it
                    // self-closed, so a single Read steps past it.
                    reader.Read();
                    break;

                case CriteriaElementName:
                    // A fresh ReportCriteria replaces any existing one before it reads the
                    // element.
                    Criteria = new ReportCriteria();
                    Criteria.ReadXml(reader);
                    break;

                case ReportDateElementName:
                    ReportDate = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Unspecified);
                    break;

                case LastRefreshTimeElementName:
                    LastRefreshTime = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc).ToLocalTime();
                    break;

                case ReportSettingsElementName:
                    ReadReportSettingsXml(reader);
                    break;

                case OptionsElementName:
                    // Unlike Criteria, Options is read into the existing instance created by a
                    // constructor.
                    Options.ReadXml(reader);
                    break;

                case IsHiddenLocationsActiveElementName:
                    AreLocationsHidden = reader.GetElementValue<bool>();
                    break;

                // The "groups" and "group" names are literals here, in ReadGroups and in
                // WriteGroups, and must stay in step.
                case "groups":
                    ReadGroups(reader);
                    break;

                case InstanceElementName:
                    InstanceInfo = new ReportInstanceInfo();
                    InstanceInfo.ReadXml(reader);
                    break;

                default:
                    reader.Skip();
                    break;
            }
        }

        private void WriteGroups(XmlWriter writer)
        {
            if (groups.Count == 0)
            {
                return;
            }

            // Each map entry becomes a group element: the entity's XML comes first, then one
            // element per correlation. ReadGroup depends on this order and takes the first child
            // element as the entity.
            writer.WriteEnumerable(groups, "groups", (XmlWriter w, KeyValuePair<GroupEntity, HashSet<ReportGroupSheetCorrelation>> p) =>
            {
                w.WriteStartElement("group");
                p.Key.ToXml().WriteTo(w);

                if (p.Value == null)
                {
                    return;
                }

                foreach (ReportGroupSheetCorrelation info in p.Value)
                {
                    info.ToXml().WriteTo(w);
                }
                w.WriteEndElement(); // group
            });
        }

        private void ReadGroups(XmlReader reader)
        {
            // Uses the same empty-element check and child loop as ReadXml. Only group children are
            // read; everything else is skipped.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName.Equals("group", StringComparison.Ordinal))
                    {
                        ReadGroup(reader);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        private void ReadGroup(XmlReader reader)
        {
            // An empty group element carries no entity and is skipped without adding anything.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            // XNode.ReadFrom consumes the whole first child and moves the reader to the next node.
            // If that node is not an element, for example text, the cast yields null and the
            // document is rejected.
            var geElem = XNode.ReadFrom(reader) as XElement;
            if (geElem == null)
            {
                throw new XmlFormatException("Expected element wasn't found.");
            }

            var ge = GroupEntity.FromXml(geElem);
            var infos = new HashSet<ReportGroupSheetCorrelation>();

            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // ReadFrom also advances past each correlation element, which is what moves
                    // this loop forward.
                    var groupInfoElem = XNode.ReadFrom(reader) as XElement;
                    if (groupInfoElem != null)
                    {
                        var info = ReportGroupSheetCorrelation.FromXml(groupInfoElem);
                        infos.Add(info);
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();

            // Dictionary.Add throws ArgumentException if the same entity appears twice in the
            // document or is already in the map. A group with no correlation children is still
            // added, with an empty set.
            groups.Add(ge, infos);
        }

        #endregion implementation
    }

    /// <summary>
    /// Pairs a report element identity with a mutable enabled flag. Injected is fixed at
    /// construction by whether the identity is an InjectedElementIdentity, and is false for a null
    /// identity because the type test fails on null.
    /// </summary>
    internal class ReportElementIdentityInfo
    {
        public ElvaVio.Reporting.DataAdapter.ReportElementIdentity Identity { get; }

        /// <summary>
        /// Gets or sets whether this element is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        public bool Injected { get; }

        public ReportElementIdentityInfo(ElvaVio.Reporting.DataAdapter.ReportElementIdentity identity, bool enabled)
        {
            Identity = identity;
            Enabled = enabled;
            Injected = identity is InjectedElementIdentity;
        }
    }
}
