using System;

namespace Jalvono.MAX.Common.Data
{
  /// <summary>
  /// A basic implementation of <see cref="LibraryHeaderBase"/>,
  /// the container for a searchable object in a library.
  /// </summary>
  [Serializable]
  public class LibraryObjectHeader : LibraryHeaderBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LibraryObjectHeader"/> class.
    /// </summary>
    public LibraryObjectHeader()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LibraryObjectHeader"/> class.
    /// </summary>
    /// <param name="copy">The object to copy.</param>
    public LibraryObjectHeader(LibraryObjectHeader copy)
    {
      // This overload reads the fields directly. The one that takes a LibraryHeaderBase goes
      // through the virtual properties, so any header type can be copied. Neither copies the dates
      // or the user name.
      this.objectName = copy.objectName;
      this.myObjectType = copy.myObjectType;
      this.objectRelativeLocation = copy.objectRelativeLocation;
      this.objectUniqueKey = copy.objectUniqueKey;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LibraryObjectHeader"/> class.
    /// </summary>
    /// <param name="copy">The object to copy.</param>
    public LibraryObjectHeader(LibraryHeaderBase copy)
    {
      this.objectName = copy.ObjectName;
      this.myObjectType = copy.MyObjectType;
      this.objectRelativeLocation = copy.ObjectRelativeLocation;
      this.objectUniqueKey = copy.ObjectUniqueKey;
    }

    /// <summary>
    /// Gets or sets the sub path relative path for the object. The location does not include
    /// the name or extension of the object.
    /// </summary>
    public override string ObjectRelativeLocation
    {
      get
      {
        return this.objectRelativeLocation;
      }

      set
      {
        this.objectRelativeLocation = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of the object.
    /// </summary>
    public override ObjectType MyObjectType
    {
      get
      {
        return this.myObjectType;
      }

      set
      {
        this.myObjectType = value;
      }
    }

    /// <summary>
    /// Gets or sets the object name. The name includes the extension.
    /// </summary>
    public override string ObjectName
    {
      get
      {
        return this.objectName;
      }

      set
      {
        this.objectName = value;
      }
    }

    /// <summary>
    /// Gets or sets the object unique key. This is used to identify items across libraries (Patch and non-Patch).
    /// </summary>
    public override string ObjectUniqueKey
    {
      get
      {
        return this.objectUniqueKey;
      }

      set
      {
        this.objectUniqueKey = value;
      }
    }

    /// <summary>
    /// Determines whether all values are equal, comparing name and location case-insensitively.
    /// </summary>
    /// <param name="other">The other object we're comparing to.</param>
    /// <returns>True if all the values are equal.</returns>
    public bool SpecialEquals(LibraryObjectHeader other)
    {
      // Unlike Equals, the name and location are compared with ordinal ignore-case, so "A.xlsx"
      // and "a.XLSX" match. The type and the unique key still have to match exactly.
      if (ReferenceEquals(null, other))
      {
        return false;
      }
      if (ReferenceEquals(this, other))
      {
        return true;
      }
      return
        Equals(other.MyObjectType, this.MyObjectType) &&
        string.Equals(other.ObjectName, this.ObjectName, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(other.ObjectRelativeLocation, this.ObjectRelativeLocation, StringComparison.OrdinalIgnoreCase) &&
        Equals(other.ObjectUniqueKey, this.ObjectUniqueKey);
    }


    #region Fields
    private string objectRelativeLocation = string.Empty;
    private ObjectType myObjectType;
    private string objectName = string.Empty;
    private string objectUniqueKey = String.Empty;

    #endregion
  }
}
