/*
 * Keeps a forest of items in two comparer-keyed dictionaries: one maps each child to its parent,
 * the other maps each item registered with Add to its set of children. An item is a root when it
 * has a children entry but no parent entry, and a child when it has a parent entry. Every mutator
 * updates both dictionaries together so that lookups in either direction agree. Queries walk these
 * maps: upward for parents and roots, and recursively downward for descendants and counts.
 */
using System.Collections;

namespace ElvaVio.Common;

public class HierarchicalSet<T> : IEnumerable<T>
{
	/// <summary>
	/// Shared by both dictionaries and every children set, so all membership tests use the same
	/// equality.
	/// </summary>
	private readonly IEqualityComparer<T> comparer;
	private readonly Dictionary<T, ParentItem> parentByItem;
	private readonly Dictionary<T, ChildrenItem> childrenByItem;

	/// <summary>
	/// Lists every item registered through Add, even one whose children set is empty.
	/// </summary>
	public IEnumerable<T> Parents => childrenByItem.Keys;
	public IEnumerable<T> Roots => Parents.Where(p => !parentByItem.ContainsKey(p));

	public HierarchicalSet() : this(EqualityComparer<T>.Default) { }

	public HierarchicalSet(IEqualityComparer<T> comparer)
	{
		this.comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
		parentByItem = new Dictionary<T, ParentItem>(comparer);
		childrenByItem = new Dictionary<T, ChildrenItem>(comparer);
	}

	public void Add(T item, IEnumerable<T> children)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		if (children == null)
			throw new ArgumentNullException(nameof(children));

		// Re-adding an item that already has children throws, but an item registered with no
		// children can be given children later.
		if (childrenByItem.TryGetValue(item, out var existingChildren) && !(existingChildren.Children?.IsNullOrEmpty() ?? true))
			throw new ArgumentException("Item already has assigned children.", nameof(item));

		var finalChildren = new HashSet<T>(comparer);

		foreach (var child in children)
		{
			// Checked before the child is stored, so a cycle is never recorded.
			if (ChildIsAncestor(item, child))
				throw new ArgumentException("An item can't have itself or an ancestor as a child.");

			// Dictionary.Add throws on a duplicate key, so a child that already has a parent can't
			// be attached to a second one.
			parentByItem.Add(child, new ParentItem(child, item));
			finalChildren.Add(child);
		}

		// Preserve item's parent when updating children.
		if (parentByItem.TryGetValue(item, out var parentItem))
			parentByItem[item] = new ParentItem(item, parentItem.Parent);

