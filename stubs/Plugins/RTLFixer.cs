// Stand-in for the ArabicSupport plug-in's fixer (headless: letters are not shaped into their joined forms; see README).
using System.Linq;
using System.Text.RegularExpressions;

namespace GameCommon.Plugins.ArabicSupport
{
	public static class RTLFixer
	{
		// A run of left-to-right text (Latin, digits, format items such as {0}) that keeps its order, or any one other character.
		static readonly Regex Token = new Regex(@"[^\s\u0590-\u065F\u066A-\u06FF]+(?: +[^\s\u0590-\u065F\u066A-\u06FF]+)*|.");

		// Lays each line out right to left for a left-to-right renderer, as the plug-in does: the order is reversed,
		// but left-to-right runs read as before. showTashkeel is always true in the game, so marks are kept.
		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			string result = string.Join("\n", str.Split('\n').Select(line => string.Concat(Token.Matches(line).Select(m => m.Value).Reverse())));
			return useHinduNumbers ? string.Concat(result.Select(c => c >= '0' && c <= '9' ? (char)(c - '0' + '\u0660') : c)) : result;
		}
	}
}
