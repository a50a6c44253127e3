/*
 * Pairs a value with what is shown for it, and bases equality and hashing on Value alone through
 * the default comparer, so items with equal values but different Display compare equal and hash
 * alike.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.Connection
{
	public class ListItem<TValue, TDisplay> : IEquatable<ListItem<TValue, TDisplay>>
		where TValue : IEquatable<TValue>
	{
		public TValue Value { get; }

		public TDisplay Display { get; }

		public ListItem(TValue value, TDisplay display)
		{
			Value = value;
			Display = display;
		}

		#region object implementation

		public virtual bool Equals(ListItem<TValue, TDisplay> other)
		{
			if(other is null)
			{
				return false;
			}

			return EqualityComparer<TValue>.Default.Equals(other.Value, Value);
		}

		public override bool Equals(object obj)
		{
			// Anything that is not a ListItem with these type arguments becomes null and gives
			// false.
			return Equals(other: obj as ListItem<TValue, TDisplay>);
		}

		public override int GetHashCode()
		{
			return EqualityComparer<TValue>.Default.GetHashCode(Value);
		}
		#endregion

		#region Operators

		public static bool operator ==(ListItem<TValue, TDisplay> left, ListItem<TValue, TDisplay> right)
		{
			// Two nulls are equal; null against an item is not.
			if(left is null)
			{
				return right is null;
			}

			return left.Equals(other: right);
		}

		public static bool operator !=(ListItem<TValue, TDisplay> left, ListItem<TValue, TDisplay> right)
		{
			return !(left == right);
		}
		#endregion
	}
}