		childrenByItem[item] = new ChildrenItem(item, finalChildren);
	}

	public void Add(T item) => Add(item, Enumerable.Empty<T>());

	public bool HasParent(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		return parentByItem.ContainsKey(item);
	}

	public T GetParent(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		// ParentItem is a class, so the out value is null when the item has no parent entry.
		parentByItem.TryGetValue(item, out var parent);

		if (parent != null)
			return parent.Parent;

		return default;
	}

	public T GetRoot(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		// An item with no parent entry is either a root, which is its own root, or unknown, which
		// yields default.
		if (!parentByItem.TryGetValue(item, out var parentItem))
		{
			// Check to see if item is the root of an empty collection.
			if (childrenByItem.ContainsKey(item))
				return item;

			return default;
		}

		var parent = parentItem.Parent;

		// Climbs one parent entry at a time. For c under b under a, the walk is c→b→a, and a has
		// no parent entry, so a is returned.
		while (parentByItem.TryGetValue(parent, out parentItem))
			parent = parentItem.Parent;

		return parent;
	}

	public bool IsRoot(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		return childrenByItem.ContainsKey(item) && !parentByItem.ContainsKey(item);
	}

	public bool HasChildren(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		return childrenByItem.ContainsKey(item);
	}

	public IEnumerable<T> GetChildren(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		if (!childrenByItem.TryGetValue(item, out var children))
			return Enumerable.Empty<T>();

		return children.Children;
	}

	/// <summary>
	/// Yields lazily and depth-first, each child before its own subtree, so for a→{b,c}, b→{d} the
	/// order is b, d, c.
	/// </summary>
	public IEnumerable<T> GetDescendants(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		return GetDescendantsInternal();

		IEnumerable<T> GetDescendantsInternal()
		{
			foreach (var child in GetChildren(item))
			{
				yield return child;

				foreach (var childDescendant in GetDescendants(child))
					yield return childDescendant;
			}
		}
	}

	public int GetChildrenCount(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		if (!childrenByItem.TryGetValue(item, out var children))
			return 0;

		return children.Children.Count;
	}

	public int GetDescendantsCount(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		return GetDescendantsInternal(item);

		// Adds the direct children count to each child's subtree count. For a→{b,c}, b→{d}: 2 + (1
		// + 0) + 0 = 3.
		int GetDescendantsInternal(T internalItem)
		{
			var count = GetChildrenCount(internalItem);

			if (childrenByItem.TryGetValue(internalItem, out var children))
			{
				foreach (var item in children.Children)
					count += GetDescendantsInternal(item);
			}

			return count;
		}
	}

	public void RemoveDescendants(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		var children = GetChildren(item);

		// Clears the deepest levels first. Each recursive call removes only that child's entries,
		// so the item's own children set stays intact while this loop reads it.
		foreach (var child in children)
			RemoveDescendants(child);

		// Also drops the item's children entry, so an item with no parent then stops being
		// contained.
		RemoveChildren(item);
	}

	public void Remove(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		RemoveDescendants(item);

		if (parentByItem.TryGetValue(item, out var parentItem))
		{
			parentByItem.Remove(item);

			// A parent entry with no matching children entry means the two dictionaries disagree.
			if (!childrenByItem.TryGetValue(parentItem.Parent, out var parentChildren))
				throw new InvalidOperationException("A parent in the child to parent collection wasn't found in the parent to children collection.");

			parentChildren.Children.Remove(item);

			if (parentChildren.Children.Count == 0)
				childrenByItem.Remove(item);
		}
	}

	public void Replace(T item, T newItem)
	{
		if (parentByItem.TryGetValue(item, out var parent))
		{
			// Item is a child: replace the parent-by-item entry then
			// find the parent key and replace the child with the child with the new item.
			parentByItem.Remove(item);
			parentByItem[newItem] = new ParentItem(newItem, parent.Parent);

			// The new item is added only if the old one was really in the parent's set.
			if (childrenByItem.TryGetValue(parent.Parent, out var parentChildren) && parentChildren.Children.Remove(item))
				parentChildren.Children.Add(newItem);
		}

		if (childrenByItem.TryGetValue(item, out var children))
		{
			// Item has children: replace the child-by-item entry and
			// then find children's parent entries and replace the parents with the new item.
			childrenByItem.Remove(item);
			// Carries over the same HashSet instance instead of building a new one.
			childrenByItem[newItem] = new ChildrenItem(newItem, children.Children);

			foreach (var child in children.Children)
			{
				// Need to check for the presence of the child by its parent because it's allowed
				// to not be the child's item if it's the root of a branch:
				//                a   <--  key "a" doesn't have to be present
				//   parentByItem[b]   =  a
				//   parentByItem[c]   =  a
				//   childrenByItem[a] =  b, c
				if (parentByItem.TryGetValue(child, out var childParent))
					parentByItem[childParent.Item] = new ParentItem(childParent.Item, newItem);
				else
					parentByItem[child] = new ParentItem(child, newItem);
			}
		}
	}

	public bool Contains(T item)
	{
		return parentByItem.ContainsKey(item) || childrenByItem.ContainsKey(item);
	}

	public IEnumerator<T> GetEnumerator()
	{
		// Yields every child first, then every root. Together they cover each item once, because
		// roots have no parent entry.
		foreach (var item in parentByItem.Keys)
			yield return item;

		foreach (var root in Roots)
			yield return root;
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	/// <summary>
	/// Returns the instance actually stored that the comparer treats as equal to the given item.
	/// </summary>
	public bool TryGetItem(T item, out T actualItem)
	{
		if (parentByItem.TryGetValue(item, out var parent))
		{
			actualItem = parent.Item;

			return true;
		}

		if (childrenByItem.TryGetValue(item, out var children))
		{
			actualItem = children.Item;

			return true;
		}

		actualItem = default;

		return false;
	}

	private void RemoveChildren(T item)
	{
		foreach (var child in GetChildren(item))
			parentByItem.Remove(child);

		childrenByItem.Remove(item);
	}

	/// <summary>
	/// Walks up from the proposed parent. The first comparison covers the case where the child is
	/// the parent itself. Each later step checks a further ancestor.
	/// </summary>
	private bool ChildIsAncestor(T parent, T child)
	{
		var parentItem = new ParentItem(child, parent);

		do
		{
			if (comparer.Equals(parentItem.Parent, child))
				return true;

		}
		while (parentByItem.TryGetValue(parentItem.Parent, out parentItem));

		return false;
	}

	private class ParentItem
	{
		public T Item { get; }
		public T Parent { get; }

		public ParentItem(T item, T parent)
		{
			Item = item;
			Parent = parent;
		}
	}

	private class ChildrenItem
	{
		public T Item { get; }
		public HashSet<T> Children { get; }

		public ChildrenItem(T item, HashSet<T> children)
		{
			Item = item;
			Children = children;
		}
	}
}
