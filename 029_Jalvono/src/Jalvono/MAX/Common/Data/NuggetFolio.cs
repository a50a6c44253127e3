using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml.Serialization;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Resources;

namespace Jalvono.MAX.Common.Data
{
  /// <summary>
  ///   Object that represents a Folio, or other dynamic data-containing object, that
  ///   includes a description and ownership information.
  /// </summary>
  public class NuggetFolio : BaseFolio, ICloneable, IFolio
  {
    private FolioResult folioResultData = new FolioResult();

    /// <summary>
    /// A new Guid is created for each instance, including clones and deserialized copies. It is not
    /// saved and is not used in Equals.
    /// </summary>
    [XmlIgnore]
    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    ///   Gets or sets the cached data for this folio.
    /// </summary>
    public NuggetFolioCache MyNuggetFolioData { get; set; }

    /// <summary>
    ///   Gets or sets the object holding the Folio properties for this folio.
    /// </summary>
    [XmlElement("MyFolioProperties")]
    public override FolioProperties MyFolioProperties
    {
      get
      {
        return base.MyFolioProperties;
      }

      set
      {
        base.MyFolioProperties = value;
      }
    }

    /// <summary>
    ///   Gets or sets the object that stores the result data that was last retrieved for this Folio.
    /// </summary>
    public override FolioResult FolioResultData
    {
      get
      {
        return folioResultData;
      }
      set
      {
        folioResultData = value;
      }
    }

    /// <summary>
    /// Gets the actual name of the Folio.
    /// </summary>
    [XmlIgnore]
    public string Name
    {
      get
      {
        return Info.Name;
      }
    }

    /// <summary>
    /// A collection of embedded design sheets.
    /// Required if any embedded design sheets are used within a folio's constituents.
    /// </summary>
    public DesignSheetInfo[] DesignSheets { get; set; } = new DesignSheetInfo[] { new DesignSheetInfo(string.Format(CultureInfo.CurrentCulture, StringResourceUtility.GetString("Jalvono.Max.Common.Data.DesignSheetName"), "1")) };

    public NuggetFolio(string name, byte aauId)
      : base(name, aauId)
    {
      // Every constructor forces the object type to DynamicFolio, whatever type the base
      // constructor set.
      Info.MyObjectType = ObjectType.DynamicFolio;
    }

    public NuggetFolio(NuggetKey key)
      : base(key)
    {
      Info.MyObjectType = ObjectType.DynamicFolio;
    }

    public NuggetFolio(NuggetInfo info)
      : base(info)
    {
      Info.MyObjectType = ObjectType.DynamicFolio;
    }

    public NuggetFolio()
    {
      Info.MyObjectType = ObjectType.DynamicFolio;
    }

    protected NuggetFolio(NuggetFolio copy)
      : base(copy)
    {
      // Each part is cloned separately so that the copy does not share cache, settings or results
      // with the source.
      MyNuggetFolioData = Utilities.GetClone<NuggetFolioCache>(copy.MyNuggetFolioData);
      MyFolioProperties = Utilities.GetClone<FolioProperties>(copy.MyFolioProperties);
      DesignSheets = Utilities.CloneArray(copy.DesignSheets, typeof (DesignSheetInfo)) as DesignSheetInfo[];
      // Throws if the source's FolioResultData was set to null.
      folioResultData = copy.folioResultData.Clone() as FolioResult;
    }

    /// <summary>
    /// Equality is based on the folio's own data only, and base data such as Info is not compared.
    /// The base hash is kept, so equal folios may hash differently.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Important to re-implement from BaseFolio.Equals.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Important to re-implement from BaseFolio.Equals.")]
    public override bool Equals(object obj)
    {
      NuggetFolio other = obj as NuggetFolio;

      if (other == null)
        return false;
      
      // Throws when this instance has no properties, although the other side may be null.
      if (!MyFolioProperties.Equals(other.MyFolioProperties))
        return false;
      if (!Utilities.CheckEquals(MyNuggetFolioData, other.MyNuggetFolioData))
        return false;
      if (!Utilities.CheckEquals(DesignSheets, other.DesignSheets))
        return false;
      if (!folioResultData.Equals(other.folioResultData))
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    #region ICloneable Members

    /// <summary>
    /// Create a copy of the object
    /// </summary>
    /// <returns>A clone of the object.</returns>
    public override object Clone()
    {
      return new NuggetFolio(this);
    }
    #endregion
  }
}
