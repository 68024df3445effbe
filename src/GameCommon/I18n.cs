using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using NGettext;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameCommon.Plugins.ArabicSupport;
using Debug = UnityEngine.Debug;
using System.Globalization;

using Object = UnityEngine.Object;

namespace GameCommon
{
	public static class I18n
	{
		// Allow use of up to date localisation tags in Unity for platforms that don't use .NET 4.5
		private static readonly Dictionary<string, string> LOCALE_OVERRIDE = new Dictionary<string, string> {
				{ "cy_GB", "en-GB" }
			};

		private const string DEFAULT_LOCALE = "en_GB";

		/// <summary>
		/// Matches "_(text)context123", so "_(Play)menu2" gives text "Play" and context "menu". The
		/// trailing digits are ignored. Singleline lets the text span lines.
		/// </summary>
		private static readonly Regex MEMBER_VALUE_REGEX = new Regex(@"^_\((.+)\)([a-zA-Z]*)([0-9]*)$", RegexOptions.Singleline);

		private const BindingFlags MEMBER_BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

		private static Catalog catalog;
		private static MonoBehaviour coroutineHolder;
		private static string domain;

		public static string customCurrencySymbol = null;
		private static string defaultCurrencySymbol = "$";

		/// <summary>
		/// Runs before first use, so catalog and cultureInfo are set even if Initialise is never
		/// called.
		/// </summary>
		static I18n()
		{
			I18n.ChangeLocale(DEFAULT_LOCALE);
		}

		public static string currentLocale { get; private set; }

		public static CultureInfo cultureInfo { get; private set; }

		// Shortcut to creating strings that require general Arabic formatting adjustments (such as numbers)
		// i.e. if the format string starts with {0:d2}, we'll reverse the characters in the resulting formatted number
		// ignoreRTL stops Arabic support being applied - for example when formatting the level number for the level crumbtrail
		public static string FormatString(string format, bool ignoreRTL = false, params object[] args) {
			if(ignoreRTL) return String.Format( cultureInfo, format, args );
			else return FormatString( format, args );

		}
		public static string FormatString(string format, params object[] args)
		{
			if (cultureInfo.TextInfo.IsRightToLeft)
			{
				// Every argument must be a boxed int here. Arguments are reversed in place, then
				// each becomes two reversed digits: 7 gives "07", then "70".
				if (format.StartsWith("{0:d2}"))
				{
					Array.Reverse(args);
					for (int index = 0; index < args.Length; index++)
					{
						args[index] = new string(((int)args[index]).ToString("00").Reverse().ToArray());
					}
				}
				else
				{
					// Checking for the popup translation with a slash
					if (format.Contains("}/{"))
					{
						// Reverses argument order so the two sides of a "{0}/{1}" text swap
						// places.
						Array.Reverse(args);
					}

					for(int i = 0; i < args.Length; ++i)
					{
						// We don't want to reverse float numbers only ints
						if (args[i] is float)
						{
							// 1.5 becomes "1.50", then "05.1".
							args[i] = new string(((float)args[i]).ToString("n2").Reverse().ToArray());
						}
						else
						{

							// Test if we are inputting a time value
							string testTimeValue = args[i].ToString();
							{
								int res;
								// Eight-character hex strings and hh:mm:ss values are left
								// unreversed.
								var isTimeValue = testTimeValue.Length == 8 && int.TryParse(testTimeValue, 
									System.Globalization.NumberStyles.HexNumber,
									CultureInfo.InvariantCulture, out res)
									|| TimeSpan.TryParseExact(testTimeValue, @"hh\:mm\:ss", CultureInfo.InvariantCulture, out TimeSpan clock);
								if (isTimeValue)
								{
									// We won't reverse the time
								}
								else
								{
									args[i] = new string(args[i].ToString().Reverse().ToArray());
								}
							}
						}
					}
				}
			}

			return String.Format( cultureInfo, format, args );
		}

		public static void Initialise(string domain, string locale = null)
		{
			I18n.domain = domain;

			if (!string.IsNullOrEmpty(locale))
			{
				I18n.ChangeLocale(locale);
			}

			// The holder outlives scene loads, so translation coroutines keep running.
			var coroutineObj = new GameObject("I18nCoroutineHolder");
			I18n.coroutineHolder = coroutineObj.AddComponent<EmptyMonoBehaviour>();
			Object.DontDestroyOnLoad(coroutineObj);

			SceneManager.sceneLoaded += I18n.TranslateScenePropertiesIfRequired;
			// The active scene is already loaded, so sceneLoaded will not fire for it.
			I18n.TranslateScenePropertiesIfRequired(SceneManager.GetActiveScene(), LoadSceneMode.Single);
		}

