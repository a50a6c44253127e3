using System;
using System.IO;
using Jalvono.MAX.Common.DataModel.Base.Interfaces;

namespace Jalvono.MAX.Common.Data
{
  /// <summary>
  ///   The header information for NuggetInfo.
  /// </summary>
  [Serializable]
  public abstract class LibraryHeaderBase : ILibraryObjectHeader
  {
    /// <summary>
    ///   Gets or sets the sub path relative path for the object. The location does not include
    ///   the name or extension of the object.
    /// </summary>
    public abstract String ObjectRelativeLocation { get; set; }

    /// <summary>
    ///   Gets or sets the type of the object.
    /// </summary>
    public abstract ObjectType MyObjectType { get; set; }

    /// <summary>
    ///   Gets or sets the object name. The name includes the extension.
    /// </summary>
    public abstract String ObjectName { get; set; }

    /// <summary>
    ///   Gets or sets the object unique key. This is used to identify items across libraries (Patch and non-Patch).
    /// </summary>
    public abstract String ObjectUniqueKey { get; set; }

    /// <summary>
    ///   Gets the date last modified.
    /// </summary>
    public virtual DateTime DateModified { get; set; }

    /// <summary>
    ///   Gets the username of the last that modified this item.
    /// </summary>
    public virtual String ModifiedByUsername { get; set; }

    /// <summary>
    ///   Gets the date the item was created.
    /// </summary>
    public virtual DateTime DateCreated { get; set; }

    /// <summary>
    ///   Constructs a string that is the full location, including path and name.
    /// </summary>
    /// <returns>A string that is the full location, including path and name.</returns>
    public virtual String GetObjectLocation()
    {
      // If one part is empty, the other is returned alone. If both are empty, ObjectName is
      // returned as it stands.
      if (String.IsNullOrEmpty(ObjectRelativeLocation))
      {
        return ObjectName;
      }
      if (String.IsNullOrEmpty(ObjectName))
      {
        return ObjectRelativeLocation;
      }

      var pathSeparator = String.Empty;
      // A rooted local path is joined with the platform separator, for example "C:\lib" plus
      // "a.xlsx" gives "C:\lib\a.xlsx". Other locations use '/', for example "Reports/Q1" gives
      // "Reports/Q1/a.xlsx".
      if (Path.IsPathRooted(ObjectRelativeLocation))
      {
        pathSeparator = Path.DirectorySeparatorChar.ToString();
      }
      else
      {
        // Non-rooted locations are joined with '/'.
        pathSeparator = "/";
      }

      return String.Format(
        "{0}{1}{2}", ObjectRelativeLocation,
        pathSeparator, ObjectName);
    }

    /// <summary>
    /// Splits a path or http(s) URL into a location and a name. It expects non-null arguments.
    /// </summary>
    public static void BuildLocalHeaderWithExtension(LibraryHeaderBase header, String localFilePath)
    {
      if (localFilePath.StartsWith("http:", StringComparison.CurrentCultureIgnoreCase) || localFilePath.StartsWith("https:", StringComparison.CurrentCultureIgnoreCase))
      {
        header.ObjectRelativeLocation = localFilePath.Substring(0, localFilePath.LastIndexOf("/"));
      }
      else
      {
        // For a root path or a bare file name this returns null or an empty string, and
        // GetObjectLocation then returns only the name.
        header.ObjectRelativeLocation = Path.GetDirectoryName(localFilePath);
      }
      header.ObjectName = Path.GetFileName(localFilePath);
    }


    #region Operators
    /// <summary>
    ///   Compares a LibraryHeaderBase.
    /// </summary>
    /// <param name="obj">The nugget to compare.</param>
    /// <remarks>
    ///   Any form of this object must implement an equals, specifically for the localization
    ///   code to properly function in the Patch localization case.
    /// </remarks>
    /// <returns>True if the same, false if not.</returns>
    public bool Equals(LibraryHeaderBase obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }
      if (ReferenceEquals(this, obj))
      {
        return true;
      }
      // Equality is case-sensitive over the type, name, location and unique key. DateModified,
      // DateCreated and ModifiedByUsername are ignored.
      return Equals(obj.MyObjectType, MyObjectType) &&
        Equals(obj.ObjectName, ObjectName) &&
        Equals(obj.ObjectRelativeLocation, ObjectRelativeLocation) &&
        Equals(obj.ObjectUniqueKey, ObjectUniqueKey);
    }
    /// <summary>
    ///   Compares this LibraryHeaderBase with another LibraryHeaderBase, according to the contents
    ///   of the <paramref name="obj"/> LibraryHeaderBase.
    /// </summary>
    /// <param name="obj">The object to be compared with <b>this</b></param>
    /// <returns>true if and only if all the fields in <paramref name="obj"/> are equal to the equal fields in <b>this</b></returns>
    public override bool Equals(object obj)
    {
      if (!(obj is LibraryHeaderBase))
        return false;
      return this.Equals(obj as LibraryHeaderBase);
    }

    /// <summary>
    ///   Returns a hash code value for this LibraryHeaderBase.
    /// </summary>
    /// <returns>
    ///   A hash code.
    /// </returns>
    public override int GetHashCode()
    {
      // Hashes the same four fields that Equals compares, so equal headers always hash the same.
      int result = MyObjectType.GetHashCode();
      result = (result * 397) ^ (ObjectName != null ? ObjectName.GetHashCode() : 0);
      result = (result * 397) ^ (ObjectRelativeLocation != null ? ObjectRelativeLocation.GetHashCode() : 0);
      result = (result * 397) ^ (ObjectUniqueKey != null ? ObjectUniqueKey.GetHashCode() : 0);
      return result;
    }

    /// <summary>
    ///   Determines whether the first specified LibraryHeaderBase is equals to the second specified LibraryHeaderBase.
    /// </summary>
    /// <param name="a">A LibraryHeaderBase.</param>
    /// <param name="b">A second LibraryHeaderBase.</param>
    /// <returns>true if <paramref name="a"/> equals <paramref name="b"/>; otherwise, false.</returns>
    public static bool operator ==(LibraryHeaderBase a, LibraryHeaderBase b)
    {
      // ReferenceEquals is used here because calling == inside this operator would recurse into
      // itself.
      if (ReferenceEquals(a, b))
      {
        return true;
      }
      if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
      {
        return false;
      }
      return a.Equals(b);
    }

    /// <summary>
    ///   Determines whether the first specified LibraryHeaderBase isn't equal to the second specified LibraryHeaderBase.
    /// </summary>
    /// <param name="a">The first LibraryHeaderBase.</param>
    /// <param name="b">The second LibraryHeaderBase.</param>
    /// <returns>true if <paramref name="a"/> isn't equal to <paramref name="b"/>; otherwise, false.</returns>
    public static bool operator !=(LibraryHeaderBase a, LibraryHeaderBase b)
    {
      return !(a == b);
    }
    #endregion
  }
}
