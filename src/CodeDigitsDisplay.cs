/*
 * Shows the current lock's digits. Entries up to currentIndex show their values and later ones
 * show "_", with only currentIndex highlighted; an index of -1 hides every value.
 */
using UnityEngine;
using GameCommon;

public class CodeDigitsDisplay : MonoBehaviour {
  public TextWrapper[] digits;
  public Color colorNormal;
  public Color colorHighlight;

  public void Display(int[] values, int currentIndex) {
    for (int i = 0; i < digits.Length; i++) {
      digits[i].text = (i <= currentIndex) ? string.Empty + values[i] : "_";
      digits[i].color = (i == currentIndex) ? colorHighlight : colorNormal;
    }
  }
}
