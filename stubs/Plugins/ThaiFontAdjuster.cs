// Stand-in for the ThaiFontAdjuster plug-in (headless: there are no glyphs whose marks need moving; see README).
using System.Linq;

public static class ThaiFontAdjuster
{
	public static bool IsThaiString(string text) => text.Any(c => c >= '\u0E00' && c <= '\u0E7F');

	public static string Adjust(string text) => text;
}
