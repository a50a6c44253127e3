/*
 * Models the XML exchanged for the "excelPlanning" call. An abstract request serializes a "call"
 * element holding a version, a sheet, a JSON payload in CDATA, a format, a view state and level
 * filters. A response reads its header and then an output/Sheet element into a PlanningSheet. The
 * smaller model types (accounts, currencies, dimensions, formulas) load either from an XElement
 * through a static FromXElement or through ReadXml, which first reads the reader's whole current
 * element into an XElement. Their WriteXml methods mostly emit attributes only, leaving the
 * surrounding element to the caller, and many boolean flags are written only when true and read
 * back with false as the fallback, so an absent flag and a false flag mean the same.
 */
using ElvaVio.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Holds one account's id and two delta flags, read from an element named cumulativeAccount;
  /// flags missing from the XML are read with false as the fallback and an absent id with the empty
  /// string.
  /// </summary>
  public class CumulativeAccount : IXmlSerializable
  {
    private const string RootElementName = "cumulativeAccount";
    private const string IdAttributeName = "id";
    private const string IsPlanByDeltaAttributeName = "isPlanByDelta";
    private const string IsActualsByDeltaAttributeName = "isActualsByDelta";

    public string Id { get; private set; }

    public bool IsPlanByDelta { get; private set; }

    public bool IsActualsByDelta { get; private set; }

    public XmlSchema GetSchema() => null;

    /// <summary>
    /// Builds an instance straight from an already parsed element and, unlike ReadXml, does not
    /// check the element's name first.
    /// </summary>
    public static CumulativeAccount FromXElement(XElement element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof (element));
      CumulativeAccount cumulativeAccount = new CumulativeAccount();
      cumulativeAccount.Id = element.GetAttributeValue("id", string.Empty);
      cumulativeAccount.IsPlanByDelta = element.GetAttributeValue<bool>("isPlanByDelta", false);
      cumulativeAccount.IsActualsByDelta = element.GetAttributeValue<bool>("isActualsByDelta", false);
      return cumulativeAccount;
    }

    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      // XNode.ReadFrom consumes the whole current element, children and end tag included, and
      // leaves the reader on the following node, as the IXmlSerializable contract expects of
      // ReadXml; the name is then checked before any property is set.
      XElement xelement = XNode.ReadFrom(reader) as XElement;
      xelement.AssertName("cumulativeAccount");
      this.Id = xelement.GetAttributeValue("id", string.Empty);
      this.IsPlanByDelta = xelement.GetAttributeValue<bool>("isPlanByDelta", false);
      this.IsActualsByDelta = xelement.GetAttributeValue<bool>("isActualsByDelta", false);
    }

    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      // Only attributes are written, so the serializer or owning object must write the
      // cumulativeAccount element around them. The flags go out only when true, and the reader's
      // false fallback restores them when absent, so a write followed by a read keeps all three
      // values.
      writer.WriteAttributeString("id", this.Id);
      if (this.IsPlanByDelta)
        writer.WriteAttributeString("isPlanByDelta", XmlConvert.ToString(true));
      if (!this.IsActualsByDelta)
        return;
      writer.WriteAttributeString("isActualsByDelta", XmlConvert.ToString(true));
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Currency description read from an element named Currency, capitalized unlike the other element
  /// names in this code; precision is read with 0 as the fallback.
  /// </summary>
  public class Currency : IXmlSerializable
  {
    private const string RootElementName = "Currency";
    private const string CodeAttributeName = "code";
    private const string DescriptionAttributeName = "desc";
    private const string PrecisionAttributeName = "precision";

    public string Code { get; private set; }

    public string Description { get; private set; }

    public int Precision { get; private set; }

    public XmlSchema GetSchema() => null;

    public static Currency FromXElement(XElement element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof (element));
      Currency currency = new Currency();
      Currency.InitializeFromXElement(currency, element);
      return currency;
    }

    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      XElement xelement = XNode.ReadFrom(reader) as XElement;
      xelement.AssertName("Currency");
      Currency.InitializeFromXElement(this, xelement);
    }

    /// <summary>
    /// Unlike the flags in the other types, all three attributes are written on every call,
    /// including a precision of 0.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      writer.WriteAttributeString("code", this.Code);
      writer.WriteAttributeString("desc", this.Description);
      writer.WriteAttributeString("precision", XmlConvert.ToString(this.Precision));
    }

    /// <summary>
    /// Shared by FromXElement and ReadXml so both paths fill the same properties; only ReadXml
    /// checks the element name before calling it.
    /// </summary>
    private static void InitializeFromXElement(Currency currency, XElement element)
    {
      currency.Code = element.GetAttributeValue("code");
      currency.Description = element.GetAttributeValue("desc");
      currency.Precision = element.GetAttributeValue<int>("precision", 0);
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Row lock description deserialized by Json.NET; the JsonProperty attributes map the camel-case
  /// JSON keys and let Json.NET assign the private setters.
  /// </summary>
  public sealed class DacLockInfo
  {
    [JsonProperty("rowId")]
    public string RowId { get; private set; }

    [JsonProperty("lockedColumns")]
    public DacLockInfoColumns LockedColumns { get; private set; }

    [JsonProperty("unLockedColumns")]
    public DacLockInfoColumns UnlockedColumns { get; private set; }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  public sealed class DacLockInfoColumns
  {
    [JsonProperty("columnIds")]
    public string ColumnIds { get; private set; }

    /// <summary>
    /// Splits the comma-separated ColumnIds and trims each piece, so "a, b ,c" gives a, b and c. A
    /// null ColumnIds gives an empty sequence, but an empty string gives one empty id and "a,,b"
    /// keeps an empty id in the middle. JsonIgnore keeps this computed value out of the JSON.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<string> SplitColumnsIds => this.ColumnIds?.Split(new char[1]
    {
      ','
    }).Select<string, string>(s => s.Trim()) ?? Enumerable.Empty<string>();

    [JsonProperty("timeSpan")]
    public string Timespan { get; private set; }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// A dimension column with its attributes, a tree of values and an optional lookup table; its XML
  /// handling is split between the ColumnItem base and the two overrides below.
  /// </summary>
  [XmlRoot("dimension")]
  public class Dimension : ColumnItem, IXmlSerializable
  {
    private const string RootName = "dimension";
    private const string IdAttributeName = "id";
    private const string NameAttributeName = "name";
    private const string TagTypeIdAttributeName = "tagTypeID";
    private const string LinkedDimensionIdAttributeName = "linkedDimensionId";
    private const string HasOverriddenTitleAttributeName = "hasOverriddenTitle";
    private const string IsEditableAtrributeName = "editable";
    private const string IsHiddenAttributeName = "hiddenOnSheet";
    private const string ValuesCollectionElementName = "values";
    private const string IsCurrencyAttributeName = "isCurrency";
    private const string IsRequiredAttributeName = "required-asterisk";
    private const string ValueElementName = "value";
    private const string LookupTableElementName = "lookup-table";

    public override string RootElementName => "dimension";

    /// <summary>
    /// Holds only top-level values; children hang off each value's own Values, so
    /// FlattenDimensionValueList is the way to visit every value.
    /// </summary>
    public ICollection<DimensionValue> Values { get; } = new Collection<DimensionValue>();

    public Dimension()
    {
    }

    /// <summary>
    /// Values and IsRequired are not parameters, so a dimension built here starts with no values
    /// and IsRequired false.
    /// </summary>
    public Dimension(
      int id,
      string name,
      int tagTypeId,
      int linkedDimensionId,
      bool hasOverriddenTitle,
      bool isEditable,
      bool isHidden,
      bool isCurrency,
      LookupTable lookupTable)
    {
      this.Name = name;
      this.Id = id;
      this.TagTypeId = tagTypeId;
      this.LinkedDimensionId = linkedDimensionId;
      this.HasOverriddenTitle = hasOverriddenTitle;
      this.IsEditable = isEditable;
      this.IsHidden = isHidden;
      this.IsCurrency = isCurrency;
      this.LookupTable = lookupTable;
    }

    public string Name { get; private set; }

    public int Id { get; private set; }

    public int TagTypeId { get; private set; }

    public int LinkedDimensionId { get; private set; }

    public bool HasOverriddenTitle { get; private set; }

    public bool IsEditable { get; private set; }

    public bool IsHidden { get; private set; }

    public bool IsCurrency { get; private set; }

    public bool IsRequired { get; private set; }

    public LookupTable LookupTable { get; private set; }

    public static Dimension FromXElement(XElement element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof (element));
      Dimension dimension = new Dimension();
      ColumnItem.InitializeFromXElement(dimension, element);
      return dimension;
    }

    /// <summary>
    /// Copies the scalar properties and shares the same LookupTable instance; the clone's Values is
    /// a new, empty collection and its IsRequired stays false, because the constructor takes
    /// neither.
    /// </summary>
    public Dimension ShallowClone() => new Dimension(this.Id, this.Name, this.TagTypeId, this.LinkedDimensionId, this.HasOverriddenTitle, this.IsEditable, this.IsHidden, this.IsCurrency, this.LookupTable);

    /// <summary>
    /// id and name are read through overloads without a fallback argument, while every other
    /// attribute passes one (false or 0).
    /// </summary>
    protected override void InitializeItemFromXElement(XElement element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof (element));
      this.Id = element.GetAttributeValue<int>("id");
      this.Name = element.GetAttributeValue("name");
      this.HasOverriddenTitle = element.GetAttributeValue<bool>("hasOverriddenTitle", false);
      this.IsEditable = element.GetAttributeValue<bool>("editable", false);
      this.TagTypeId = element.GetAttributeValue<int>("tagTypeID", 0);
      this.LinkedDimensionId = element.GetAttributeValue<int>("linkedDimensionId", 0);
      this.IsHidden = element.GetAttributeValue<bool>("hiddenOnSheet", false);
      this.IsCurrency = element.GetAttributeValue<bool>("isCurrency", false);
      this.IsRequired = element.GetAttributeValue<bool>("required-asterisk", false);
      // Rebuilds the value tree from a flat list: each value is indexed by Id, then attached to
      // its parent if that parent appeared earlier in document order, otherwise added at top
      // level. For values 1 (parent 0), 2 (parent 1) and 3 (parent 9, listed later or not at all),
      // 1 and 3 land in Values and 2 among 1's children. A repeated Id makes Dictionary.Add throw
      // ArgumentException.
      Dictionary<int, DimensionValue> dictionary = new Dictionary<int, DimensionValue>();
      foreach (XElement valueElement in element.Element("values")?.Elements("value") ?? Enumerable.Empty<XElement>())
      {
        DimensionValue dimensionValue = DimensionValue.FromXElement(valueElement);
        dictionary.Add(dimensionValue.Id, dimensionValue);
        DimensionValue parentValue;
        if (dimensionValue.ParentId != 0 && dictionary.TryGetValue(dimensionValue.ParentId, out parentValue))
          parentValue.Values.Add(dimensionValue);
        else
          this.Values.Add(dimensionValue);
      }
      // The lookup table is optional; when its element is absent LookupTable keeps what it held,
      // which is null for a new instance.
      XElement lookupTableElement = element.Element("lookup-table");
      if (lookupTableElement == null)
        return;
      this.LookupTable = LookupTable.FromXElement(lookupTableElement);
    }

    /// <summary>
    /// Writes attributes and child elements but not the dimension element itself, which is left to
    /// the caller. required-asterisk is the one flag here omitted when false.
    /// </summary>
    protected override void WriteItemXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      writer.WriteAttributeString("id", XmlConvert.ToString(this.Id));
      writer.WriteAttributeString("name", this.Name);
      writer.WriteAttributeString("hasOverriddenTitle", XmlConvert.ToString(this.HasOverriddenTitle));
      writer.WriteAttributeString("editable", XmlConvert.ToString(this.IsEditable));
      writer.WriteAttributeString("tagTypeID", XmlConvert.ToString(this.TagTypeId));
      writer.WriteAttributeString("linkedDimensionId", XmlConvert.ToString(this.LinkedDimensionId));
      writer.WriteAttributeString("hiddenOnSheet", XmlConvert.ToString(this.IsHidden));
      writer.WriteAttributeString("isCurrency", XmlConvert.ToString(this.IsCurrency));
      if (this.IsRequired)
        writer.WriteAttributeString("required-asterisk", XmlConvert.ToString(this.IsRequired));
      // The nested tree is written flat: each value writes its own value element carrying level
      // and parentId, which the reader above uses to rebuild the hierarchy. No values element is
      // written for an empty collection, and reading such XML leaves Values empty.
      if (this.Values.Count > 0)
      {
        writer.WriteStartElement("values");
        foreach (DimensionValue dimensionValue in this.FlattenDimensionValueList())
          dimensionValue.WriteXml(writer);
        writer.WriteEndElement();
      }
      if (this.LookupTable == null)
        return;
      writer.WriteStartElement("lookup-table");
      this.LookupTable.WriteXml(writer);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Flattens the tree through the FlattenTree helper, using each value's Values as its children.
    /// </summary>
    public IEnumerable<DimensionValue> FlattenDimensionValueList() => this.Values.FlattenTree<DimensionValue>(dv => dv.Values);
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// One node of a dimension's value tree; Code exposes the display name when one is set and the
  /// raw code otherwise.
  /// </summary>
  [DebuggerDisplay("{Id}:{Code} Parent[{ParentId}] Children[{Values.Count}]")]
  public class DimensionValue : IXmlSerializable
  {
    private const string RootElementName = "value";
    private const string IdAttributeName = "id";
    private const string CodeAttributeName = "code";
    private const string DisplayNameAttributeName = "displayName";
    private const string LevelAttributeName = "level";
    private const string ParentIdAttributeName = "parentId";
    private const string VisibleAttributeName = "visible";
    private const string RootPhantomAttributeName = "rootPhantom";
    /// <summary>
    /// code and displayName hold the attributes exactly as read so WriteXml can write them back
    /// unchanged, while codeValue caches the choice between them that Code returns.
    /// </summary>
    private string code;
    private string displayName;
    private string codeValue;
    public const string BlankDimensionId = "0";

    public int Id { get; private set; }

    public string Code => this.codeValue;

    public int Level { get; private set; }

    public int ParentId { get; private set; }

    public bool IsVisible { get; private set; }

    public bool IsRootPhantom { get; private set; }

    public ICollection<DimensionValue> Values { get; } = new Collection<DimensionValue>();

    private DimensionValue()
    {
    }

    /// <summary>
    /// A value built here has no display name, so Code returns the code as given. Children are
    /// copied into Values, and a null children argument leaves it empty.
    /// </summary>
    public DimensionValue(
      int id,
      string code,
      int level,
      int parentId,
      bool isVisible,
      bool isRootPhantom,
      IEnumerable<DimensionValue> children)
    {
      this.Id = id;
      this.codeValue = this.code = code;
      this.Level = level;
      this.ParentId = parentId;
      this.IsVisible = isVisible;
      this.IsRootPhantom = isRootPhantom;
      if (children == null)
        return;
      foreach (DimensionValue child in children)
        this.Values.Add(child);
    }

    public XmlSchema GetSchema() => null;

    public static DimensionValue FromXElement(XElement element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof (element));
      DimensionValue dimensionValue = new DimensionValue();
      DimensionValue.InitializeFromXElement(dimensionValue, element);
      return dimensionValue;
    }

    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      XElement xelement = XNode.ReadFrom(reader) as XElement;
      xelement.AssertName("value");
      DimensionValue.InitializeFromXElement(this, xelement);
    }

    /// <summary>
    /// Writes the whole value element, not just its attributes, so Dimension can emit a run of them
    /// inside one values element. An empty code or display name is left out, and rootPhantom
    /// appears only when true.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      writer.WriteStartElement("value");
      writer.WriteAttributeString("id", XmlConvert.ToString(this.Id));
      if (!string.IsNullOrEmpty(this.code))
        writer.WriteAttributeString("code", this.code);
      if (!string.IsNullOrEmpty(this.displayName))
        writer.WriteAttributeString("displayName", this.displayName);
      writer.WriteAttributeString("level", XmlConvert.ToString(this.Level));
      writer.WriteAttributeString("parentId", XmlConvert.ToString(this.ParentId));
      writer.WriteAttributeString("visible", XmlConvert.ToString(this.IsVisible));
      if (this.IsRootPhantom)
        writer.WriteAttributeString("rootPhantom", XmlConvert.ToString(this.IsRootPhantom));
      writer.WriteEndElement();
    }

    /// <summary>
    /// Example: code "100" with displayName "Sales" gives Code "Sales", while with no displayName,
    /// or an empty one, Code is "100". A missing parentId reads as -1, distinct from the 0 that
    /// Dimension treats as no parent. Level falls back to 0 and both flags to false.
    /// </summary>
    private static void InitializeFromXElement(DimensionValue dimensionValue, XElement element)
    {
      dimensionValue.Id = element.GetAttributeValue<int>("id");
      dimensionValue.code = element.GetAttributeValue("code", null);
      dimensionValue.displayName = element.GetAttributeValue("displayName", null);
      dimensionValue.Level = element.GetAttributeValue<int>("level", 0);
      dimensionValue.ParentId = element.GetAttributeValue<int>("parentId", -1);
      dimensionValue.IsVisible = element.GetAttributeValue<bool>("visible", false);
      dimensionValue.IsRootPhantom = element.GetAttributeValue<bool>("rootPhantom", false);
      dimensionValue.codeValue = string.IsNullOrEmpty(dimensionValue.displayName) ? dimensionValue.code : dimensionValue.displayName;
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// A number column whose XML element is named driver; all parsing is inherited, and FromXElement
  /// only supplies the concrete type.
  /// </summary>
  public class Driver : NumberColumn
  {
    public override string RootElementName => "driver";

    public static Driver FromXElement(XElement element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof (element));
      Driver driver = new Driver();
      ColumnItem.InitializeFromXElement(driver, element);
      return driver;
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  public static class EnumExtensions
  {
    /// <summary>
    /// The receiver is ignored and the result depends only on value, so any DriverType, such as
    /// default(DriverType), can be used to call it. Matching is exact and case-sensitive: "N" gives
    /// Number, while "n", null or any other string gives None.
    /// </summary>
    public static DriverType FromStringValue(this DriverType type, string value)
    {
      switch (value)
      {
        case "N":
          return DriverType.Number;
        case "S":
          return DriverType.Text;
        case "D":
          return DriverType.Date;
        default:
          return DriverType.None;
      }
    }

    /// <summary>
    /// Inverse of FromStringValue for the three mapped values; None and any other value give the
    /// empty string, which FromStringValue maps back to None.
    /// </summary>
    public static string ToStringValue(this DriverType type)
    {
      switch (type)
      {
        case DriverType.Number:
          return "N";
        case DriverType.Text:
          return "S";
        case DriverType.Date:
          return "D";
        default:
          return "";
      }
    }

    /// <summary>
    /// Same pattern as the DriverType overload, but the letters mean different things here ("N" is
    /// Nonblank and "S" is Sum), so the enum type used to call it decides the result.
    /// </summary>
    public static TimeRollupType FromStringValue(this TimeRollupType type, string value)
    {
      switch (value)
      {
        case "A":
          return TimeRollupType.Average;
        case "E":
          return TimeRollupType.Editable;
        case "F":
          return TimeRollupType.First;
        case "L":
          return TimeRollupType.Last;
        case "N":
          return TimeRollupType.Nonblank;
        case "S":
          return TimeRollupType.Sum;
        case "T":
          return TimeRollupType.Text;
        case "W":
          return TimeRollupType.WeightedAverage;
        default:
          return TimeRollupType.None;
      }
    }

    /// <summary>
    /// Each of the eight mapped values returns the letter that FromStringValue accepts for it, so a
    /// mapped value survives a round trip; any other value gives the empty string.
    /// </summary>
    public static string ToStringValue(this TimeRollupType type)
    {
      switch (type)
      {
        case TimeRollupType.Sum:
          return "S";
        case TimeRollupType.Average:
          return "A";
        case TimeRollupType.Last:
          return "L";
        case TimeRollupType.First:
          return "F";
        case TimeRollupType.WeightedAverage:
          return "W";
        case TimeRollupType.Nonblank:
          return "N";
        case TimeRollupType.Text:
          return "T";
        case TimeRollupType.Editable:
          return "E";
        default:
          return "";
      }
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Base for planning calls: derived classes choose the response type, while this class handles
  /// the version, sheet, JSON payload, format, view state and level filters that follow the header
  /// from XmlRequest.
  /// </summary>
  [XmlRoot("call")]
  public abstract class ExcelPlanningRequest<TResponse> : XmlRequest<TResponse>, IXmlSerializable where TResponse : XmlResponse
  {
    private const string RootElementName = "call";
    private const string LevelsSetElementName = "levels";
    private const string LevelElementName = "level";
    private const string FiltersSetElementName = "filters";
    private const string VersionElementName = "version";
    private const string SheetElementName = "sheet";
    private const string FormatElementName = "format";
    private const string RequestJsonElementName = "requestJSON";
    private const string ExcelPlanningCallerName = "EIP";
    private const string ViewStateElementName = "view-state";

    protected override string InternalMethodName => "excelPlanning";

    public override string CallerName => "EIP";

    public Version Version { get; private set; }

    public Sheet Sheet { get; set; }

    public Format Format { get; set; }

    public RequestJson RequestJson { get; set; }

    public ViewState ViewState { get; set; }

    /// <summary>
    /// Level filters written under filters/levels. AddLevel does not check for an existing Id, so
    /// duplicates are possible, and GetLevel then returns the first.
    /// </summary>
    public Collection<LevelFilter> LevelElements { get; } = new Collection<LevelFilter>();

    protected ExcelPlanningRequest()
    {
    }

    /// <summary>
    /// A null version throws here, while the string overload wraps any id, null included, in a new
    /// Version.
    /// </summary>
    protected ExcelPlanningRequest(Version version) => this.Version = version ?? throw new ArgumentNullException("version");

    protected ExcelPlanningRequest(string versionId) => this.Version = new Version()
    {
      Id = versionId
    };

    /// <summary>
    /// Both level overloads add one level with IsRollup and IncludeDescendants set to false.
    /// </summary>
    protected ExcelPlanningRequest(Version version, int levelId)
      : this(version)
    {
      this.AddLevel(levelId, false, false);
    }

    protected ExcelPlanningRequest(string versionId, int levelId)
      : this(versionId)
    {
      this.AddLevel(levelId, false, false);
    }

    public void AddLevel(int id, bool isRollup, bool includeDescendants) => this.LevelElements.Add(new LevelFilter(id)
    {
      IsRollup = isRollup,
      IncludeDescendants = includeDescendants
    });

    /// <summary>
    /// Returns null when no level has that id.
    /// </summary>
    public LevelFilter GetLevel(int levelId) => this.LevelElements.FirstOrDefault<LevelFilter>(l => l.Id == levelId);

    public XmlSchema GetSchema() => null;

    /// <summary>
    /// Child elements may arrive in any order, and a later duplicate replaces the earlier value.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      // The header is read first, and the loop below then starts from the next content node.
      this.ReadHeader(reader);
      reader.MoveToContent();
      // Loops until the closing call element. Each branch must move the reader forward, either by
      // consuming the whole element or by calling Read, or the loop never ends. Unknown elements
      // fall into the default case, which skips the whole element.
      while (reader.MoveToContent() != XmlNodeType.EndElement || !reader.LocalName.Equals("call", StringComparison.OrdinalIgnoreCase))
      {
        XmlNodeType nodeType = reader.NodeType;
        switch (nodeType)
        {
          case XmlNodeType.Element:
            switch (reader.LocalName)
            {
              case "sheet":
                // These ToObject cases continue without a Read of their own, so they rely on
                // ToObject advancing the reader past the element.
                this.Sheet = XmlExtensions.ToObject<Sheet>(reader, () => new Sheet());
                continue;
              case "format":
                this.Format = XmlExtensions.ToObject<Format>(reader, () => new Format());
                continue;
              case "filters":
                this.ReadFilters(reader);
                continue;
              case "requestJSON":
                // Reads one node ahead, and only a CDATA payload is deserialized, so text or an
                // empty requestJSON leaves RequestJson unchanged. In either case the break leaves
                // the reader where it is, and the default branch then steps past the CDATA and the
                // closing requestJSON tag one node at a time.
                if (!reader.Read() || reader.NodeType != XmlNodeType.CDATA)
                  break;
                this.RequestJson = JsonConvert.DeserializeObject<RequestJson>(reader.Value);
                break;
              case "version":
                this.Version = XmlExtensions.ToObject<Version>(reader, () => new Version());
                continue;
              case "view-state":
                this.ViewState = XmlExtensions.ToObject<ViewState>(reader, () => new ViewState());
                continue;
              default:
                reader.Skip();
                continue;
            }
            break;
          default:
            // Text, end tags other than the closing call, and any other non-element nodes are
            // stepped over one node at a time.
            reader.Read();
            continue;
        }
      }
    }

    /// <summary>
    /// Writes the children in a fixed order (version, sheet, requestJSON, format, view-state,
    /// filters) and leaves out any that are null; ReadXml accepts them in any order.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      this.WriteHeader(writer);
      if (this.Version != null)
      {
        writer.WriteStartElement("version");
        this.Version.WriteXml(writer);
        writer.WriteEndElement();
      }
      if (this.Sheet != null)
      {
        writer.WriteStartElement("sheet");
        this.Sheet.WriteXml(writer);
        writer.WriteEndElement();
      }
      if (this.RequestJson != null)
      {
        // The payload is unindented JSON placed inside CDATA, so its quotes and angle brackets
        // need no XML escaping.
        string requestJsonText = JsonConvert.SerializeObject(this.RequestJson, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings());
        writer.WriteStartElement("requestJSON");
        writer.WriteCData(requestJsonText);
        writer.WriteEndElement();
      }
      if (this.Format != null)
      {
        writer.WriteStartElement("format");
        this.Format.WriteXml(writer);
        writer.WriteEndElement();
      }
      if (this.ViewState != null)
      {
        writer.WriteStartElement("view-state");
        this.ViewState.WriteXml(writer);
        writer.WriteEndElement();
      }
      this.WriteFilters(writer);
    }

    /// <summary>
    /// Starts on the filters start tag and stops on its end tag without consuming it, and the
    /// ReadXml loop then reads past it. Only level elements inside levels are collected; every
    /// other node is stepped over with Read.
    /// </summary>
    private void ReadFilters(XmlReader reader)
    {
      while (reader.MoveToContent() != XmlNodeType.EndElement || !reader.LocalName.Equals("filters", StringComparison.OrdinalIgnoreCase))
      {
        if (reader.Name.Equals("levels", StringComparison.OrdinalIgnoreCase))
        {
          while (reader.MoveToContent() != XmlNodeType.EndElement || !reader.Name.Equals("levels", StringComparison.OrdinalIgnoreCase))
          {
            if (reader.LocalName.Equals("level", StringComparison.OrdinalIgnoreCase))
              this.LevelElements.Add(XmlExtensions.ToObject<LevelFilter>(reader, () => new LevelFilter()));
            else
              reader.Read();
          }
        }
        // Steps past the current node, including the closing levels tag on which the inner loop
        // stops.
        reader.Read();
      }
    }

    /// <summary>
    /// With no levels the filters element is left out entirely, and reading such XML leaves
    /// LevelElements as it was.
    /// </summary>
    private void WriteFilters(XmlWriter writer)
    {
      if (this.LevelElements.Count <= 0)
        return;
      writer.WriteStartElement("filters");
      writer.WriteStartElement("levels");
      foreach (LevelFilter levelElement in this.LevelElements)
      {
        writer.WriteStartElement("level");
        levelElement.WriteXml(writer);
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Response to an excelPlanning call, whose only payload is the PlanningSheet found under
  /// output/Sheet.
  /// </summary>
  [XmlRoot("response")]
  public class ExcelPlanningResponse : XmlResponse, IXmlSerializable
  {
    public PlanningSheet Sheet { get; private set; }

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      // Returns early when the reader is not on an element, leaving Sheet null.
      if (reader.MoveToContent() != XmlNodeType.Element)
        return;
      this.ReadHeader(reader);
      reader.MoveToContent();
      // The element after the header must be named output, compared exactly and case-sensitively,
      // and ReadToDescendant then moves to the first Sheet element inside it; if either step
      // fails, Sheet stays null.
      if (!reader.LocalName.Equals("output") || !reader.ReadToDescendant("Sheet"))
        return;
      this.Sheet = XmlExtensions.ToObject<PlanningSheet>(reader, () => new PlanningSheet());
    }

    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      this.WriteHeader(writer);
      // With no sheet nothing follows the header, which matches the null Sheet that ReadXml leaves
      // when output is missing.
      if (this.Sheet == null)
        return;
      writer.WriteStartElement("output");
      writer.WriteStartElement("Sheet");
      this.Sheet.WriteXml(writer);
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Base for filters identified by an integer Id; subclasses supply the element name and all three
  /// IXmlSerializable members.
  /// </summary>
  public abstract class Filter : IXmlSerializable
  {
    protected const string ElementIdAttributeName = "id";

    protected abstract string RootElementName { get; }

    public int Id { get; protected set; }

    protected Filter()
    {
    }

    protected Filter(int id) => this.Id = id;

    public abstract XmlSchema GetSchema();

    public abstract void ReadXml(XmlReader reader);

    public abstract void WriteXml(XmlWriter writer);
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Output options for a call. Both flags are written only when true and read with false as the
  /// fallback, so a default Format writes no attributes.
  /// </summary>
  public class Format : IXmlSerializable
  {
    private const string FormatElementName = "format";
    private const string UseInternalCodesAttributeName = "useInternalCodes";
    private const string IncludeUnmappedItemsAttributeName = "includeUnmappedItems";

    public bool UseInternalCodes { get; set; }

    public bool IncludeUnmappedItems { get; set; }

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      // When the reader is not on an element nothing is consumed and both flags keep their current
      // values.
      if (reader.MoveToContent() != XmlNodeType.Element)
        return;
      XElement xelement = XNode.ReadFrom(reader) as XElement;
      xelement.AssertName("format");
      this.UseInternalCodes = xelement.GetAttributeValue<bool>("useInternalCodes", false);
      this.IncludeUnmappedItems = xelement.GetAttributeValue<bool>("includeUnmappedItems", false);
    }

    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      if (this.UseInternalCodes)
        writer.WriteAttributeString("useInternalCodes", XmlConvert.ToString(this.UseInternalCodes));
      if (!this.IncludeUnmappedItems)
        return;
      writer.WriteAttributeString("includeUnmappedItems", XmlConvert.ToString(this.IncludeUnmappedItems));
    }
  }
}

namespace ElvaVio.Planning.Client.ExcelPlanning
{
  /// <summary>
  /// Formula entry read from an fx element, with an id and a value that are both kept as text.
  /// </summary>
  public class Formula : IXmlSerializable
  {
    private const string RootElementName = "fx";
    private const string IdAttributeName = "id";
    private const string ValueAttributeName = "value";

    public string Id { get; private set; }

    public string Value { get; private set; }

    public static Formula FromXElement(XElement element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof (element));
      Formula formula = new Formula();
      Formula.InitializeFromXElement(formula, element);
      return formula;
    }

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      XElement xelement = XNode.ReadFrom(reader) as XElement;
      xelement.AssertName("fx");
      Formula.InitializeFromXElement(this, xelement);
    }

    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      writer.WriteAttributeString("id", this.Id);
      writer.WriteAttributeString("value", this.Value);
    }

    /// <summary>
    /// Reads the attributes directly, so a missing id or value becomes null rather than an error or
    /// a fallback string.
    /// </summary>
    private static void InitializeFromXElement(Formula formula, XElement element)
    {
      formula.Id = element.Attribute("id")?.Value;
      formula.Value = element.Attribute("value")?.Value;
    }
  }
}
