using System.Globalization;

namespace GameCommon {
  public static class StringUtils {
    private static readonly string[] SMALL_NUMBERS = {
      "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten"
    };

    // A number as a word when it is small (by default zero to ten, translated), else in figures.
    public static string WordIfSmall(int number, string[] words = null, CultureInfo culture = null) {
      words = words ?? SMALL_NUMBERS;
      // Negative or past the list gives figures: 3 gives the translated "three", 11 gives "11".
      return number >= 0 && number < words.Length ? I18n._(words[number]) : number.ToString(culture);
    }
  }
}
