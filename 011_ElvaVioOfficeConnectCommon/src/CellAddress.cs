/*
 * Represents a sheet position as a row and column pair, where zero in either part means that part
 * is absent. An address can therefore stand for a whole row, a whole column, a single cell or
 * nothing. Equality and hashing use both parts. The default ordering first places addresses
 * without a column ahead of those with one, then those without a row, and only then compares row
 * and then column; a column-first ordering is offered separately. Addresses convert to and from a
 * small XML element, and Offset shifts an address while keeping each part between zero and
 * Int32.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

[DebuggerDisplay("Cell:[Row:{Row};Col:{Column}]")]
[Serializable]
public struct CellAddress : IEquatable<CellAddress>, IComparable<CellAddress>, IComparable, IDeepCloneable<CellAddress>
{
	public const string XmlElementName = "cellAddress";

	private const string RowAttributeName = "row";

	private const string ColumnAttributeName = "column";

	/// <summary>
	/// Both parts zero, equal to default(CellAddress). IsEmpty tests against this value.
	/// </summary>
	public static readonly CellAddress Empty = new CellAddress(0, 0);

	/// <summary>
	/// Orders by column, then row, with no special handling of zero parts; it gives the same result
	/// as CompareToColumnFirst.
	/// </summary>
	private static readonly Comparer<CellAddress> columnFirstComparer = Comparer<CellAddress>.Create(delegate(CellAddress x, CellAddress y)
	{
		int comparison = x.Column.CompareTo(y.Column);
		return (comparison == 0) ? x.Row.CompareTo(y.Row) : comparison;
	});
	
    public int Row { get; set; }

    /// <summary>
    /// XmlSerializer writes this property as Col, unlike the column attribute that ToXml and
    /// FromXml use.
    /// </summary>
    [XmlElement("Col")]
    public int Column { get; set; }

    public bool IsEmpty => this == Empty;

    /// <summary>
    /// A whole-row address has a row and column zero. IsColumn is the converse, and IsCell needs
    /// both parts set.
    /// </summary>
    public bool IsRow => Row != 0 && Column == 0;

    public bool IsColumn => Row == 0 && Column != 0;

    public bool IsCell => Row != 0 && Column != 0;

    public static Comparer<CellAddress> ColumnFirstComparer => columnFirstComparer;

    public CellAddress(int row, int column)
	{
		Row = row;
		Column = column;
	}

	public override string ToString()
	{
		// Invariant-culture row:column text, for example row 3 and column 5 give 3:5.
		return FormattableString.Invariant($"{Row}:{Column}");
	}

	public bool Equals(CellAddress other)
	{
		if (Row == other.Row)
		{
			return Column == other.Column;
		}
		return false;
	}

	public static bool operator ==(CellAddress left, CellAddress right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(CellAddress left, CellAddress right)
	{
		return !left.Equals(right);
	}

	public static bool operator <(CellAddress left, CellAddress right)
	{
		return left.CompareTo(right) < 0;
	}

	public static bool operator <=(CellAddress left, CellAddress right)
	{
		return left.CompareTo(right) <= 0;
	}

	public static bool operator >(CellAddress left, CellAddress right)
	{
		return left.CompareTo(right) > 0;
	}

	public static bool operator >=(CellAddress left, CellAddress right)
	{
		return left.CompareTo(right) >= 0;
	}

	public override int GetHashCode()
	{
		return GeneralUtility.CombineHashCodes(Row, Column);
	}

	/// <summary>
	/// A struct copy already duplicates both ints; this returns an equal new value.
	/// </summary>
	public CellAddress DeepClone()
	{
		return new CellAddress(Row, Column);
	}

	public override bool Equals(object obj)
	{
		if (!(obj is CellAddress))
		{
			return false;
		}
		return Equals((CellAddress)obj);
	}

	/// <summary>
	/// Example: (4,0) sorts before (0,7) because it lacks a column. (0,7) sorts before (3,2)
	/// because, with both columns present, it lacks a row. (2,3) sorts before (2,9) by column after
	/// equal rows.
	/// </summary>
	public int CompareTo(CellAddress other)
	{
		// First rule: when exactly one side has column zero, that side is smaller.
		if ((Column == 0 && other.Column != 0) || (Column != 0 && other.Column == 0))
		{
			if (Column == 0)
			{
				return -1;
			}
			return 1;
		}
		// Second rule, reached only when column presence matches: when exactly one side has row
		// zero, that side is smaller.
		if ((Row == 0 && other.Row != 0) || (Row != 0 && other.Row == 0))
		{
			if (Row == 0)
			{
				return -1;
			}
			return 1;
		}
		int comparison = Row.CompareTo(other.Row);
		if (comparison == 0)
		{
			return Column.CompareTo(other.Column);
		}
		return comparison;
	}

	public int CompareToColumnFirst(CellAddress other)
	{
		int comparison = Column.CompareTo(other.Column);
		if (comparison != 0)
		{
			return comparison;
		}
		return Row.CompareTo(other.Row);
	}

	/// <summary>
	/// Anything that is not a boxed CellAddress makes the cast throw.
	/// </summary>
	public int CompareTo(object obj)
	{
		return CompareTo((CellAddress)obj);
	}

	/// <summary>
	/// Produces a cellAddress element with row and column attributes, the shape FromXml reads back.
	/// </summary>
	public XElement ToXml()
	{
		return new XElement("cellAddress", new XAttribute("row", Row), new XAttribute("column", Column));
	}

	public static CellAddress FromXml(XElement element)
	{
		// Checks the element name before reading both attributes as integers.
		element.AssertName("cellAddress");
		return new CellAddress(element.GetAttributeValue<int>("row"), element.GetAttributeValue<int>("column"));
	}

	/// <summary>
	/// Each offset is compared against limits rearranged as subtractions before anything is added.
	/// Example: with row 5, rowOffset -6 throws because -6 &lt; -5, while rowOffset -5 gives row 0.
	/// </summary>
	public CellAddress Offset(int rowOffset, int columnOffset)
	{
		if (rowOffset > Int32.MaxValue - Row)
		{
			throw new ArgumentOutOfRangeException("rowOffset", $"The maximum allowed row is {Int32.MaxValue}");
		}

        if (rowOffset < -1 * Row)
        {
            throw new ArgumentOutOfRangeException("rowOffset", "The minimum allowed row is 0");
        }

        if (columnOffset > Int32.MaxValue - Column)
        {
            throw new ArgumentOutOfRangeException("columnOffset", $"The maximum allowed column is {Int32.MaxValue}");
        }

        if (columnOffset < -1 * Column)
        {
            throw new ArgumentOutOfRangeException("columnOffset", "The minimum allowed column is 0");
        }

        return new CellAddress(Row + rowOffset, Column + columnOffset);
	}
}
