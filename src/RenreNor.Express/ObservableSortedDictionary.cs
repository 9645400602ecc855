/*
 * A dictionary for binding: it lists its pairs (and Keys and Values) sorted by a comparer over
 * DictionaryEntry, so the comparer may order by key or by value, and each change raises
 * CollectionChanged (as a reset, the list being sorted anew) and PropertyChanged for Count, Keys,
 * Values and the indexer ("Item[]"), so lists and indexer bindings such as Translations[fr-FR]
 * follow it. The order is worked out on each enumeration, so a value edited in place shows in its
 * new place once a list is refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace RenreNor.Express
{
    public class ObservableSortedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> items;
        private readonly IComparer<DictionaryEntry> comparer;

        public ObservableSortedDictionary(IComparer<DictionaryEntry> comparer)
            : this(comparer, EqualityComparer<TKey>.Default)
        {
        }

        public ObservableSortedDictionary(IComparer<DictionaryEntry> comparer, IEqualityComparer<TKey> keyComparer)
        {
            this.comparer = comparer;
            this.items = new Dictionary<TKey, TValue>(keyComparer);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Throws KeyNotFoundException for a key that is not held; setting adds or replaces.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return items[key]; }
            set
            {
                items[key] = value;
                OnChanged();
            }
        }

        public ICollection<TKey> Keys
        {
            get { return Sorted().Select(pair => pair.Key).ToList(); }
        }

        public ICollection<TValue> Values
        {
            get { return Sorted().Select(pair => pair.Value).ToList(); }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Throws ArgumentException when the key is already held.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            items.Add(key, value);
            OnChanged();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            if (!items.Remove(key))
            {
                return false;
            }
            OnChanged();
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            items.Clear();
            OnChanged();
        }

        public bool ContainsKey(TKey key)
        {
            return items.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)items).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return items.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            Sorted().ToList().CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Sorted().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A stable sort, so pairs the comparer holds equal keep one order from one enumeration to
        /// the next.
        /// </summary>
        private IEnumerable<KeyValuePair<TKey, TValue>> Sorted()
        {
            return items.OrderBy(pair => new DictionaryEntry(pair.Key, pair.Value), comparer).ToList();
        }

        private void OnChanged()
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            if (PropertyChanged != null)
            {
                foreach (string name in new string[] { "Count", "Keys", "Values", "Item[]" })
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }
    }
}
