/*
 * Reads an INI-style file once, at construction, into a map of section to name to raw string, with
 * section and name lowercased. Typed getters look the pair up case-insensitively and parse it on
 * each call. They return the default when the entry is missing or fails to parse as the type. A
 * missing or unreadable file leaves the map empty.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.IsolatedStorage;
using UnityEngine;

/**
 * INI parser.
 */
public class IniConfig {
  /// <summary>
  /// Bool spellings, matched after lowercasing, so "Yes" and "ON" both count.
  /// </summary>
  private static readonly List<string> TRUE_VALUES = new List<string>
    { "true", "yes", "y", "1", "on", "ok", "yeah" };
  private static readonly List<string> FALSE_VALUES = new List<string>
    { "false", "no", "n", "0", "off", "naw" };

  private Dictionary<string, Dictionary<string, string>> values;

  public IniConfig(string filePath) {
    values = new Dictionary<string, Dictionary<string, string>>();
    if (File.Exists(filePath)) {
      try {
        using (StreamReader reader = new StreamReader(filePath)) {
          Parse(reader);
        }
      } catch (FileNotFoundException) {
      } catch (IOException e) {
        Debug.LogErrorFormat("Error reading config file: {0}", e);
      } catch (IsolatedStorageException e) {
        Debug.LogErrorFormat("Error reading config file: {0}", e);
      }
    }
  }

  public string GetString(string section, string name,
      string defaultVal = "") {
    return Get(section, name, s => s, defaultVal, "string");
  }

  public float GetFloat(string section, string name, float defaultVal = 0) {
    return Get(section, name,
        s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture), defaultVal, "float");
  }

  public int GetInt(string section, string name, int defaultVal = 0) {
    return Get(section, name,
        new Func<string, int>(int.Parse), defaultVal, "int");
  }

  public bool GetBool(string section, string name, bool defaultVal = false) {
    return Get(section, name, ParseBool, defaultVal, "bool");
  }

  private bool ParseBool(string value) {
    if (TRUE_VALUES.Contains(value.ToLower())) return true;
    if (FALSE_VALUES.Contains(value.ToLower())) return false;
    throw new FormatException();
  }

  private void Parse(TextReader reader) {
    string section = string.Empty;
    while (true) {
      string line = reader.ReadLine();
      if (line == null) return;

      // Strip anything after our comment markers.
      line = Regex.Replace(line, @"(^|\s)[#;].*", string.Empty);
      // In the comment strip above, # or ; starts a comment only at line start or after
      // whitespace, so "a = 1 ; note" keeps "a = 1" while "color=#fff" is left whole.
      line = line.Trim();
      if (line.Length == 0) continue;  // Empty or comment.

      // Might be a section line.
      Match sectionMatch = Regex.Match(line, @"^\[([^\]]+)\]$");
      // Section header: "[ Video ]" becomes "video"; entries before any header go under the empty
      // section name.
      if (sectionMatch.Success) {
        section = sectionMatch.Groups[1].Value.Trim().ToLower();
        continue;
      }

      // Might be a regular value.
      Match valuesMatch = Regex.Match(line, @"^([^:=]+)[:=](.*)$");
      // The name excludes both ':' and '=', so the split happens at the first of them: "path =
      // C:\data" gives name "path" and value "C:\data". Lines with neither are skipped.
      if (!valuesMatch.Success) continue;
      string name = valuesMatch.Groups[1].Value.Trim().ToLower();
      string value = valuesMatch.Groups[2].Value.Trim();
      if (!values.ContainsKey(section)) {
        values[section] = new Dictionary<string, string>();
      }
      // A repeated name in a section overwrites the earlier value.
      values[section][name] = value;
    }
  }

  private T Get<T>(string section, string name, Func<string, T> parser,
      T defaultVal, string typeName) {
    section = section.ToLower();
    name = name.ToLower();
    if (values != null && values.ContainsKey(section)
        && values[section].ContainsKey(name)) {
      string strVal = values[section][name];
      try {
        // Only a FormatException falls back to the default, after logging.
        return parser.Invoke(strVal);
      } catch (FormatException) {
        Debug.LogErrorFormat("Config value {0}.{1} = {2} is not a valid {3}", section, name, strVal, typeName);
      }
    }
    return defaultVal;
  }
}
