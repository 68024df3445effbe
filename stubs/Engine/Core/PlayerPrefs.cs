// Stand-in for UnityEngine.PlayerPrefs (headless: kept as JSON in PlayerPrefs.txt in the data folder; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;

		static string FilePath => Path.Combine(Headless.dataPath, "PlayerPrefs.txt");

		static Dictionary<string, string> Prefs => prefs ??= File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
			: new Dictionary<string, string>();

		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
		public static void SetInt(string key, int value) => Set(key, value.ToString());
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetString(string key, string value) => Set(key, value);

		static void Set(string key, string value)
		{
			Prefs[key] = value;
			try
			{
				Directory.CreateDirectory(Headless.dataPath);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				// Unity keeps them apart from the data folder and does not throw: here they stay in memory
			}
		}

		internal static void Reset() => prefs = null;
	}
}