        public static void ChangeLocale(string localeName)
        {
            // An override sets the formatting culture only. The .mo file below is still looked up
            // by localeName exactly as given.
            CultureInfo culture = LOCALE_OVERRIDE.ContainsKey(localeName)
                                       ? new CultureInfo(LOCALE_OVERRIDE[localeName])
                                       : new CultureInfo(I18n.WithHyphen(localeName));
			// Compared in underscore form, so "en-GB" and "en_GB" both get the empty catalog,
			// which returns every msgid unchanged.
			if (I18n.WithUnder(localeName) == I18n.WithUnder(DEFAULT_LOCALE))
			{
				I18n.catalog = new Catalog();
			}
			else
			{
				TextAsset moFile = Resources.Load<TextAsset>(string.Format("i18n/{0}/LC_MESSAGES/skyrisecity.mo", localeName));
				// A missing asset leaves moFile null and this throws before currentLocale and
				// cultureInfo change.
				Stream moStream = new MemoryStream(moFile.bytes);
				I18n.catalog = new Catalog(moStream, culture);
				Resources.UnloadAsset(moFile);
			}
            
            I18n.currentLocale = localeName;
			I18n.cultureInfo = culture;
        }

		public static string _(string text, bool ignoreRTL = false) => I18n.LanguageAdjust(I18n.catalog.GetString(text), ignoreRTL);
		// This will take a context, then attempt to take the translation for it from the current catalog.
		public static string _(string context, string text, bool ignoreRTL = false) => I18n.LanguageAdjust(I18n.catalog.GetParticularString(context, text), ignoreRTL);
		// This will take a context and singular and plural terms, plus a number to use, then attempt to take the translation
		// from the current catalog.
		public static string _n(string singularText, string pluralText, long n, bool ignoreRTL = false) => I18n.LanguageAdjust(catalog.GetPluralString(singularText, pluralText, n), ignoreRTL);
		public static string _n(string context, string singularText, string pluralText, long n, bool ignoreRTL = false) => I18n.LanguageAdjust(catalog.GetParticularPluralString(context, singularText, pluralText, n), ignoreRTL);
		// MISSING TRANSLATIONS - these strings are not translatable in game, but must be picked up by our translation scripts.
		// Used extremely sparingly, all usage must be justified at code review.
		public static string _x(string text) => text;
		/// <summary>
		/// Only n greater than 1 picks the plural, so 0 and 1 both give text. Context is ignored.
		/// </summary>
		public static string _x(string text, string pluralText, long n) => n > 1 ? pluralText : text;
		public static string _x(string context, string text) => text;
		public static string _x(string context, string text, string pluralText, long n) => n > 1 ? pluralText : text;

		/// <summary>
		/// Marked values are translated through their context. Anything else is looked up as a
		/// plain msgid.
		/// </summary>
		public static string TranslateMarkedString(string value) {
			string memberValue = I18n.TranslateStringMemberValue(value);
			if (memberValue != null) {
				return memberValue;
			}

			return I18n.catalog.GetString(value);
		}

		private static void TranslateScenePropertiesIfRequired(Scene scene, LoadSceneMode mode) {
			I18n.coroutineHolder.StartCoroutine(I18n.TranslateScenePropertiesWhenLoaded(scene));
		}

		private static IEnumerator TranslateScenePropertiesWhenLoaded(Scene scene)
		{
			// GetRootGameObjects needs a loaded scene, so this polls every fixed update until
			// then.
			while (!scene.isLoaded)
			{
				yield return new WaitForFixedUpdate();
			}

			// One seen set per scene, so shared objects and cycles are visited once. Inactive
			// children are included.
			IDictionary seen = new Dictionary<object, object>();
			foreach (GameObject gameObject in scene.GetRootGameObjects())
			{
				foreach (Component component in gameObject.GetComponentsInChildren<Component>(true))
				{
					I18n.TranslateObject(component, seen);
				}
			}
		}

		private static string TranslateObject(object obj, IDictionary seen)
		{
			// Equals(null) also catches destroyed Unity objects, which compare equal to null.
			if (obj == null || obj.Equals(null) || seen.Contains(obj))
			{
				return null;
			}

			Type type = obj.GetType();

			// Exclude strings since they are immutable
			if (type != typeof(string))
			{
				// Strings are keyed by value, so recording them would skip later members holding
				// the same text.
				seen[obj] = null;
			}

			// Only a string yields a result. Collections and objects are changed in place and
			// return null.
			if (type == typeof(string))
			{
				return I18n.TranslateStringMemberValue((string)obj);
			}
			else if (type.IsArray)
			{
				I18n.TranslateArray((Array)obj, seen);
			}
			else if (typeof(IList).IsAssignableFrom(type))
			{
				I18n.TranslateList((IList)obj, seen);
			}
			else if (!type.IsPrimitive && !type.IsValueType)
			{
				// Value types are skipped because reflection writes would land on a boxed copy.
				I18n.TranslateMemberBag(obj, seen);
			}

			return null;
		}

		private static void TranslateList(IList list, IDictionary seen) {
			if (list == null || list.IsReadOnly)
			{
				return;
			}

			for (int i = 0; i < list.Count; i++)
			{
				string translatedString = I18n.TranslateObject(list[i], seen);
				if(translatedString != null)
				{
					list[i] = translatedString;
				}
			}
		}

		private static void TranslateArray(Array array, IDictionary seen) {
			// Arrays with rank above 1 are skipped since GetValue(i) takes one index.
			if (array == null || array.IsReadOnly || array.Rank > 1)
			{
				return;
			}

			for (int i = 0; i < array.Length; i++)
			{
				string translatedString = I18n.TranslateObject(array.GetValue(i), seen);
				if (translatedString != null)
				{
					array.SetValue(translatedString, i);
				}
			}
		}

