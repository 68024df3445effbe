using System.Collections.Generic;

namespace GameCommon {
  // A lookup of named values.
  public abstract class KeyValueSource {
    public abstract object GetValue(string key);

    public abstract List<string> GetKeys();
  }
}
