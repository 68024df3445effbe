/*
 * Closes the generic pairs over string, int and float keys, giving one Serializable class for each
 * key and value pairing. Every class repeats both constructors, since constructors are not
 * inherited. The empty one keeps new X() available, and the two-argument one passes the key and
 * value to the base.
 */
using System;

namespace GameCommon {
[Serializable]
public class StringIntInspectorPair : InspectorPair<string, int> {
  public StringIntInspectorPair() {}
  /// <summary>
  /// Two-argument form for code that builds a pair directly, e.g. new StringIntInspectorPair("hp",
  /// 10) gives key "hp" and value 10.
  /// </summary>
  public StringIntInspectorPair(string key, int value) : base(key, value) {}
}

[Serializable]
public class StringFloatInspectorPair : InspectorPair<string, float> {
  public StringFloatInspectorPair() {}
  public StringFloatInspectorPair(string key, float value) : base(key, value) {}
}

[Serializable]
public class StringStringInspectorPair : InspectorPair<string, string> {
  public StringStringInspectorPair() {}
  public StringStringInspectorPair(string key, string value) : base(key, value) {}
}

[Serializable]
public class StringBoolInspectorPair : InspectorPair<string, bool> {
  public StringBoolInspectorPair() {}
  public StringBoolInspectorPair(string key, bool value) : base(key, value) {}
}

/// <summary>
/// The float value is shown with a 0..1 slider; the constructor stores it as given without
/// clamping.
/// </summary>
[Serializable]
public class StringUnitInspectorPair : UnitValueInspectorPair<string> {
  public StringUnitInspectorPair() {}
  public StringUnitInspectorPair(string key, float value) : base(key, value) {}
}

/// <summary>
/// The string value is edited in a multi-line text area.
/// </summary>
[Serializable]
public class StringTextInspectorPair : TextValueInspectorPair<string> {
  public StringTextInspectorPair() {}
  public StringTextInspectorPair(string key, string value) : base(key, value) {}
}


[Serializable]
public class IntIntInspectorPair : InspectorPair<int, int> {
  /// <summary>
  /// Int-to-int pair with no extra Inspector attributes; the base InspectorPair supplies the
  /// fields.
  /// </summary>
  public IntIntInspectorPair() {}
  public IntIntInspectorPair(int key, int value) : base(key, value) {}
}

[Serializable]
public class IntFloatInspectorPair : InspectorPair<int, float> {
  public IntFloatInspectorPair() {}
  public IntFloatInspectorPair(int key, float value) : base(key, value) {}
}

[Serializable]
public class IntStringInspectorPair : InspectorPair<int, string> {
  public IntStringInspectorPair() {}
  public IntStringInspectorPair(int key, string value) : base(key, value) {}
}

[Serializable]
public class IntBoolInspectorPair : InspectorPair<int, bool> {
  public IntBoolInspectorPair() {}
  public IntBoolInspectorPair(int key, bool value) : base(key, value) {}
}

/// <summary>
/// Same 0..1 slider as the string-keyed unit pair; values set in code are not clamped.
/// </summary>
[Serializable]
public class IntUnitInspectorPair : UnitValueInspectorPair<int> {
  public IntUnitInspectorPair() {}
  public IntUnitInspectorPair(int key, float value) : base(key, value) {}
}

/// <summary>
/// Int-keyed text pair; ToKeyValuePair returns KeyValuePair&lt;int, string&gt;.
/// </summary>
[Serializable]
public class IntTextInspectorPair : TextValueInspectorPair<int> {
  public IntTextInspectorPair() {}
  public IntTextInspectorPair(int key, string value) : base(key, value) {}
}


[Serializable]
public class FloatIntInspectorPair : InspectorPair<float, int> {
  public FloatIntInspectorPair() {}
  public FloatIntInspectorPair(float key, int value) : base(key, value) {}
}

[Serializable]
public class FloatFloatInspectorPair : InspectorPair<float, float> {
  public FloatFloatInspectorPair() {}
  public FloatFloatInspectorPair(float key, float value) : base(key, value) {}
}

[Serializable]
public class FloatStringInspectorPair : InspectorPair<float, string> {
  public FloatStringInspectorPair() {}
  public FloatStringInspectorPair(float key, string value) : base(key, value) {}
}

[Serializable]
public class FloatBoolInspectorPair : InspectorPair<float, bool> {
  public FloatBoolInspectorPair() {}
  public FloatBoolInspectorPair(float key, bool value) : base(key, value) {}
}

[Serializable]
public class FloatUnitInspectorPair : UnitValueInspectorPair<float> {
  public FloatUnitInspectorPair() {}
  /// <summary>
  /// Both key and value are floats here, but only the value gets the 0..1 range.
  /// </summary>
  public FloatUnitInspectorPair(float key, float value) : base(key, value) {}
}

[Serializable]
public class FloatTextInspectorPair : TextValueInspectorPair<float> {
  public FloatTextInspectorPair() {}
  /// <summary>
  /// The text value is edited in a multi-line area; the key is a plain float field.
  /// </summary>
  public FloatTextInspectorPair(float key, string value) : base(key, value) {}
}

}  // namespace GameCommon
