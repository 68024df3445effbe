using System;
using System.Collections;
using LitJson;

namespace GameCommon {

/// <summary>
/// Builds and validates LitJson values. The Expect methods throw JsonContentException, except that
/// a non-object passed to a property helper throws ArgumentException.
/// </summary>
public static class JsonUtils {
  public static JsonData MakeArray() {
    JsonData jsonData = new JsonData();
    // Touching the list interface turns the value into an array.
    bool unused = ((IList) jsonData).IsReadOnly;
    return jsonData;
  }

  public static JsonData MakeObject() {
    JsonData jsonData = new JsonData();
    // Touching the dictionary interface turns the value into an object.
    bool unused = ((IDictionary) jsonData).IsReadOnly;
    return jsonData;
  }

  // Returns a number as a float, whether it was put in as an int, long, or
  // double.
  public static float CastToFloat(JsonData jsonData) {
    switch (jsonData.GetJsonType()) {
      // Int and long convert to float implicitly and may round: 16777217 becomes 16777216.
      case JsonType.Int: return (int) jsonData;
      case JsonType.Long: return (long) jsonData;
      // Double is narrowed to float, so it may also round.
      case JsonType.Double: return (float) (double) jsonData;
    }
    // Strings, booleans, arrays, objects and unset values all land here.
    throw new ArgumentException(string.Format("Non-numeric json type: {0}",
        jsonData.GetJsonType()));
  }

  public static bool IsNumeric(JsonData jsonData) {
    // Accepts the same three types as CastToFloat, so a true result means CastToFloat will not
    // throw.
    return jsonData.IsDouble || jsonData.IsInt || jsonData.IsLong;
  }

  // The following ExpectX helper methods take a JsonData of an object
  // dictionary, check if it has a property, then do an ExpectX on it.
  public static float ExpectFloatProperty(JsonData jsonData, string propertyName,
      string context = null) {
    CheckIsObjectWithProperty(jsonData, propertyName, context);
    // Context is nested into the message: name "hp" with context "enemy" gives "property hp for
    // enemy".
    string tmpl = context == null ? "property {0}" : "property {0} for " + context;
    return ExpectFloat(jsonData[propertyName], string.Format(tmpl, propertyName));
  }

  public static int ExpectIntProperty(JsonData jsonData, string propertyName,
      string context = null) {
    CheckIsObjectWithProperty(jsonData, propertyName, context);
    string tmpl = context == null ? "property {0}" : "property {0} for " + context;
    return ExpectInt(jsonData[propertyName], string.Format(tmpl, propertyName));
  }

  public static string ExpectStringProperty(JsonData jsonData, string propertyName,
      string context = null) {
    CheckIsObjectWithProperty(jsonData, propertyName, context);
    string tmpl = context == null ? "property {0}" : "property {0} for " + context;
    return ExpectString(jsonData[propertyName], string.Format(tmpl, propertyName));
  }

  public static IList ExpectListProperty(JsonData jsonData,
      string propertyName, string context = null) {
    CheckIsObjectWithProperty(jsonData, propertyName, context);
    string tmpl = context == null ? "property {0}" : "property {0} for " + context;
    return ExpectList(jsonData[propertyName], string.Format(tmpl, propertyName));
  }

  public static IDictionary ExpectDictionaryProperty(JsonData jsonData,
      string propertyName, string context = null) {
    CheckIsObjectWithProperty(jsonData, propertyName, context);
    string tmpl = context == null ? "property {0}" : "property {0} for " + context;
    return ExpectDictionary(
        jsonData[propertyName], string.Format(tmpl, propertyName));
  }

  // The following methods throw an exception if jsonData isn't of the expected
  // representable type.
  public static float ExpectFloat(JsonData jsonData, string context = null) {
    // Only the json type is checked, so a string such as "3" is rejected.
    CheckIsType("Value is not a number" + (context != null ? " for " + context : string.Empty),
      jsonData, JsonType.Int, JsonType.Long, JsonType.Double);
    return CastToFloat(jsonData);
  }

  public static int ExpectInt(JsonData jsonData, string context = null) {
    float value = ExpectFloat(jsonData, context);
    // The whole-number test runs on the float, so a fraction lost in the cast passes: 3.00000001
    // becomes 3.
    if (value % 1 != 0) {
      throw new JsonContentException(
          "Value is not a whole number" + (context != null ? " for " + context : string.Empty));
    }
    // Any value stored as long is rejected, even one that would fit in an int.
    if (jsonData.IsLong) {
      throw new JsonContentException(
          "Value is out of range" + (context != null ? " for " + context : string.Empty));
    }
    // Ints are cast directly and skip float rounding. Doubles that pass use the float value, so
    // 16777217.0 comes back as 16777216.
    return jsonData.IsInt ? (int) jsonData : (int) value;
  }

  public static string ExpectString(JsonData jsonData, string context = null) {
    CheckIsType("Value is not a string" + (context != null ? " for " + context : string.Empty),
      jsonData, JsonType.String);
    return (string) jsonData;
  }

  public static IList ExpectList(JsonData jsonData, string context = null) {
    CheckIsType("Value is not an array" + (context != null ? " for " + context : string.Empty),
      jsonData, JsonType.Array);
    // The same JsonData is returned, viewed through its IList interface.
    return jsonData;
  }

  public static IDictionary ExpectDictionary(JsonData jsonData, string context = null) {
    CheckIsType("Value is not an object" + (context != null ? " for " + context : string.Empty),
      jsonData, JsonType.Object);
    return jsonData;
  }

  // The next couple methods are .NET/Unity-re-implementations of LitJson 0.9
  // methods.  They both throw exceptions when the assertions are not met.
  private static void CheckIsObjectWithProperty(JsonData jsonData,
      string propertyName, string context = null) {
    // This will throw an exception if it's not an object type.
    if (jsonData.GetJsonType() != JsonType.Object) throw new ArgumentException();
    // For some reason this throws a different type of exception that we need to
    // catch, so just check the key directly.
    if (!((IDictionary) jsonData).Contains(propertyName)) throw new JsonContentException(
        string.Format("{0} property was not found." +
      (context != null ? " for " + context : string.Empty), propertyName));
  }

  /// <summary>
  /// Passes if the type matches any listed type; an empty list always throws.
  /// </summary>
  private static void CheckIsType(string message, JsonData jsonData,
      params JsonType[] jsonTypes) {
    foreach (JsonType jsonType in jsonTypes) {
      if (jsonData.GetJsonType() == jsonType) return;
    }
    throw new JsonContentException(message);
  }
}

}  // namespace GameCommon
