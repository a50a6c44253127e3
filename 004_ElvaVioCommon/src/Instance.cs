/*
 * Base class for self-typed named instances that hold an identity, a default flag and an ordered
 * list of child instances. Equality and hashing use only Id, Name and SessionTimeout. IsDefault,
 * AreElementsSecured and children take no part in them.
 */
using System.Collections.ObjectModel;
using JetBrains.Annotations;

namespace ElvaVio.Common;

[PublicAPI]
public abstract class Instance<T> where T : Instance<T>
{
	protected Instance(Identity id, string name) : this(id, name, false) { }

	private readonly Collection<T> children = [];

	protected Instance(Identity id, string name, bool isDefault)
	{
		// Rejects null or empty names. A null id is rejected just below.
		if (string.IsNullOrEmpty(name))
			throw new ArgumentException("Value can't be null or empty.", nameof(name));

		Id = id ?? throw new ArgumentNullException(nameof(id));
		Name = name;
		IsDefault = isDefault;
	}

	protected Instance(Identity id, string name, bool isDefault, bool areElementsSecured)
		: this(id, name, isDefault)
	{
		AreElementsSecured = areElementsSecured;
	}

	public Identity Id { get; }
	public string Name { get; }
	public TimeSpan SessionTimeout { get; set; }
	public bool IsDefault { get; }
	public bool AreElementsSecured { get; }

	/// <summary>
	/// Exposes the backing collection itself, so later AddChild calls show through.
	/// </summary>
	public IEnumerable<T> Children => children;

	public void AddChild(T child)
	{
		children.Add(child);
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
			return false;

		// Any Instance<T> subtype can compare equal if the three fields match.
		var instance = obj as Instance<T>;

		if (instance != null && Id.Equals(instance.Id) && Name.Equals(instance.Name, StringComparison.Ordinal))
			return SessionTimeout.Equals(instance.SessionTimeout);

		return false;
	}

	public override int GetHashCode()
	{
		// Hashes the same three values that Equals compares, so equal instances get equal hash
		// codes.
		return GeneralUtility.CombineHashCodes(Id, Name, SessionTimeout);
	}

	public static bool operator ==(Instance<T> left, Instance<T> right)
	{
		if (left is null)
			return right is null;

		return left.Equals(right);
	}

	public static bool operator !=(Instance<T> left, Instance<T> right)
	{
		return !(left == right);
	}
}
