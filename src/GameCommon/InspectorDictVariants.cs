/*
 * Closes the generic dictionaries over string, int and float keys, one Serializable class per key
 * and value pairing, so each can be declared as a field type. The Unit and Text classes pick up
 * the 0..1 range and multi-line text from their bases.
 */
using System;

namespace GameCommon {
[Serializable]
public class StringIntInspectorDict : InspectorDict<string, int> {}

[Serializable]
public class StringFloatInspectorDict : InspectorDict<string, float> {}

[Serializable]
public class StringStringInspectorDict : InspectorDict<string, string> {}

[Serializable]
public class StringBoolInspectorDict : InspectorDict<string, bool> {}

/// <summary>
/// Values here get a 0..1 slider in the Inspector.
/// </summary>
[Serializable]
public class StringUnitInspectorDict : UnitValueInspectorDict<string> {}

[Serializable]
public class StringTextInspectorDict : TextValueInspectorDict<string> {}


[Serializable]
public class IntIntInspectorDict : InspectorDict<int, int> {}

[Serializable]
public class IntFloatInspectorDict : InspectorDict<int, float> {}

[Serializable]
public class IntStringInspectorDict : InspectorDict<int, string> {}

[Serializable]
public class IntBoolInspectorDict : InspectorDict<int, bool> {}

[Serializable]
public class IntUnitInspectorDict : UnitValueInspectorDict<int> {}

[Serializable]
public class IntTextInspectorDict : TextValueInspectorDict<int> {}


/// <summary>
/// Float keys are looked up by exact float equality, with no tolerance.
/// </summary>
[Serializable]
public class FloatIntInspectorDict : InspectorDict<float, int> {}

[Serializable]
public class FloatFloatInspectorDict : InspectorDict<float, float> {}

[Serializable]
public class FloatStringInspectorDict : InspectorDict<float, string> {}

[Serializable]
public class FloatBoolInspectorDict : InspectorDict<float, bool> {}

[Serializable]
public class FloatUnitInspectorDict : UnitValueInspectorDict<float> {}

[Serializable]
public class FloatTextInspectorDict : TextValueInspectorDict<float> {}

}  // namespace GameCommon
