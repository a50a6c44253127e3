using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;

namespace Jalvono.MAX.Common.Data
{
  /// <summary>
  /// Data type and associated unique identifier.
  /// </summary>
  [Serializable]
  public struct KeyTypeKey : IComparable<KeyTypeKey>
  {
    /// <summary>
    /// Orders keys by CategoryKey and then by KeyTypeId, which makes the struct usable in sorted
    /// lists and binary searches.
    /// </summary>
    private const string XmlElementName = "KeyTypeKey";
    private const string KeyTypeIdElementName = "KeyTypeID";
    public CategoryKey CategoryKey { get; }
    public ushort KeyTypeId { get; }

    private KeyTypeKey(CategoryKey categoryKey, ushort keyTypeId)
    {
      CategoryKey = categoryKey;
      KeyTypeId = keyTypeId;
    }

    public int CompareTo(KeyTypeKey other)
    {
      var categoryComparison = this.CategoryKey.CompareTo(other.CategoryKey);
      return (categoryComparison == 0)
        ? this.KeyTypeId.CompareTo(other.KeyTypeId)
        : categoryComparison;
    }
    
    private string ToHashCodeString()
    {
      var result = new StringBuilder();
      // Produces a string of the form "<categoryHash>.<id>", for example an id of 5 gives
      // "<categoryHash>.5". The string's hash code is then used as the struct's hash.
      result.Append(CategoryKey.ToHashCodeString()).Append('.').Append(KeyTypeId);
      return result.ToString();
    }

    public override int GetHashCode()
    {
      return ToHashCodeString().GetHashCode();
    }

    public override bool Equals(object obj)
    {
      if (!(obj is KeyTypeKey))
        return false;
      var other = (KeyTypeKey)obj;
      // Compares by the same two parts that make up the hash string, which keeps Equals and
      // GetHashCode consistent with each other.
      return KeyTypeId.Equals(other.KeyTypeId) && CategoryKey.Equals(other.CategoryKey);
    }
    
    public static KeyTypeKey FromXml(XContainer element)
    {
      if (element == null) { throw new ArgumentNullException(nameof(element)); }

      var categoryKeyElement = element.Element(nameof(CategoryKey));
      // The child element names used here must match what ToXml writes, or keys will not
      // round-trip.
      var keyTypeId = element.GetElementValue<ushort>(KeyTypeIdElementName);

      return new KeyTypeKey(CategoryKey.FromXml(categoryKeyElement), keyTypeId);
    }

    /// <summary>
    /// Writes the KeyTypeKey to an Xml element with the default name.
    /// </summary>
    /// <returns>Xml representation of the KeyTypeKey</returns>
    public XElement ToXml()
    {
      return ToXml(XmlElementName);
    }

    /// <summary>
    /// Writes the KeyTypeKey to an Xml element with the specified name.
    /// </summary>
    /// <param name="elementName">Name of the element to write.</param>
    /// <returns>Xml representation of the KeyTypeKey</returns>
    public XElement ToXml(string elementName)
    {
      // An empty or null name is rejected because XElement needs a valid name.
      if (String.IsNullOrEmpty(elementName)) { throw new ArgumentException("Value can't be null or empty.", nameof(elementName)); }
      return new XElement(elementName
                          , CategoryKey.ToXml()
                          , new XElement(KeyTypeIdElementName, XmlConvert.ToString(KeyTypeId)));
    }

    /// <summary>
    /// Gets an object that represents the Empty key.
    /// </summary>
    public static readonly KeyTypeKey Empty = new KeyTypeKey(CategoryKey.Empty, 0);
  }
}
