/*
 * Keeps a one-to-one map by holding a forward and a reverse dictionary that every write updates
 * together. Each value therefore belongs to a single key and can be looked up in reverse. Reads go
 * to the forward map only, adds go through CheckAndAdd, and removals go through RemoveKey or
 * RemovePair.
 */
using System.Collections.Generic;
using System;

namespace GameCommon {
	public class BiDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
		private IDictionary<TKey, TValue> forwardMapping = new Dictionary<TKey, TValue>();
		private IDictionary<TValue, TKey> reverseMapping = new Dictionary<TValue, TKey>();

		public BiDictionary() {
		}

		private BiDictionary(IDictionary<TKey, TValue> forwardMapping, IDictionary<TValue, TKey> reverseMapping) {
			this.forwardMapping = forwardMapping;
			this.reverseMapping = reverseMapping;
		}

        public int Count {
            get { return forwardMapping.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public ICollection<TKey> Keys {
            get { return forwardMapping.Keys; }
        }

        public ICollection<TValue> Values {
            get { return forwardMapping.Values; }
        }

        public TValue this[TKey key] {
            get {
                return forwardMapping[key];
            }
            set {
                // Setting a value already held by another key throws. With {a→1, b→2}, this[a] = 2
                // throws, while this[a] = 3 drops a→1 and 1→a before adding a→3 and 3→a.
                // Re-setting the same pair is allowed.
                if (reverseMapping.ContainsKey(value) && !EqualityComparer<TKey>.Default.Equals(reverseMapping[value], key)) {
                    throw new ArgumentException("This value already exists. It must be unique");
                }
                RemoveKey(key);
                CheckAndAdd(key, value);
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item) {
            return forwardMapping.Contains(item);
        }

        public bool ContainsKey(TKey key) {
            return forwardMapping.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int index) {
            forwardMapping.CopyTo(array, index);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
            return forwardMapping.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return forwardMapping.GetEnumerator();
        }

        public bool TryGetValue(TKey key, out TValue value) {
            return forwardMapping.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<TKey, TValue> item) {
            CheckAndAdd(item.Key, item.Value);
        }

        public void Add(TKey key, TValue value) {
            CheckAndAdd(key, value);
        }

        public void Clear() {
            forwardMapping.Clear();
            reverseMapping.Clear();
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) {
            return RemovePair(item);
        }

        public bool Remove(TKey key) {
            return RemoveKey(key);
        }

		public BiDictionary<TValue, TKey> Inverse() {
			// The inverse shares the same two dictionary instances with their roles swapped, so
			// changes made through either object show in both.
			return new BiDictionary<TValue, TKey>(reverseMapping, forwardMapping);
		}

		private bool RemoveKey(TKey key) {
			if(forwardMapping.ContainsKey(key)) {
				TValue value = forwardMapping[key];
				forwardMapping.Remove(key);
                // Returns whether the reverse entry was removed; the forward entry is removed
                // either way.
                return reverseMapping.Remove(value);
            }
			return false;
		}

		private bool RemovePair(KeyValuePair<TKey, TValue> pair) {
			// Removes only when both the key and its value match the stored pair.
			if(forwardMapping.Contains(pair)) {
				forwardMapping.Remove(pair.Key);
                return reverseMapping.Remove(pair.Value);
            }
            return false;
		}

		private void CheckAndAdd(TKey key, TValue value) {
			// For value-type keys or values, these null checks never fire.
			if(key == null) {
				throw new ArgumentNullException("Key cannot be null");
			}
			if(value == null) {
				throw new ArgumentNullException("Value cannot be null");
			}

			// Both uniqueness checks run before either map is written, so a rejected add leaves
			// both maps unchanged.
			if(forwardMapping.ContainsKey(key)) {
				throw new ArgumentException("This key already exists. It must be unique");
			}
			if(reverseMapping.ContainsKey(value)) {
				throw new ArgumentException("This value already exists. It must be unique");
			}

			forwardMapping[key] = value;
			reverseMapping[value] = key;
		}
	}
}
