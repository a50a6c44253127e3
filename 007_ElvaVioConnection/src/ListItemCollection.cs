/*
 * Holds list items in an internal list that callers fill through a constructor or Add and read
 * only by enumeration; there is no removal or indexing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElvaVio.Connection
{
    public class ListItemCollection<TValue, TDisplay> : IEnumerable<ListItem<TValue, TDisplay>> where TValue : IEquatable<TValue>
    {
        private readonly List<ListItem<TValue, TDisplay>> items;

        public ListItemCollection(IEnumerable<ListItem<TValue, TDisplay>> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            // Copies the source, so later changes to the passed sequence don't show here.
            this.items = new List<ListItem<TValue, TDisplay>>(items);
        }

        public ListItemCollection()
        {
            items = new List<ListItem<TValue, TDisplay>>();
        }

        public void Add(ListItem<TValue, TDisplay> item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            items.Add(item);
        }

        public IEnumerator<ListItem<TValue, TDisplay>> GetEnumerator()
        {
            // Calling Add while an enumeration is in progress makes the List enumerator throw
            // InvalidOperationException.
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