		private static void TranslateMemberBag(object obj, IDictionary seen) {
			if (obj == null)
			{
				return;
			}

			Type type = obj.GetType();

			var fields = type.GetFields(I18n.MEMBER_BINDING_FLAGS);
			var properties = type.GetProperties(I18n.MEMBER_BINDING_FLAGS);

			foreach (FieldInfo field in fields)
			{
				I18n.TranslateField(obj, field, seen);
			}

			foreach (PropertyInfo property in properties)
			{
				I18n.TranslateProperty(obj, property, seen);
			}
		}

		private static void TranslateField(object obj, FieldInfo field, IDictionary seen) {
			// Readonly and [NonSerialized] fields are left alone. Primitive fields cannot hold a
			// translated string.
			if (field.IsInitOnly || field.IsNotSerialized || field.FieldType.IsPrimitive)
			{
				return;
			}

			string translatedString = TranslateObject(field.GetValue(obj), seen);
			if (translatedString != null)
			{
				// Does not work for primitive types
				// See https://msdn.microsoft.com/en-GB/library/system.reflection.fieldinfo.setvalue%28v=vs.110%29.aspx#Anchor_3
				field.SetValue(obj, translatedString);
			}
		}

		/// <summary>
		/// Only readable, writable, non-indexed, non-primitive properties are translated, and their
		/// getters run during the scan.
		/// </summary>
		private static void TranslateProperty(object obj, PropertyInfo property, IDictionary seen) {
			// Property must be readwrite and non-indexed
			if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || property.PropertyType.IsPrimitive)
			{
				return;
			}

			try
			{
				//.material doesn't make  a copy by default so setting its values will overwrite prefab values where the scene values are links to the prefab.
				//see https://unity3d.com/learn/tutorials/modules/beginner/live-training-archive/copy-render-share#
				if (property.ReflectedType == typeof(Material))
				{
					return;
				}

				string translatedString = TranslateObject(property.GetValue(obj, new object[0]), seen);
				if (translatedString != null)
				{
					property.SetValue(obj, translatedString, new object[0]);
				}
			}
			catch (TargetInvocationException)
			{
				// Silently ignore. Unity 5.0.0's Scene.GetRootGameObjects() includes hidden/editor-only
				// GameObjects, which may throw this exception when accessing various properties.
			}
		}

		private static string TranslateStringMemberValue(string value) {
			if (value == null)
				return null;

			Match valueMatch = I18n.MEMBER_VALUE_REGEX.Match(value);
			// Null means no marker, so callers keep the original value.
			if (!valueMatch.Success)
				return null;

			string str = valueMatch.Groups[1].Value;
			string context = valueMatch.Groups[2].Value;

			// ignoring number group for the moment

			if (!string.IsNullOrEmpty(context)) {
				return I18n.LanguageAdjust(catalog.GetParticularString(context, str));
			}
			else {
				return I18n.LanguageAdjust(catalog.GetString(str));
			}
		}

		// en_GB <-> en-GB conversion

		private static string WithHyphen(string localeName) {
			return localeName.Replace('_', '-');
		}
		private static string WithUnder(string localeName) {
			return localeName.Replace('-', '_');
		}

		private static string LanguageAdjust(string stringToAdjust, bool ignoreRTL = false) {

			// Every "$" in the translated text is replaced. This runs before RTL shaping, so the
			// new symbol is shaped too.
			if (customCurrencySymbol != null)
				stringToAdjust = stringToAdjust.Replace(defaultCurrencySymbol, customCurrencySymbol);
			
			if(!ignoreRTL && I18n.IsRTLString(stringToAdjust))
				return RTLFixer.Fix(stringToAdjust, true, false);

			if (ThaiFontAdjuster.IsThaiString(stringToAdjust))
				return ThaiFontAdjuster.Adjust(stringToAdjust);
			
			return stringToAdjust;
		}
		
		public static bool IsRTLString(string selectedString) {
			// A right-to-left culture makes every string count as RTL, even pure Latin text.
			return ContainsArabic(selectedString) || ContainsHebrew(selectedString) || I18n.cultureInfo.TextInfo.IsRightToLeft;
		}
		
		private static bool ContainsHebrew(string selectedString)
		{
			return selectedString.Any(IsHebrewCharacter);
		}

		private static bool ContainsArabic(string selectedString)
		{
			return selectedString.Any(IsArabicCharacter);
		}
	
		// https://en.wikipedia.org/wiki/Arabic_(Unicode_block)
		private static bool IsArabicCharacter(char c)
		{
			return c >= '\u0600' && c <= '\u06FF';
		}

		// https://en.wikipedia.org/wiki/Unicode_and_HTML_for_the_Hebrew_alphabet
		private static bool IsHebrewCharacter(char c)
		{
			return c >= '\u05BE' && c <= '\u05F4';
		}

		private class EmptyMonoBehaviour : MonoBehaviour { }
	}
}
