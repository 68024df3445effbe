using System;

namespace GameCommon {

// For throwing in Init() if json is invalid.
public class JsonContentException : Exception {
  /// <summary>
  /// Thrown by the JsonUtils checks when a property is missing or a value has the wrong type.
  /// </summary>
  public JsonContentException() {}
  public JsonContentException(string message) : base(message) {}
  public JsonContentException(string message, Exception innerException)
      : base(message, innerException) {}
}

}  // namespace GameCommon
