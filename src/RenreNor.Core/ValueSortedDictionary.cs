/*
 * A dictionary that enumerates its pairs sorted by value, through a comparer over DictionaryEntry,
 * with keys matched by the given equality comparer. RBApplication keeps its bundles (id to name)
 * in one, so they list by name.
 */
using System.Collections;
using System.Collections.Generic;

namespace RenreNor.Core
{
    public class ValueSortedDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> items;
        private readonly IComparer<DictionaryEntry> valueComparer;

        public ValueSortedDictionary(IComparer<DictionaryEntry> valueComparer, IEqualityComparer<TKey> keyComparer)
        {
            this.valueComparer = valueComparer;
            this.items = new Dictionary<TKey, TValue>(keyComparer);
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key that is not held.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return items[key]; }
        }

        /// <summary>
        /// Throws ArgumentException when the key is already held.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            items.Add(key, value);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> sorted = new List<KeyValuePair<TKey, TValue>>(items);
            sorted.Sort((a, b) => valueComparer.Compare(new DictionaryEntry(a.Key, a.Value), new DictionaryEntry(b.Key, b.Value)));
            return sorted.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
