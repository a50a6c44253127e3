using System.Xml.Linq;

namespace ElvaVio.Common;

/// <summary>
/// Uniquely identifies an object.
/// </summary>
public abstract class Identity : IEquatable<Identity>
{
	private int? hashCode;

	/// <summary>
	/// Gets the hash code.
	/// </summary>
	/// <returns>A hash code.</returns>
	protected abstract int GetHashCodeInternal();

	public abstract bool Equals(Identity other);

	/// <summary>
	/// Serializes to XML.
	/// </summary>
	/// <returns>An XML serialization of this object.</returns>
	public abstract XElement ToXml();

	/// <summary>
	/// Gets the hash code.
	/// </summary>
	/// <returns>A hash code.</returns>
	public sealed override int GetHashCode()
	{
		// The hash is computed once and cached, so GetHashCodeInternal must depend only on values
		// that never change.
		if (!hashCode.HasValue)
			hashCode = GetHashCodeInternal();

		return hashCode.Value;
	}

	public sealed override bool Equals(object obj)
	{
		if (obj == null)
			return false;

		var other = obj as Identity;

		return other != null && Equals(other);
	}

	public static bool operator ==(Identity left, Identity right)
	{
		if (left is null)
			return right is null;

		// Equals(Identity) is reached here with a possibly null right operand, so implementations
		// must return false for null.
		return left.Equals(right);
	}

	public static bool operator !=(Identity left, Identity right)
	{
		return !(left == right);
	}
}
