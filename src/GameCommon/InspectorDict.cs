/*
 * Presents parallel key and value arrays, supplied by subclasses, as a read-only IDictionary.
 * InspectorDict and the unit and text variants expose public arrays and hand them back through
 * GetKeys and GetValues. The base class pairs those arrays into a Dictionary on the first read and
 * caches it. Every read member builds that cache first, and every mutating member throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {

public abstract class InspectorDict<K, V> : InspectorDictBase<K, V> {
  public K[] keys;
  public V[] values;

  protected override K[] GetKeys() {
    return keys;
  }

  protected override V[] GetValues() {
    return values;
  }
}

public abstract class InspectorDictBase<K, V> : IDictionary<K, V> {
  /// <summary>
  /// Null until the first read; once built it is never rebuilt, so later edits to the arrays are
  /// not seen.
  /// </summary>
  IDictionary<K, V> dict;

  protected abstract K[] GetKeys();
  protected abstract V[] GetValues();

  public int Count {
    get {
      MakeDictIfNecessary();
      return dict.Count;
    }
  }

  public bool IsReadOnly {
    get { return true; }
  }

  public V this[K key] {
    get {
      MakeDictIfNecessary();
      return dict[key];
    }
    set { Nope(); }
  }

  public ICollection<K> Keys {
    get {
      MakeDictIfNecessary();
      return dict.Keys;
    }
  }

  public ICollection<V> Values {
    get {
      MakeDictIfNecessary();
      return dict.Values;
    }
  }

  public void Add(KeyValuePair<K, V> pair) { Nope(); }
  public void Add(K key, V value) { Nope(); }
  public void Clear() { Nope(); }

  public bool Contains(KeyValuePair<K, V> pair) {
    MakeDictIfNecessary();
    return dict.Contains(pair);
  }

  public bool ContainsKey(K key) {
    MakeDictIfNecessary();
    return dict.ContainsKey(key);
  }

  public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) {
    MakeDictIfNecessary();
    dict.CopyTo(array, arrayIndex);
  }

  public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
    MakeDictIfNecessary();
    return dict.GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() {
    MakeDictIfNecessary();
    return dict.GetEnumerator();
  }

  public bool Remove(KeyValuePair<K, V> item) {
    Nope();
    return false;
  }

  public bool Remove(K key) {
    Nope();
    return false;
  }

  public bool TryGetValue(K key, out V value) {
    MakeDictIfNecessary();
    return dict.TryGetValue(key, out value);
  }

  private void Nope() {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Pairs keys[i] with values[i] by index: keys {"a","b"} and values {1,2} give a-&gt;1 and
  /// b-&gt;2. The key array sets the length, so extra values are ignored, and a repeated key makes
  /// Dictionary.Add throw, which leaves dict null.
  /// </summary>
  private void MakeDictIfNecessary() {
    if (dict != null) return;
    Dictionary<K, V> newDict = new Dictionary<K, V>();
    K[] keys = GetKeys();
    V[] values = GetValues();
    for (int i = 0; i < keys.Length; i++) {
      newDict.Add(keys[i], values[i]);
    }
    dict = newDict;
  }
}

public class UnitValueInspectorDict<K>
    : InspectorDictBase<K, float> {
  public K[] keys;
  /// <summary>
  /// Range(0, 1) gives each array element a 0..1 slider in the Inspector.
  /// </summary>
  [Range(0, 1)]
  public float[] values;

  protected override K[] GetKeys() {
    return keys;
  }

  protected override float[] GetValues() {
    return values;
  }
}

public class TextValueInspectorDict<K>
    : InspectorDictBase<K, string> {
  public K[] keys;
  /// <summary>
  /// TextArea shows each string in a multi-line box in the Inspector.
  /// </summary>
  [TextArea]
  public string[] values;

  protected override K[] GetKeys() {
    return keys;
  }

  protected override string[] GetValues() {
    return values;
  }
}

}  // namespace GameCommon
