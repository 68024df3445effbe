/*
 * Holds one key and value as plain editable fields and turns them into a KeyValuePair through
 * ToKeyValuePair. The base reads through GetKey and GetValue, so the general, unit-range and text
 * subclasses each keep their own fields with their own Inspector attributes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {

// ...because you can't fuck with primitive types.

public abstract class InspectorPairBase<K, V> {
  protected abstract K GetKey();
  protected abstract V GetValue();

  public KeyValuePair<K, V> ToKeyValuePair() {
    return new KeyValuePair<K, V>(GetKey(), GetValue());
  }
}

public abstract class InspectorPair<K, V> : InspectorPairBase<K, V> {
  public K key;
  public V value;

  /// <summary>
  /// Written out because declaring the two-argument constructor removes the implicit parameterless
  /// one.
  /// </summary>
  public InspectorPair() {}

  public InspectorPair(K key, V value) {
    this.key = key;
    this.value = value;
  }

  protected override K GetKey() { return key; }
  protected override V GetValue() { return value; }
}

public abstract class UnitValueInspectorPair<K> : InspectorPairBase<K, float> {
  public K key;
  /// <summary>
  /// Slider limits the value to 0..1 in the Inspector only.
  /// </summary>
  [Range(0, 1)]
  public float value;

  public UnitValueInspectorPair() {}

  public UnitValueInspectorPair(K key, float value) {
    this.key = key;
    this.value = value;
  }

  protected override K GetKey() { return key; }
  protected override float GetValue() { return value; }
}

public abstract class TextValueInspectorPair<K> : InspectorPairBase<K, string> {
  public K key;
  [TextArea]
  public string value;

  public TextValueInspectorPair() {}

  public TextValueInspectorPair(K key, string value) {
    this.key = key;
    this.value = value;
  }

  protected override K GetKey() { return key; }
  protected override string GetValue() { return value; }
}

}  // namespace GameCommon
