using System.Xml.Linq;

namespace ElvaVio.Common;

/// <summary>
/// An identity made of a single string, compared ordinally.
/// </summary>
public sealed class StringIdentity : Identity
{
	private const string XmlElementName = "stringIdentity";

	private readonly string value;

	public StringIdentity(string value)
	{
		this.value = Throw.IfNull(value, nameof(value));
	}

	protected override int GetHashCodeInternal()
	{
		return StringComparer.Ordinal.GetHashCode(this.value);
	}

	public override bool Equals(Identity other)
	{
		return other is StringIdentity stringIdentity && string.Equals(this.value, stringIdentity.value, StringComparison.Ordinal);
	}

	public override XElement ToXml()
	{
		return new XElement(XmlElementName, this.value);
	}

	/// <summary>
	/// Returns the string that the identity is made of.
	/// </summary>
	public override string ToString()
	{
		return this.value;
	}
}
