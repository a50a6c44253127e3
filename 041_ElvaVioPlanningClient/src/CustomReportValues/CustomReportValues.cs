namespace ElvaVio.Planning.Client.CustomReportValues
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using ElvaVio.Common;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Definition of a custom report.
    /// </summary>
    [XmlRoot("Report")]
    public sealed class Report
    {
        [XmlAttribute("suppress-zeroes")]
        [DefaultValue(SuppressDataOption.None)]
        public SuppressDataOption SuppressDataOption { get; set; }

        [XmlAttribute("show-cell-notes")]
        [DefaultValue(YesNo.None)]
        public YesNo ShowCellNotes { get; set; }

        /// <summary>
        /// Axes of the report.
        /// </summary>
        [XmlElement("axis")]
        public Collection<Axis> Axes { get; private set; }

        public Report()
        {
            this.Axes = new Collection<Axis>();
        }

        /// <summary>
        /// Adds the X axis to the report and returns it for further population.
        /// </summary>
        /// <returns>The newly created X axis.</returns>
        public Axis AddXAxis()
        {
            // The getter scans the slots, so this check stops a second X axis from silently
            // replacing the first in SetAxis.
            if (this.XAxis != null)
            {
                throw new ValidationException("There should at most one X axis.");
            }

            this.XAxis = new Axis();
            return this.XAxis;
        }

        /// <summary>
        /// Adds the Y axis to the report and returns it for further population.
        /// </summary>
        /// <returns>The newly created Y axis.</returns>
        public Axis AddYAxis()
        {
            if (this.YAxis != null)
            {
                throw new ValidationException("There should at most one Y axis.");
            }

            this.YAxis = new Axis();
            return this.YAxis;
        }

        /// <summary>
        /// Adds the Filter axis to the report and returns it for further population.
        /// </summary>
        /// <returns>The newly created Filter axis.</returns>
        public Axis AddFilterAxis()
        {
            if (this.FilterAxis != null)
            {
                throw new ValidationException("There should at most one Filter axis.");
            }

            this.FilterAxis = new Axis();
            return this.FilterAxis;
        }

        /// <summary>
        /// X axis of the report.
        /// </summary>
        private Axis XAxis
        {
            get { return this.GetAxis(AxisType.X); }
            set { this.SetAxis(AxisType.X, value); }
        }

        /// <summary>
        /// Y axis of the report.
        /// </summary>
        private Axis YAxis
        {
            get { return this.GetAxis(AxisType.Y); }
            set { this.SetAxis(AxisType.Y, value); }
        }

        /// <summary>
        /// Filter axis of the report.
        /// </summary>
        private Axis FilterAxis
        {
            get { return this.GetAxis(AxisType.Filter); }
            set { this.SetAxis(AxisType.Filter, value); }
        }

        /// <summary>
        /// Sets the axis per its type.
        /// </summary>
        /// <param name="axisType">The axis type.</param>
        /// <param name="axis">The axis value.</param>
        private void SetAxis(AxisType axisType, Axis axis)
        {
            if (this.Axes.Count == 0)
            {
                // The first axis set while the collection is empty replaces it with three empty
                // slots, one each for X, Y and Filter, so the cast below can index by AxisType.
                // This relies on X, Y and Filter being 0, 1 and 2 and on nothing else having been
                // added to Axes first.
                this.Axes = new Collection<Axis>() {null, null, null}; //Set Null Axes to correspond to X, Y and Filter axis
            }

            axis.AxisType = axisType;
            // A second SetAxis for the same type replaces the earlier axis rather than adding
            // another. An axis whose slot is taken or missing, as after reading XML, is appended.
            Axis existing = this.GetAxis(axisType);
            int index = (int) axisType;
            if (existing != null)
            {
                this.Axes[this.Axes.IndexOf(existing)] = axis;
            }
            else if (index < this.Axes.Count && this.Axes[index] == null)
            {
                this.Axes[index] = axis;
            }
            else
            {
                this.Axes.Add(axis);
            }
        }

        /// <summary>
        /// Gets the axis having the specified type.
        /// </summary>
        /// <param name="type">The axis type.</param>
        /// <returns>If an axis with the specified type exists, the axis instance; otherwise, <c>null</c>.</returns>
        private Axis GetAxis(AxisType type)
        {
            // SingleOrDefault throws if two axes share a type, which can happen only when Axes was
            // filled directly rather than through SetAxis. The null check skips the empty slots
            // left for axes not yet added.
            return Axes.SingleOrDefault(a => a != null && a.AxisType == type);
        }

        /// <summary>
        /// Performs a full validation of the report. Recommended to call before execution.
        /// </summary>
        public void Validate()
        {
            this.ValidateAxis(AxisType.X);
            this.ValidateAxis(AxisType.Y);
            this.ValidateAxis(AxisType.Filter);
        }

        /// <summary>
        /// Validates the specified report axis.
        /// </summary>
        /// <param name="axisType">The type of the axis to be validated. Only the Filter axis may be missing.</param>
        private void ValidateAxis(AxisType axisType)
        {
            // Axes is counted here instead of going through GetAxis, so duplicate axes give a
            // ValidationException rather than the exception thrown by SingleOrDefault.
            int axisCount = 0;
            Axis axis = null;
            for (int i = 0; i < this.Axes.Count; i++)
            {
                Axis reportAxis = this.Axes[i];
                if (reportAxis != null && reportAxis.AxisType == axisType)
                {
                    axis = reportAxis;
                    axisCount++;
                }
            }

            if (axisCount > 1)
            {
                throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "There must be at most one {0} axis.", axisType));
            }

            if (axisCount == 0)
            {
                // The Filter axis is optional; a report with no X axis or no Y axis fails
                // validation.
                if (axisType != AxisType.Filter)
                {
                    throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "There must be at least one {0} axis.", axisType));
                }
            }
            else
            {
                if (axis != null)
                {
                    axis.Validate();
                }
            }
        }
    }

    /// <summary>
    /// Base requirement for elements that can be themselves part of a custom query.
    /// </summary>
    public abstract class RequestElement : IXmlSerializable
    {
        /// <summary>
        /// Computes, if not already done, and returns the content key.
        /// </summary>
        public abstract int ContentKey { get; }

        /// <summary>
        /// Reads the XML for the element.
        /// </summary>
        /// <param name="reader">XmlReader reader</param>
        public abstract void ReadXml(System.Xml.XmlReader reader);

        /// <summary>
        /// Validates the RequestElement. Should be called before execution.
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Writes the XML for the element.
        /// </summary>
        /// <param name="writer">XmlWriter writer</param>
        public abstract void WriteXml(System.Xml.XmlWriter writer);

        /// <summary>
        /// No schema.
        /// </summary>
        /// <returns>Null value of XmlSchema.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }
    }

    /// <summary>
    /// Definition of a feedback from a custom report execution.
    /// </summary>
    public sealed class ResponseCoordinates
    {
        /// <summary>
        /// The coordinates of the report structure.
        /// </summary>
        [XmlArray("coords")]
        [XmlArrayItem("coord")]
        public Collection<Coordinate> Coordinates { get; private set; }

        public bool ShouldSerializeCoordinates()
        {
            return this.Coordinates != null && this.Coordinates.Count > 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseCoordinates"/> class.
        /// </summary>
        public ResponseCoordinates()
        {
            this.Coordinates = new Collection<Coordinate>();
        }
    }

    /// <summary>
    /// Definition of the result of a custom report execution.
    /// </summary>
    public sealed class ResponseReport
    {
        /// <summary>
        /// The filters of the report.
        /// </summary>
        [XmlElement("filters")]
        public ResponseCoordinates Filters { get; set; }

        /// <summary>
        /// The columns of the report cell structure.
        /// </summary>
        [XmlArray("cols")]
        [XmlArrayItem("col")]
        public Collection<Column> Columns { get; private set; }

        /// <summary>
        /// The rows of the report cell structure.
        /// </summary>
        [XmlArray("rows")]
        [XmlArrayItem("row")]
        public Collection<Row> Rows { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseReport"/> class.
        /// </summary>
        public ResponseReport()
        {
            this.Columns = new Collection<Column>();
            this.Rows = new Collection<Row>();
        }
    }

    /// <summary>
    /// A Rollup is a special element used to establish more complex calculations
    /// This Element doesn't nest any other element like tier or segment
    /// </summary>
    public sealed class Rollup : RequestElement
    {
        /// <summary>
        /// Name of the Rollup XML element.
        /// </summary>
        public const string XmlElementName = "rollup";
        private int? contentKey;

        /// <summary>
        /// Computes, if not already done, and returns the content key.
        /// </summary>
        public override int ContentKey
        {
            get
            {
                if (!this.contentKey.HasValue)
                {
                    // Element keys are sorted before they are combined, so two rollups holding the
                    // same elements in a different order get the same key, and a duplicate element
                    // still changes the key. The key is cached until AddElement clears it.
                    this.contentKey = GeneralUtility.CombineHashCodes(this.Elements.Select(e => e.ContentKey).OrderBy(k => k));
                }

                return this.contentKey.Value;
            }
        }

        /// <summary>
        /// Collection of Element in this rollup.
        /// </summary>
        public Collection<Element> Elements { get; } = new Collection<Element>();

        /// <summary>
        /// Add an Element to this rollup instance's collection of Elements.
        /// </summary>
        /// <param name="el">A valid Element instance to add to this rollup.</param>
        public void AddElement(Element el)
        {
            this.Elements.Add(el);
            // The cache is cleared after every add, because Tier keeps its elements in a set keyed
            // by ContentKey and a stale key would compare rollups wrongly.
            this.contentKey = null;
        }

        /// <summary>
        /// Adds a range of elements to the rollup.
        /// </summary>
        /// <param name="elements">The elements to be added.</param>
        public void AddElements(IEnumerable<Element> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            foreach (Element element in elements)
            {
                this.AddElement(element);
            }
        }

        /// <summary>
        /// Validates the rollup and its nested elements.
        /// </summary>
        public override void Validate()
        {
            if (this.Elements.Count == 0)
            {
                throw new ValidationException("A rollup should include at least one element.");
            }

            foreach (Element element in this.Elements)
            {
                element.Validate();
            }
        }

        public Element AddElement(string id)
        {
            Element element = new Element { Id = id };
            AddElement(element);
            return element;
        }

        public Element AddElement(string id, RollupMode rollupMode)
        {
            Element element = new Element { Id = id, RollupMode = rollupMode };
            AddElement(element);
            return element;
        }

        /// <summary>
        /// Reads the XML for Rollup.
        /// </summary>
        /// <param name="reader">XmlReader reader</param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // An empty <rollup/> has no start and end pair, so only the single Read below is
            // needed to move past it. Reading stops at the first child that is not "el", and that
            // child is not consumed.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                while (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "el")
                {
                    Element element = new Element();
                    element.ReadXml(reader);
                    // Adding to Elements directly, not through AddElement, leaves any cached key
                    // in place. This is harmless only while the rollup is newly built and its key
                    // has never been read.
                    this.Elements.Add(element);
                }
            }
            // This consumes either the end tag or the empty element, leaving the reader on the
            // next sibling as IXmlSerializable requires.
            reader.Read();
        }

        /// <summary>
        /// Writes the XML for Rollup.
        /// </summary>
        /// <param name="writer">XmlWriter writer</param>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            foreach (Element element in this.Elements)
            {
                writer.WriteStartElement("el");
                element.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Definition of a feedback from a custom report execution.
    /// </summary>
    public sealed class Row
    {
        /// <summary>
        /// The coordinates of the report structure.
        /// </summary>
        [XmlArray("coords")]
        [XmlArrayItem("coord")]
        public Collection<Coordinate> Coordinates { get; private set; }

        /// <summary>
        /// The data of the report structure.
        /// </summary>
        [XmlElement("cell")]
        public Collection<Cell> Cells { get; private set; }

        public Row()
        {
            this.Coordinates = new Collection<Coordinate>();
            this.Cells = new Collection<Cell>();
        }
    }

    /// <summary>
    /// Segment of the report axis.
    /// </summary>
    public sealed class Segment
    {
        private int? contentKey = null;

        /// <summary>
        /// Computes, if not already done, and returns the content key.
        /// </summary>
        public int ContentKey
        {
            get
            {
                if (!this.contentKey.HasValue)
                {
                    // Each tier is hashed from its type and entity id only, not its elements, so
                    // segments whose tiers have the same types and entities share a key whatever
                    // those tiers contain. Sorting the hashes makes the key independent of tier
                    // order.
                    this.contentKey = GeneralUtility.CombineHashCodes(this.Tiers.Select(t => GeneralUtility.CombineHashCodes(t.ElementType, t.EntityId)).OrderBy(h => h));
                }

                return this.contentKey.Value;
            }
        }

        /// <summary>
        /// The tiers of the segment.
        /// </summary>
        [XmlElement("tier")]
        public Collection<Tier> Tiers { get; private set; }

        public Segment()
        {
            this.Tiers = new Collection<Tier>();
        }

        /// <summary>
        /// Adds a tier.
        /// </summary>
        /// <param name="elementType">The tier element type.</param>
        /// <returns>The tier added.</returns>
        public Tier AddTier(ElementType elementType)
        {
            Tier tier = new Tier { ElementType = elementType };
            this.Tiers.Add(tier);
            this.contentKey = null;
            return tier;
        }

        /// <summary>
        /// Adds a tier.
        /// </summary>
        /// <param name="elementType">The tier element type.</param>
        /// <param name="entityId">The tier entity id.</param>
        /// <returns>The tier added.</returns>
        public Tier AddTier(ElementType elementType, string entityId)
        {
            Tier tier = new Tier { ElementType = elementType, EntityId = entityId};
            this.Tiers.Add(tier);
            this.contentKey = null;
            return tier;
        }

        /// <summary>
        /// Sorts the tiers, not nececessarily in the order they were defined.
        /// </summary>
        public void SortTiers()
        {
            // This replaces the collection with a new one, so references to the old Tiers
            // collection no longer follow the segment. The content key stays valid because it does
            // not depend on order.
            this.Tiers = new Collection<Tier>(this.Tiers.OrderBy(t => t.ElementType).ThenBy(t => t.EntityId).ThenBy(t => t.ContentKey).ToArray());
        }

        /// <summary>
        /// Validates the segment.
        /// </summary>
        public void Validate()
        {
            // Emptiness and duplicate types are checked before any tier is validated, so those
            // errors are reported ahead of errors inside a tier.
            this.ValidateAtLeastOneTierPerSegment();
            this.ValidateNoTiersOfSameType();
            foreach (Tier tier in this.Tiers)
            {
                tier.Validate();
            }
        }

        /// <summary>
        /// Validate that the segment has at least one tier.
        /// </summary>
        private void ValidateAtLeastOneTierPerSegment()
        {
            if (this.Tiers.Count == 0)
            {
                throw new ValidationException("There must be at least one tier per segment.");
            }
        }

        /// <summary>
        /// Validates that the segment has no more than one tier of a given type.
        /// </summary>
        private void ValidateNoTiersOfSameType()
        {
            Dictionary<string, Tier> tiersById = new Dictionary<string, Tier>();
            foreach (var tier in this.Tiers)
            {
                string key = GetKeyFor(tier);
                if (tiersById.ContainsKey(key))
                {
                    throw new ValidationException("A segment should not have two tiers of the same type.");
                }

                tiersById.Add(key, tier);
            }
        }

        /// <summary>
        /// Gets the key for the given tier.
        /// </summary>
        /// <param name="tier">The tier.</param>
        /// <returns>The key for the tier.</returns>
        private static string GetKeyFor(Tier tier)
        {
            string key = tier.ElementType.ToString();
            // The entity id becomes part of the key only when it is set, so two Dimension tiers
            // with different entity ids count as different tiers, while two Currency tiers clash.
            // For example, Dimension with entity 12 gives "Dimension12".
            if (tier.EntityId != Constants.InvalidId)
            {
                key = key + tier.EntityId.ToString(CultureInfo.InvariantCulture);
            }

            return key;
        }
    }

    /// <summary>
    /// Tier of the report segment.
    /// </summary>
    public sealed class Tier : IXmlSerializable
    {
        #region Constants and Fields

        /// <summary>
        /// Name of the Type XML attribute.
        /// </summary>
        private const string TypeAttributeName = "type";

        /// <summary>
        /// Name of the EntityId XML attribute.
        /// </summary>
        private const string EntityIdAttributeName = "entity-id";

        /// <summary>
        /// The cached content key of this tier.
        /// </summary>
        private int? contentKey = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Tier class for a specified element type. It will fail for tiers that require an entity ID.
        /// </summary>
        /// <param name="elementType">The tier element type.</param>
        public Tier(ElementType elementType)
        {
            if (elementType == ElementType.None)
            {
                throw new ArgumentException("Value can't be None.", "elementType");
            }

            this.ElementType = elementType;

            // The type is assigned before this check because RequiresEntityId reads it. As a
            // result, the two-argument constructor cannot be used for types that need an entity
            // id, since chaining to this constructor throws first.
            if (this.RequiresEntityId)
            {
                throw new ArgumentException("A tier of the specified type must be created with an entity ID.", "elementType");
            }
        }

        /// <summary>
        /// Initializes a new instance of the Tier class for a specified element type and entity.
        /// </summary>
        /// <param name="elementType">The tier element type.</param>
        /// <param name="entityId">The tier entity id.</param>
        public Tier(ElementType elementType, string entityId)
            : this(elementType)
        {
            this.EntityId = entityId;
        }

        /// <summary>
        /// Initializes a new instance of the Tier class.
        /// </summary>
        public Tier()
        {
        }

        #endregion

        /// <summary>
        /// Computes, if not already done, and returns the content key.
        /// </summary>
        public int ContentKey
        {
            get
            {
                if (!this.contentKey.HasValue)
                {
                    this.UpdateContentKey();
                }

                return this.contentKey.Value;
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets the collection of elements in this tier.
        /// </summary>
        public ICollection<RequestElement> Elements { get; } = new HashSet<RequestElement>(new ElementComparer());

        /// <summary>
        /// Gets or sets the element type of this tier.
        /// </summary>
        public ElementType ElementType { get; set; }

        /// <summary>
        /// Gets or sets the entity id of this tier.
        /// </summary>
        public string EntityId { get; set; } = Constants.InvalidId;

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds an element to a tier.
        /// </summary>
        /// <param name="element">The element to be added.</param>
        /// <exception cref="ValidationException">If the system ElementType is Currency and RequestElement we try to add is a rollup. </exception>
        public void AddElement(RequestElement element)
        {
            if (this.ElementType == ElementType.None)
            {
                throw new ValidationException("You must define the type of a tier before you add elements or rollups to it.");
            }

            if (this.ElementType == ElementType.Currency && element is Rollup)
            {
                throw new ValidationException("A currency tier must not have rollups.");
            }

            if (element is TimeElement && this.ElementType != ElementType.Time)
            {
                throw new ValidationException("A time element can't be added to a tier whose ElementType is a type other than Time.");
            }

            // The cache is cleared before the add, so the next read rebuilds the key from the
            // updated set.
            this.contentKey = null;
            this.Elements.Add(element);
        }

        /// <summary>
        /// Adds an element to the tier.
        /// </summary>
        /// <param name="id">The element id.</param>
        /// <returns>The element added.</returns>
        public RequestElement AddElement(string id)
        {
            RequestElement element = new Element { Id = id };
            AddElement(element);
            return element;
        }

        /// <summary>
        /// Adds an element to the tier.
        /// </summary>
        /// <param name="id">The element id.</param>
        /// <param name="rollupMode">The rollup mode for the Element.</param>
        /// <returns>The element added.</returns>
        public RequestElement AddElement(string id, RollupMode rollupMode)
        {
            RequestElement element = new Element { Id = id, RollupMode = rollupMode };
            AddElement(element);
            return element;
        }

        /// <summary>
        /// Adds an element to the tier.
        /// </summary>
        /// <param name="id">The element id.</param>
        /// <param name="showAccountSplits">Whether the Element should have account splits.</param>
        /// <returns>The element added.</returns>
        public RequestElement AddElement(string id, YesNo showAccountSplits)
        {
            RequestElement element = new Element { Id = id, ShowAccountSplits = showAccountSplits };
            AddElement(element);
            return element;
        }

        /// <summary>
        /// Adds a time element to the tier.
        /// </summary>
        /// <param name="asOf">Value to set the AsOf Attribute to.</param>
        /// <param name="stratumId">Value to set the StratumId Attribute to.</param>
        /// <returns></returns>
        public TimeElement AddTimeElement(string asOf, string stratumId)
        {
            TimeElement element = new TimeElement{ComplexType = ComplexType.PeriodToDate, AsOf = asOf, StratumId = stratumId};
            AddElement(element);
            return element;
        }

        public TimeElement AddTimespanElement(string start, string end)
        {
            TimeElement element = new TimeElement { ComplexType = ComplexType.Timespan, Start = start, End = end };
            AddElement(element);
            return element;
        }

        /// <summary>
        /// Adds a timespan time element to the tier.
        /// </summary>
        /// <returns></returns>
        public TimeElement AddTimespanElement()
        {
            TimeElement element = new TimeElement { ComplexType = ComplexType.Timespan };
            AddElement(element);
            return element;
        }

        /// <summary>
        /// Adds a rollup.
        /// </summary>
        /// <returns>The rollup added.</returns>
        public Rollup AddRollup()
        {
            Rollup rollup = new Rollup();
            AddElement(rollup);
            // AddElement already cleared the cache, so clearing it here changes nothing. Any keys
            // computed before the rollup gets its elements remain stale, because the rollup's own
            // key changes later.
            this.contentKey = null;
            return rollup;
        }

        /// <summary>
        /// Adds a rollup.
        /// </summary>
        /// <returns>The rollup added.</returns>
        public Rollup AddRollup(IEnumerable<string> elementIds)
        {
            // Any() is called on the sequence and then the foreach enumerates it again, so a
            // sequence that can only be read once would be read twice.
            if (elementIds == null || !elementIds.Any())
            {
                throw new ArgumentException("Value must be non-null and must contain at least one ID.", "elementIds");
            }

            Rollup rollup = this.AddRollup();
            foreach (string id in elementIds)
            {
                rollup.AddElement(id);
            }
            return rollup;
        }

        /// <summary>
        /// Adds the elements of the specified tier to this tier.
        /// </summary>
        /// <param name="tier">The tier whose elements are added.</param>
        public void Combine(Tier tier)
        {
            if (tier == null)
            {
                throw new ArgumentNullException("tier");
            }

            foreach (RequestElement requestElement in tier.Elements)
            {
                this.Elements.Add(requestElement);
            }

            this.contentKey = null;
        }
        #endregion

        /// <summary>
        /// Updates the content key.
        /// </summary>
        private void UpdateContentKey()
        {
            // The tier's type and entity id are mixed into each element hash before sorting, so
            // identical elements in tiers of different types produce different tier keys.
            this.contentKey = GeneralUtility.CombineHashCodes(this.Elements.Select(e => GeneralUtility.CombineHashCodes(this.ElementType, this.EntityId, e.ContentKey)).OrderBy(h => h));
        }

        /// <summary>
        /// Compares elements by content key, and rollups, whose content changes, by reference.
        /// </summary>
        private sealed class ElementComparer : IEqualityComparer<RequestElement>
        {
            public bool Equals(RequestElement x, RequestElement y)
            {
                if (x is Rollup || y is Rollup)
                {
                    return ReferenceEquals(x, y);
                }

                return x.ContentKey == y.ContentKey;
            }

            public int GetHashCode(RequestElement obj)
            {
                return obj is Rollup ? RuntimeHelpers.GetHashCode(obj) : obj.ContentKey;
            }
        }

        /// <summary>
        /// Validates the tier and its nested requestElements.
        /// </summary>
        /// <exception cref="ValidationException">Thrown when validation fails.</exception>
        public void Validate()
        {
            if (this.ElementType == ElementType.None)
            {
                throw new ValidationException("A Tier must have a defined element type.");
            }

            if (this.Elements.Count == 0)
            {
                throw new ValidationException("A Tier cannot be empty.");
            }

            this.ValidateEntityId();
            this.ValidateElements();
        }

        /// <summary>
        /// Validates the elements of this tier.
        /// </summary>
        private void ValidateElements()
        {
            foreach (RequestElement requestElement in this.Elements)
            {
                requestElement.Validate();
            }
        }

        /// <summary>
        /// Validates the entity id of this tier.
        /// </summary>
        private void ValidateEntityId()
        {
            bool requireEntityId = this.RequiresEntityId;
            // Constants.InvalidId stands for no entity id. A tier must have one exactly when its
            // type requires it.
            if (requireEntityId && this.EntityId == Constants.InvalidId)
            {
                throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "Tier Type {0} should define an entity identifier.", this.ElementType));
            }

            if (!requireEntityId && this.EntityId != Constants.InvalidId)
            {
                throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "Tier Type {0} should not define an entity identifier.", this.ElementType));
            }
        }

        /// <summary>
        /// Gets a value indicating whether EntityId is required. 
        /// </summary>
        private bool RequiresEntityId
        {
            get
            {
                switch (this.ElementType)
                {
                    case ElementType.AccountAttribute:
                    case ElementType.Dimension:
                    case ElementType.DimensionAttribute:
                    case ElementType.LevelAttribute:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// No schema.
        /// </summary>
        /// <returns>Null value of XmlSchema.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the XML for Tier.
        /// </summary>
        /// <param name="reader">XmlReader reader</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null) { throw new ArgumentNullException("reader"); }

            this.ElementType = this.ElementType.FromStringValue(reader.GetAttribute(TypeAttributeName));
            // When the attribute is missing, the reader stores "0" rather than
            // Constants.InvalidId. ValidateEntityId and GetKeyFor compare against InvalidId, so a
            // tier read this way is treated as having an entity id unless the two values are
            // equal.
            this.EntityId = reader.GetAttribute(EntityIdAttributeName) ?? "0";

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                while (reader.MoveToContent() == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case Rollup.XmlElementName:
                            Rollup rollup = new Rollup();
                            rollup.ReadXml(reader);
                            this.Elements.Add(rollup);
                            break;
                        case "el":
                            // A complex-type attribute marks an "el" node as a time element. Other
                            // unknown child nodes are skipped so that reading can continue.
                            Element element = (reader.GetAttribute("complex-type") == null) ? new Element() : new TimeElement();
                            element.ReadXml(reader);
                            this.Elements.Add(element);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            reader.Read();
        }

        /// <summary>
        /// Writes the XML for Tier.
        /// </summary>
        /// <param name="writer">XmlWriter writer</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            writer.WriteAttributeString(TypeAttributeName, this.ElementType.ToStringValue());
            // Only types that require an entity id write it, so a stray id on any other type is
            // dropped when written.
            if (this.RequiresEntityId)
            {
                writer.WriteAttributeString(EntityIdAttributeName, this.EntityId);
            }

            foreach (RequestElement requestElement in this.Elements)
            {
                writer.WriteStartElement(requestElement is Rollup ? Rollup.XmlElementName : "el");
                requestElement.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
