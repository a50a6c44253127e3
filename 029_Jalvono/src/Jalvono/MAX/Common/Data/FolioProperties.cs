/*
 * Holds a folio's display and data settings: name, dates, hide flags, rounding, currency, links
 * and content sections. It supports copying, field-by-field equality, XML serialization and binary
 * serialization. Clone goes through the protected copy constructor, which copies the scalar
 * values, duplicates the sheet-info bytes and the links, and fills a new list with the same
 * section objects. XML serialization goes through helper properties: sections travel as an array,
 * and rounding is written as an integer under the element name RoundTo. Binary serialization moves
 * the non-serialized section list through an array field in the OnSerializing and OnDeserialized
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Linking;

namespace Jalvono.MAX.Common.Data
{
  #region FolioProperties
  [Serializable]
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
  public class FolioProperties : ICloneable
  {
    public FolioProperties()
    {
    }

    /// <summary>
    /// Copy constructor behind Clone, open to derived types. Any field that a clone should carry
    /// must be assigned here. InstanceIdentity and Hierarchy are not assigned, so a copy keeps
    /// their defaults of null and NuggetKey.Empty.
    /// </summary>
    protected FolioProperties(FolioProperties copy)
    {
      name = copy.name;
      description = copy.description;
      defaultBlockText = copy.defaultBlockText;
      areDatesDefaultRelative = copy.areDatesDefaultRelative;
      folioDate = copy.folioDate;
      hideColsNoData = copy.hideColsNoData;
      hideRowsNoData = copy.hideRowsNoData;
      clearDataOnSave = copy.clearDataOnSave;
      checkIfClearData = copy.checkIfClearData;
      hideZeroBalanceRows = copy.hideZeroBalanceRows;
      hideZeroBalanceCols = copy.hideZeroBalanceCols;
      DisplayZeroForNoData = copy.DisplayZeroForNoData;

      if (copy.folioSheetInfo != null)
      {
        // A fresh array is allocated, so later edits to one instance's bytes don't show up in the
        // other's.
        folioSheetInfo = new byte[copy.folioSheetInfo.Length];
        Array.Copy(copy.folioSheetInfo, 0, folioSheetInfo, 0, copy.folioSheetInfo.Length);
      }

      if (copy.ContentSections != null && copy.ContentSections.Count > 0)
      {
        // The field initializer has already made a new empty list. AddRange puts the same
        // ContentSection references into it, so the two lists are separate but their sections are
        // shared.
        ContentSections.AddRange(copy.ContentSections);
      }

      if (copy.MyLinks != null)
      {
        // Each copy gets its own links object. If Clone returned something other than a
        // FolioLinks, the as-cast would leave MyLinks null.
        MyLinks = copy.MyLinks.Clone() as FolioLinks;
      }

      defaultSheetKey = copy.defaultSheetKey;
      folioDataRequestTimeStamp = copy.folioDataRequestTimeStamp;
      RoundTo = copy.RoundTo;
      myAdditionalSignificantDigits = copy.myAdditionalSignificantDigits;
      allowAutofitColumns = copy.allowAutofitColumns;
      AreParametersEnabled = copy.AreParametersEnabled;
      DefaultCurrencyType = copy.DefaultCurrencyType;
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string Description
    {
      get { return description; }
      set { description = value; }
    }

    public InstanceIdentity InstanceIdentity { get; set; }

    public byte[] FolioSheetInfo
    {
      get { return folioSheetInfo; }
      set { folioSheetInfo = value; }
    }

    /// <summary>
    /// Gets or sets the relative date for the Folio.
    /// </summary>
    public DateTime FolioDate
    {
      get { return folioDate; }
      // Only the date part is stored, so a value at 14:30 on a given day is kept as midnight of
      // that day.
      set { folioDate = value.Date; }
    }

    public DateTime FolioDataRequestTimeStamp
    {
      get { return folioDataRequestTimeStamp; }
      set { folioDataRequestTimeStamp = value; }
    }

    public bool AreDatesDefaultRelative
    {
      get { return areDatesDefaultRelative; }
      set { areDatesDefaultRelative = value; }
    }

    /// <summary>
    /// Hidden from the XML serializer; XMLSerializedContentSections carries the same sections in
    /// its place.
    /// </summary>
    [XmlIgnore]
    public List<ContentSection> ContentSections
    {
      get { return contentSections; }
      set { contentSections = value; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ContentSection[] XMLSerializedContentSections
    {
      // Each read builds a new array and each write replaces the whole list. Editing the returned
      // array therefore doesn't change the stored sections.
      get { return contentSections.ToArray(); }
      set { contentSections = new List<ContentSection>(value); }
    }

    public DefaultCurrencyType DefaultCurrencyType { get; set; } = DefaultCurrencyType.UseLevelCurrency;

    public Guid DefaultSheetKey
    {
      get { return defaultSheetKey; }
      set { defaultSheetKey = value; }
    }

    public NuggetKey Hierarchy
    {
      get { return hierarchy; }
      set { hierarchy = value; }
    }

    /// <summary>
    /// XmlSerializer calls this by naming convention to decide whether to write Hierarchy. A key
    /// equal to NuggetKey.Empty is left out of the output.
    /// </summary>
    public bool ShouldSerializeHierarchy()
    {
      return !Hierarchy.Equals(NuggetKey.Empty);
    }

    public bool AreParametersEnabled { get; set; }

    public bool AllowAutofitColumns
    {
      get { return allowAutofitColumns; }
      set { allowAutofitColumns = value; }
    }

    public FolioLinks MyLinks
    {
      get { return myLinks; }
      set { myLinks = value; }
    }

    public string DefaultBlockText
    {
      get { return defaultBlockText; }
      set { defaultBlockText = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether rows without data are hidden in the Folio.
    /// </summary>
    public bool HideRowsNoData
    {
      get { return hideRowsNoData; }
      set { hideRowsNoData = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether columns without data are hidden in the Folio.
    /// </summary>
    public bool HideColsNoData
    {
      get { return hideColsNoData; }
      set { hideColsNoData = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether rows with zero balance are hidden in the Folio.
    /// </summary>
    public bool HideZeroBalanceRows
    {
      get { return hideZeroBalanceRows; }
      set { hideZeroBalanceRows = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether columns with zero balance are hidden in the Folio.
    /// </summary>
    public bool HideZeroBalanceCols
    {
      get { return hideZeroBalanceCols; }
      set { hideZeroBalanceCols = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to display a Zero where there is no data. If false the
    /// field will be left blank.
    /// </summary>
    public bool DisplayZeroForNoData { get; set; }

    /// <summary>
    /// Kept out of XML. RoundToInt32 writes it as its integer enum value under the element name
    /// RoundTo, and reading that element casts the integer back. MyRoundTo can also set it while
    /// reading.
    /// </summary>
    [XmlIgnore]
    public Rounding RoundTo { get; set; } = ElvaVio.OfficeConnect.Reporting.Common.Rounding.ThousandNoDecimal;

    #region Evil Serialization Support Code

    #region ugly XML Serialization support
    /// <summary>
    /// The getter always returns null and ShouldSerializeMyRoundTo returns false, so this is never
    /// written. When its element is read, the value is converted with Utilities.ConvertToRounding
    /// and stored in RoundTo.
    /// </summary>
    public RoundTo? MyRoundTo { get { return null; } set { if (value.HasValue) { RoundTo = Utilities.ConvertToRounding(value.Value); } } }
    public bool ShouldSerializeMyRoundTo() { return false; }

    /// <summary>
    ///   Gets or sets the number of decimal places to round each number to when
    ///   displaying numeric data in the Folio or its constituents.
    /// </summary>
    [XmlElement("RoundTo")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public int RoundToInt32 { get { return (int)RoundTo; } set { RoundTo = (Rounding)value; } }
    #endregion
    #endregion

    public SignificantDigits MyAdditionalSignificantDigits
    {
      get { return myAdditionalSignificantDigits; }
      set { myAdditionalSignificantDigits = value; }
    }

    /// <summary>
    /// Returns false at the first differing field; sections and links are compared through
    /// Utilities.CheckEquals. InstanceIdentity, Hierarchy, FolioSheetInfo and AreParametersEnabled
    /// aren't in the chain, so instances that differ only in those count as equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      FolioProperties other = obj as FolioProperties;

      if (other == null)
        return false;
      if (description != other.description)
        return false;
      if (DefaultCurrencyType != other.DefaultCurrencyType)
        return false;
      if (defaultBlockText != other.defaultBlockText)
        return false;
      if (folioDate != other.folioDate)
        return false;
      if (clearDataOnSave != other.clearDataOnSave)
        return false;
      if (checkIfClearData != other.checkIfClearData)
        return false;
      if (hideColsNoData != other.hideColsNoData)
        return false;
      if (hideRowsNoData != other.hideRowsNoData)
        return false;
      if (DisplayZeroForNoData != other.DisplayZeroForNoData)
        return false;
      if (name != other.name)
        return false;
      if (hideZeroBalanceCols != other.hideZeroBalanceCols)
        return false;
      if (hideZeroBalanceRows != other.hideZeroBalanceRows)
        return false;
      if (!Utilities.CheckEquals(ContentSections, other.ContentSections))
        return false;
      if (defaultSheetKey != other.defaultSheetKey)
        return false;
      if (folioDataRequestTimeStamp != other.folioDataRequestTimeStamp)
        return false;
      if (areDatesDefaultRelative != other.areDatesDefaultRelative)
        return false;
      if (RoundTo != other.RoundTo)
        return false;
      if (myAdditionalSignificantDigits != other.myAdditionalSignificantDigits)
        return false;
      if (allowAutofitColumns != other.allowAutofitColumns)
        return false;
      if (!Utilities.CheckEquals(MyLinks, other.MyLinks))
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      // ReSharper disable once BaseObjectGetHashCodeCallInGetHashCode
      return base.GetHashCode();
    }

    /// <summary>
    /// Create a copy of the object
    /// </summary>
    /// <returns>A clone of the object.</returns>
    public object Clone()
    {
      // Always builds a FolioProperties through this class's copy constructor, even when called on
      // a derived instance.
      return new FolioProperties(this);
    }

    [OnSerializing]
    [SuppressMessage("Microsoft.Maintainability", "CA1809:AvoidExcessiveLocals", Justification = "Not added with this change.")]
    internal void OnSerializingMethod(StreamingContext context)
    {
      // The list field is marked NonSerialized, so its contents are staged into an array field
      // that the formatter does write.
      this.BinarySerializedContentSections = this.ContentSections.ToArray();
    }

    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
      // Rebuilds the list only when an array was stored.
      if (this.BinarySerializedContentSections != null)
      {
        this.ContentSections = new List<ContentSection>(BinarySerializedContentSections);
      }
      // Cleared after the restore, so only the list holds the sections from then on.
      this.BinarySerializedContentSections = null;
    }

    #region Fields
    private string name = String.Empty;
    private string description = String.Empty;
    private byte[] folioSheetInfo = null;
    /// <summary>
    /// Defaults to the date on which the instance is constructed, with no time part.
    /// </summary>
    private DateTime folioDate = DateTime.Now.Date;
    private DateTime folioDataRequestTimeStamp = DateTime.MinValue;
    private bool areDatesDefaultRelative = true;
    [NonSerialized]
    private List<ContentSection> contentSections = new List<ContentSection>();
    /// <summary>
    /// Used only during binary serialization: filled in OnSerializingMethod and emptied again in
    /// OnDeserializedMethod.
    /// </summary>
    private ContentSection[] BinarySerializedContentSections;
    private Guid defaultSheetKey = Guid.Empty;
    private NuggetKey hierarchy = NuggetKey.Empty;
    private bool allowAutofitColumns = true;
    private FolioLinks myLinks = new FolioLinks();
    /// <summary>
    /// Readonly, so it can be set only by the initializer or the copy constructor; within this
    /// class it is read only by Equals.
    /// </summary>
    private readonly bool clearDataOnSave = true;
    private readonly bool checkIfClearData = true;
    private string defaultBlockText = "n/a";
    private bool hideColsNoData = false;
    private bool hideRowsNoData = true;
    private bool hideZeroBalanceCols = false;
    private bool hideZeroBalanceRows = true;
    private SignificantDigits myAdditionalSignificantDigits = SignificantDigits.Two;
    #endregion
  }
  #endregion
}
