using System;
using System.Collections.Generic;

namespace Galtarix.GALNEREL.Common
{
    public delegate void ListChangedEventHandler(object sender, ListChangedEventArgs e);

    public class ListChangedEventArgs : EventArgs
    {
        public object Item { get; }

        public ListChangedEventArgs(object item)
        {
            Item = item;
        }
    }

    /// <summary>
    /// Tells whether an item belongs to a key.
    /// </summary>
    public class MruEqualityComparer<TKey, TItem>
    {
        private readonly Func<TKey, TItem, bool> _matches;

        public MruEqualityComparer(Func<TKey, TItem, bool> matches)
        {
            _matches = matches;
        }

        public bool Matches(TKey key, TItem item) => _matches(key, item);
    }

    /// <summary>
    /// A list of at most Capacity items, most recently used first. Adding to a full list drops the
    /// least recently used item; BeforeItemRemovedEvent fires before an item leaves the list.
    /// </summary>
    public class MruList<TKey, TItem>
    {
        private readonly LinkedList<TItem> _items = new LinkedList<TItem>();
        private readonly MruEqualityComparer<TKey, TItem> _comparer;

        public int Capacity { get; }

        public event ListChangedEventHandler BeforeItemRemovedEvent;

        public MruList(int capacity, MruEqualityComparer<TKey, TItem> comparer)
        {
            Capacity = capacity;
            _comparer = comparer;
        }

        public void Add(TItem item)
        {
            while (_items.Count >= Capacity && _items.Count > 0)
            {
                TItem oldest = _items.Last.Value;
                BeforeItemRemovedEvent?.Invoke(this, new ListChangedEventArgs(oldest));
                _items.RemoveLast();
            }
            _items.AddFirst(item);
        }

        /// <summary>
        /// Returns the item of the key and marks it as the most recently used, or default when absent.
        /// </summary>
        public TItem Find(TKey key)
        {
            for (LinkedListNode<TItem> node = _items.First; node != null; node = node.Next)
            {
                if (_comparer.Matches(key, node.Value))
                {
                    _items.Remove(node);
                    _items.AddFirst(node);
                    return node.Value;
                }
            }
            return default(TItem);
        }

        public void Clear()
        {
            foreach (TItem item in _items)
            {
                BeforeItemRemovedEvent?.Invoke(this, new ListChangedEventArgs(item));
            }
            _items.Clear();
        }
    }
}
